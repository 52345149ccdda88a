/*
 * An indexed collection of answer records, counted with a short, that reports whether it has
 * unsaved changes.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("27D60AA9-61D8-4EB9-85B7-DD87B438B45D")]
    public interface ILabelAddlInfoAnswers
    {
        AddlInfoAnswerRecord this[short index]{ get; }
        bool ChangesPendingForSaving { get; }
        short Count { get; }
        
        /// <summary>
        /// Answers go in and come out as one newline-separated string.
        /// </summary>
        void UpdateAnswers(string AnswersSeparatedByNewLineChar);
        string GetAnswersSeparatedByNewLineChar();
    }
}
