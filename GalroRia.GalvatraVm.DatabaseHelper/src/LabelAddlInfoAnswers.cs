using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalroRia.GalvatraVm.ExternalDependencies;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>
    /// The answers of one additional-info question. Edits are kept in memory with their record
    /// state until SaveLabelSettings writes them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class LabelAddlInfoAnswers : ILabelAddlInfoAnswers
    {
        private readonly List<AddlInfoAnswerRecord> _Records = new List<AddlInfoAnswerRecord>();
        internal bool _ChangesPendingForSaving;

        internal DBProperties.eDBMode _SaveData { get; set; }

        public AddlInfoAnswerRecord this[short index]
        {
            get { return _Records[index]; }
        }

        public short Count
        {
            get { return (short)_Records.Count; }
        }

        public bool ChangesPendingForSaving
        {
            get { return _ChangesPendingForSaving; }
            set { _ChangesPendingForSaving = value; }
        }

        /// <summary>A new answer whose text is already listed is not added again.</summary>
        internal void AddAnswer(AddlInfoAnswer Answer, Validate.eStatus Status)
        {
            if (Status != Validate.eStatus.eNew || !_Records.Exists(r => r.InfoAnswer.AnswerText == Answer.AnswerText))
                _Records.Add(new AddlInfoAnswerRecord(Answer, Status));
        }

        /// <summary>
        /// After a save, the answers deleted from the database leave the list and the others
        /// are as stored.
        /// </summary>
        internal void RemoveRecordsToNotExistInDBValueCount(int DeletedCount)
        {
            _Records.RemoveAll(r => r.RecordStatus == Validate.eStatus.eToDelete);
            _Records.ForEach(r => r.RecordStatus = Validate.eStatus.eOriginal);
        }

        /// <summary>
        /// Makes the list the given one: a text not yet listed is added as new, a listed text
        /// that is missing is marked for deletion.
        /// </summary>
        public void UpdateAnswers(string AnswersSeparatedByNewLineChar)
        {
            List<string> texts = new List<string>();
            foreach (string line in (AnswersSeparatedByNewLineChar ?? "").Split('\n'))
                if (line.Trim().Length > 0 && !texts.Contains(line.Trim()))
                    texts.Add(line.Trim());

            foreach (AddlInfoAnswerRecord record in _Records.ToArray())
            {
                bool kept = texts.Remove(record.InfoAnswer.AnswerText);
                if (kept && record.RecordStatus == Validate.eStatus.eToDelete)
                    record.RecordStatus = Validate.eStatus.eOriginal;
                else if (!kept && record.RecordStatus == Validate.eStatus.eNew)
                    _Records.Remove(record);
                else if (!kept)
                    record.RecordStatus = Validate.eStatus.eToDelete;
                else
                    continue;
                _ChangesPendingForSaving = true;
            }
            foreach (string text in texts)
                AddAnswer(new AddlInfoAnswer(text, SettingSyncState.NewRecToCloud), Validate.eStatus.eNew);
            _ChangesPendingForSaving |= texts.Count > 0;
        }

        public string GetAnswersSeparatedByNewLineChar()
        {
            List<string> texts = new List<string>();
            foreach (AddlInfoAnswerRecord record in _Records)
                if (record.RecordStatus != Validate.eStatus.eToDelete)
                    texts.Add(record.InfoAnswer.AnswerText);
            return string.Join("\n", texts);
        }
    }
}
