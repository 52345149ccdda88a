using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using GalroRia.GalvatraVm.Client.Sync.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalroRia.GalvatraVm.Client.Sync
{
    /// <summary>
    /// Client of the cloud sync service: posts a RequestMsg as JSON to the service address plus
    /// SyncUrl, with the user name and password, and hands back the ResponseMsg.
    /// </summary>
    public class ClientSync
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private readonly Uri _serviceUri;

        public ClientSync(Uri serviceUri, bool enableTLS12Support)
        {
            _serviceUri = serviceUri;
            EnableTLS12Support = enableTLS12Support;
        }

        public string SyncUrl { get; set; }
        public bool EnableTLS12Support { get; private set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>Sends the request on another thread; the callback runs once, with the response or the error.</summary>
        public void StartSync(RequestMsg request, SyncCompleted callback)
        {
            Task.Run(async () =>
            {
                ResponseMsg response = null;
                ResponseErrorMsg error = null;
                try
                {
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, _serviceUri.ToString().TrimEnd('/') + "/" + (SyncUrl ?? "").TrimStart('/'));
                    message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)));
                    message.Content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                    using (HttpResponseMessage reply = await Http.SendAsync(message))
                    {
                        string body = await reply.Content.ReadAsStringAsync();
                        if (reply.IsSuccessStatusCode)
                            response = JsonConvert.DeserializeObject<ResponseMsg>(body);
                        else
                            error = new ResponseErrorMsg { Code = (int)reply.StatusCode, Message = body, Status = (int)reply.StatusCode };
                    }
                }
                catch (Exception ex)
                {
                    error = new ResponseErrorMsg { Code = 0, Message = ex.Message, Status = 503 };
                }
                callback(response, error);
            });
        }

        public static List<SyncTable> getSyncData(Dictionary<ETableName, List<IRow>> tables)
        {
            return tables.Select(t => new SyncTable { TableName = t.Key, Rows = t.Value.Select(JObject.FromObject).ToList() }).ToList();
        }

        /// <summary>The rows of a table of the response, or null when it holds none.</summary>
        public static List<T> getObjectList<T>(ResponseMsg response, ETableName table)
        {
            SyncTable rows = response.Data == null ? null : response.Data.FirstOrDefault(t => t.TableName == table);
            return rows == null || rows.Rows == null || rows.Rows.Count == 0 ? null : rows.Rows.Select(r => r.ToObject<T>()).ToList();
        }
    }
}
