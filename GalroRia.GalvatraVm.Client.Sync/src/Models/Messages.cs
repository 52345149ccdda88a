using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace GalroRia.GalvatraVm.Client.Sync.Models
{
    /// <summary>An error of a sync call: Code 502 a data-apply error, 1 an object not there yet.</summary>
    public class ResponseErrorMsg
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public int Status { get; set; }
    }

    /// <summary>The rows of one table as they travel: column names are the row model's property names.</summary>
    public class SyncTable
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ETableName TableName { get; set; }
        public List<JObject> Rows { get; set; }
    }

    public class RequestMsg
    {
        public string RegistrationId { get; set; }
        public int InstallationId { get; set; }
        /// <summary>UTC "yyyy-MM-dd HH:mm:ss" of the last sync; empty for a full sync.</summary>
        public string LastSync { get; set; }
        public List<SyncTable> Data { get; set; }
    }

    public class ResponseMsg
    {
        public string LastSync { get; set; }
        public List<SyncTable> Data { get; set; }
    }
}
