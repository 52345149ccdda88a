using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>One category of the preloaded lists with its sync state.</summary>
    [Guid("7A1D3C52-96E4-4B8F-A0C7-3E5B2D9F6A14")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PreloadedCategory : IPreloadedCategory
    {
        public PreloadedCategory(short ID, string Name, SettingSyncState State)
        {
            CategoryID = ID;
            CategoryName = Name;
            SyncState = State;
        }

        public short CategoryID { get; private set; }
        public string CategoryName { get; set; }
        public SettingSyncState SyncState { get; set; }
    }
}
