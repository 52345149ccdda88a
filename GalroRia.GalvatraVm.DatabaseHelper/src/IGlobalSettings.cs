using System;
using System.Runtime.InteropServices;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    [Guid("97B90609-8378-4A4D-A3DE-EC72FE6D606A")]
    public interface IGlobalSettings
    {
        byte LocationID { get; }
        string OrganizationName { get; }
        BasicSettings BasicProperties { get; }

        /// <summary>
        /// Returns object, so callers must cast to the expected type.
        /// </summary>
        object GetSetting(string SettingName);
        void UpdateLocalSetting(GlobalLocalSetting SettingDescription, object SettingValue);

        //Return whether all changes for this table pending for saving in database.
        bool UpdateSettings();
    }
}
