using System;
using System.IO;
using System.Net;
using System.Text;
using GalroRia.Cryptography;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    public partial class CloudServer
    {
        /// <summary>
        /// The registration and licence web API. It answers only GET registration-token, GET
        /// database/{ID} and GET installation/{ID}; every other request, and so every one that asks
        /// the cloud to judge a licence (trial, locations to replace, registration, licence
        /// information), is refused. The installations are those of installations.json in the data
        /// folder, by installation ID:
        /// {"ID":{"RegistrationID","StorageKey","StorageSecret","DBUserName","LabelsDBName","DBLabelsObjKey","Info":{...}}}.
        /// </summary>
        void Api(HttpListenerContext context, string route)
        {
            string[] parts = route.Trim('/').Split('/');
            bool get = context.Request.HttpMethod == "GET";
            if (get && parts.Length == 1 && parts[0] == "registration-token" && context.Request.Url.Query.Length == 0)
            {
                Reply(context.Response, 200, new JObject { ["RegistrationTokenID"] = Guid.NewGuid().ToString("N") }.ToString(), "application/json");
                return;
            }
            if (!get || parts.Length != 2 || (parts[0] != "database" && parts[0] != "installation"))
            {
                Reply(context.Response, 401, new JObject { ["code"] = 401, ["message"] = "Licences are judged by the real cloud only; this stand-in refuses the " + parts[0] + " request." }.ToString(), "application/json");
                return;
            }
            JObject installation = Installation(parts[1]);
            if (installation == null || !Authorized(context.Request))
            {
                Reply(context.Response, 404, new JObject { ["Value"] = parts[1], ["Message"] = "Unknown installation." }.ToString(), "application/json");
                return;
            }
            string registrationID = (string)installation["RegistrationID"];
            if (parts[0] == "database")
            {
                TimeSpan ts = new DateTime(2001, 1, 1) - new DateTime(1950, 1, 1);
                string password = new SHA256NETHash().GetStringHash(Convert.ToInt32(ts.TotalSeconds).ToString(), (string)installation["DBUserName"] + (string)installation["LabelsDBName"]);
                string salt;
                using (CRC32 crc = new CRC32())
                    salt = crc.GetHashedString(registrationID.Replace("#", "")).PadLeft(8, '0');
                string credentials = new RijndaelNetCrypto().EncryptStringWithPassword(installation["StorageKey"] + "," + installation["StorageSecret"], password, salt, true);
                JObject value = new JObject { ["RegistrationID"] = registrationID, ["DailyCommentServ"] = credentials, ["DBLabelsObjKey"] = installation["DBLabelsObjKey"] };
                Reply(context.Response, 200, new JObject { ["Value"] = value }.ToString(), "application/json");
            }
            else
            {
                context.Response.Headers["Authorization-Integrity"] = "Integrity " + Integrity(context.Request.Headers["Authorization"], registrationID);
                JArray info = new JArray();
                foreach (JProperty p in ((JObject)installation["Info"] ?? new JObject()).Properties())
                    info.Add(new JObject { ["Description"] = p.Name, ["Value"] = p.Value });
                Reply(context.Response, 200, info.ToString(), "application/json");
            }
        }

        JObject Installation(string id)
        {
            string file = Path.Combine(dataFolder, "installations.json");
            return File.Exists(file) ? (JObject)JObject.Parse(File.ReadAllText(file))[id] : null;
        }

        /// <summary>Signs the reply for the caller's basic credentials and the installation's registration ID.</summary>
        static string Integrity(string authorization, string registrationID)
        {
            string parameter = (authorization ?? "").Substring(Math.Min(6, (authorization ?? "").Length));
            if (parameter.Length < 37 || registrationID.Length < 12)
                return "";
            SHA256NETHash sha = new SHA256NETHash();
            string key = sha.GetStringMD5Hash(registrationID + parameter.Substring(12, 25));
            using (CRC32 crc = new CRC32())
                key += crc.GetHashedString(key.Substring(15) + registrationID.Substring(2, 10)).PadLeft(8, '0');
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(sha.GetStringHash(parameter + registrationID, key)));
        }
    }
}
