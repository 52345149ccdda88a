namespace brSecurityHelper
{
    /// <summary>
    /// The installation fields of a licence text "InstallationId,InstallationIDVersion,InstallCode":
    /// the installation code, its number of badge types and the install code. It judges no licence.
    /// </summary>
    public class ParsedLicenseInfo
    {
        public string InstallationId { get; set; }
        public byte InstallationIDVersion { get; set; }
        public string InstallCode { get; set; }
    }
}
