namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>The global settings that only the cloud changes.</summary>
    public class SpecialSettings
    {
        public string OrganizationName { get; set; }
    }

    /// <summary>A version stored as "major,minor,revision".</summary>
    public class AssemblyVerInfo
    {
        public string Major { get; set; }
        public string Minor { get; set; }
        public byte Revision { get; set; }
    }

    /// <summary>Column names of COTApp_GlobalSettings that hold local-only values.</summary>
    public static class LocalSetting
    {
        public const string LastSyncMasterSchoolSubmitIdUsingServerKeys = "LastSyncMasterSchoolSubmitId";
    }
}
