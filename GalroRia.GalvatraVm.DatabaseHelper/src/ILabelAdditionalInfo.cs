/*
 * Describes one additional-information item on a label: its ID, title, required, display and print
 * flags, and its answers.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("E7143156-F3AF-4003-B7E6-F632DE4881C7")]
    public interface ILabelAdditionalInfo
    {
        /// <summary>
        /// A byte, so IDs range from 0 to 255.
        /// </summary>
        byte AddInfoID { get; set; }
        string InfoTitle { get; set; }
        bool InfoRequired{ get; set; }
        bool InfoPrinted{ get; set; }
        bool InfoFreeform{ get; set; }
        bool InfoDisplayed{ get; set; }
        bool InfoDisplayAtCheckout{ get; set; }
        LabelAddlInfoAnswers InfoAnswers { get; set; }
    }
}
