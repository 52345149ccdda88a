namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>An additional-info answer as it is synced: the answer, its badge type and its question.</summary>
    public class LabelInfoAnswer
    {
        public LabelInfoAnswer(AddlInfoAnswer Answer, byte LabelTypeID, byte InfoNumber)
        {
            AddlInfAnswer = Answer;
            this.LabelTypeID = LabelTypeID;
            this.InfoNumber = InfoNumber;
        }

        public AddlInfoAnswer AddlInfAnswer { get; private set; }
        public byte LabelTypeID { get; private set; }
        public byte InfoNumber { get; private set; }
    }
}
