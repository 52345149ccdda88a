namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    public static class CaptureDeviceSettings
    {
        /// <summary>How names are captured from a scanned card; Exact takes them as read.</summary>
        public enum NameCaptureFormats : byte
        {
            Exact = 0
        }
    }
}
