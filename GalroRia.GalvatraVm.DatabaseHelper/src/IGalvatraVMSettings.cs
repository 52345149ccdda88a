/*
 * Entry point to the settings objects. DbProperties and SettingsTypeToLoad are write-only inputs;
 * the global, label, device and no-go list settings are read-only outputs.
 */
using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("874067BD-8CBB-47A0-AFC0-C83AA20088A2")]
    public interface IGalvatraVMSettings
    {
        int SettingsTypeToLoad { set; }
        DBProperties DbProperties { set; }
        GlobalSettings GlobalSettings { get; }
        LabelsSettings labelsSettings { get; }
        /// <summary>
        /// The school and district no-go lists share the NoGoListNames type.
        /// </summary>
        NoGoListNames SchoolNoGoList { get; }
        NoGoListNames DistrictNoGoList { get; }
        DevicesSettings devicesSettings { get; }

        //'Attempts to update installation info such as the license code, organization etc.
        void UpdateInstallationInfo(string LicenseInfo);
    }
}
