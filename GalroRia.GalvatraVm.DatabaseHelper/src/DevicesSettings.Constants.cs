namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    /// <summary>The parameter names, messages, defaults and log titles of DevicesSettings.</summary>
    public partial class DevicesSettings
    {
        private const string ST = "@st";
        private const string LID = "@lid";
        private const string IPSC = "@ipsc";
        private const string WKP = "@wkp";
        private const string GRA_OPT = "@gra_opt";
        private const string PRI_OPT = "@pri_opt";
        private const string PRI = "@pri";
        private const string PRI_ROL = "@pri_rol";
        private const string PRI_SIZ = "@pri_siz";
        private const string AUT = "@aut";
        private const string BAD_QTY = "@bad_qty";
        private const string WEBCAM = "@webcam";
        private const string SCAN = "@scan";
        private const string SIG = "@sig";
        private const string SNC = "@snc";
        private const string CHE_OFF = "@che_off";
        private const string ADD_VIS = "@add_vis";
        private const string UDF = "@udf";
        private const string UBS = "@ubs";
        private const string RFI = "@rfi";
        private const string SYNC = "@sync";
        private const string ENA = "@ena";

        private const string DESC = "The label type is out of the range of supported labels.";
        private const string DEC = "The number of labels must be from 7 to 12.";
        private const string DEF1 = "The device settings of label type ";
        private const string DEF2 = " are not loaded.";

        private const string DEF_SET_GO = "Default";
        private const string DEF_SET_PO = "Default";

        private const string EX_GSTS = "DevicesSettings.GetSettingsToSync";
        private const string EX_SDS = "DevicesSettings.SaveDeviceSettings";
        private const string EX_SETSTS = "DevicesSettings.SetSettingsToSync";
        private const string EX_CLR_SYNC = "DevicesSettings.ClearSyncState";
        private const string EX_INDX = "DevicesSettings.LoadAssignedSettings";
        private const string EX_MK8_DS = "DevicesSettings.MakeDeviceSettingsFromIDataReader";
    }
}
