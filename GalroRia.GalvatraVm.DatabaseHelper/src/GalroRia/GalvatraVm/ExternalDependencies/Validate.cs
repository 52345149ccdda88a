namespace GalroRia.GalvatraVm.ExternalDependencies
{
    public static class Validate
    {
        /// <summary>The state of a local record; the numbers match the SettingSyncState a cloud row brings.</summary>
        public enum eStatus : byte
        {
            eOriginal = 0,
            eNew = 1,
            eUpdated = 2,
            eToDelete = 4
        }
    }
}
