using System.Runtime.InteropServices;
using GalroRia.GalvatraVm.ExternalDependencies;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>An answer with the state of its local record: original, new, updated or to delete.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AddlInfoAnswerRecord : IAddlInfoAnswerRecord
    {
        public AddlInfoAnswerRecord(AddlInfoAnswer Answer, Validate.eStatus Status)
        {
            InfoAnswer = Answer;
            RecordStatus = Status;
        }

        public AddlInfoAnswer InfoAnswer { get; set; }
        public Validate.eStatus RecordStatus { get; set; }
    }
}
