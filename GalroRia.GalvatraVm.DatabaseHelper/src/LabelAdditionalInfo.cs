using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>One additional-info question of a badge type and its list of answers.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class LabelAdditionalInfo : ILabelAdditionalInfo
    {
        private LabelAddlInfoAnswers _InfoAnswers = new LabelAddlInfoAnswers();

        public byte AddInfoID { get; set; }
        public string InfoTitle { get; set; }
        public bool InfoRequired { get; set; }
        public bool InfoPrinted { get; set; }
        public bool InfoFreeform { get; set; }
        public bool InfoDisplayed { get; set; }
        public bool InfoDisplayAtCheckout { get; set; }

        public LabelAddlInfoAnswers InfoAnswers
        {
            get { return _InfoAnswers; }
            set { _InfoAnswers = value; }
        }
    }
}
