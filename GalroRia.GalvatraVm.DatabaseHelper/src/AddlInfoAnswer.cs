using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>One answer text of an additional-info question and its sync state.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AddlInfoAnswer : IAddlInfoAnswer
    {
        public AddlInfoAnswer(string Text, SettingSyncState State)
        {
            AnswerText = Text;
            SyncState = State;
        }

        public AddlInfoAnswer(string Text, byte State) : this(Text, (SettingSyncState)State)
        {
        }

        public string AnswerText { get; private set; }
        public SettingSyncState SyncState { get; set; }
    }
}
