using GalroRia.GalvatraVm.HttpManagerHelper;

namespace GalroRia.GalvatraVm.Managers.Http
{
    /// <summary>Glue between a controller address and an installation ID, and the application type of a licence request.</summary>
    public static class WebConstants
    {
        public const string API_GET_REGISTRATIONTOKEN_KEY_ID = "/";
        public const string APPTYPE_GETLICENSEINFO = "GalvatraVmManager";
    }

    /// <summary>The kinds of registration: a new installation saved, or one replaced.</summary>
    public enum HttpRegisterType
    {
        Save = 1,
        Replace = 2
    }

    public class RegistrationToken
    {
        public string RegistrationTokenID { get; set; }
    }

    public class LicenseRequest
    {
        public string LicenseCode { get; set; }
        public int AccountNumber { get; set; }
        public int AppTypeID { get; set; }
    }

    public class RegistrationObjects
    {
        public RegistrationData InstallationData { get; set; }
        public AccountRegistData AcctRegistrationData { get; set; }
    }

    /// <summary>A registered installation: its ID, its encrypted storage credentials and its database's object key.</summary>
    public class RegisteredInstallation
    {
        public string RegistrationID { get; set; }
        public string DailyCommentServ { get; set; }
        public string DBLabelsObjKey { get; set; }
    }

    public class ValidRegistrationReponse
    {
        public RegisteredInstallation Value { get; set; }
        public string Message { get; set; }
    }
}
