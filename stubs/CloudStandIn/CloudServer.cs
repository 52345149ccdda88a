// Stand-in for the cloud that the libraries talk to, on 127.0.0.1 with a data folder:
// the sync service (POST /sync/...), the S3 object store (GET and HEAD /s3/{bucket}/{key}, files
// under s3/ in the data folder) and the registration web API (/api/...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    public partial class CloudServer : IDisposable
    {
        const string SyncTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>Tables a client sends that are not rows for the other installations.</summary>
        static readonly string[] NotForwarded = { "Updater", "LocalAction" };

        readonly HttpListener listener = new HttpListener();
        readonly string dataFolder;
        readonly object journalLock = new object();
        readonly List<JObject> journal;

        public CloudServer(int port, string dataFolder)
        {
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            journal = File.Exists(JournalFile) ? JArray.Parse(File.ReadAllText(JournalFile)).Cast<JObject>().ToList() : new List<JObject>();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        string JournalFile { get { return Path.Combine(dataFolder, "sync-rows.json"); } }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/sync/", StringComparison.OrdinalIgnoreCase))
                    Sync(context);
                else if (path.StartsWith("/s3/", StringComparison.OrdinalIgnoreCase))
                    S3(context, Uri.UnescapeDataString(path.Substring(4)));
                else if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
                    Api(context, path.Substring(5));
                else
                    Reply(response, 404, "Not found");
            }
            catch (Exception ex)
            {
                // A reply that can no longer be sent (the client hung up, or the stand-in is
                // disposed) ends this request only.
                try { Reply(response, 500, ex.Message); }
                catch (Exception) { }
            }
        }

        static void Reply(HttpListenerResponse response, int status, string body, string contentType = "text/plain")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>A request passes when the data folder names no users, or names its user with its password.</summary>
        bool Authorized(HttpListenerRequest request)
        {
            string users = Path.Combine(dataFolder, "credentials.json");
            if (!File.Exists(users))
                return true;
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic "))
                return false;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            JToken password;
            return pair.Length == 2 && JObject.Parse(File.ReadAllText(users)).TryGetValue(pair[0], out password) && (string)password == pair[1];
        }

        /// <summary>
        /// Stores the rows an installation sends and answers with the rows that other sources
        /// (other installations, or seed.json in the data folder) changed since its LastSync.
        /// </summary>
        void Sync(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST")
            {
                Reply(context.Response, 200, "Sync service");
                return;
            }
            if (!Authorized(context.Request))
            {
                Reply(context.Response, 401, "The user name or password is not valid.");
                return;
            }
            JObject request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            string source = (string)request["InstallationId"];
            string lastSync = (string)request["LastSync"];
            DateTime since = string.IsNullOrEmpty(lastSync) ? DateTime.MinValue : DateTime.ParseExact(lastSync, SyncTimeFormat, CultureInfo.InvariantCulture);
            List<JObject> sent = ((JArray)request["Data"] ?? new JArray()).Cast<JObject>().ToList();
            string clientVersion = sent.Where(t => (string)t["TableName"] == "Updater").SelectMany(t => t["Rows"]).Select(r => (string)r["Version"]).FirstOrDefault();

            List<JObject> answer;
            DateTime now = DateTime.UtcNow;
            lock (journalLock)
            {
                foreach (JObject table in sent.Where(t => !NotForwarded.Contains((string)t["TableName"])))
                    foreach (JObject row in table["Rows"])
                        journal.Add(new JObject { ["Source"] = source, ["Time"] = now, ["TableName"] = table["TableName"], ["Row"] = row });
                File.WriteAllText(JournalFile, new JArray(journal).ToString());
                answer = journal.Where(e => (string)e["Source"] != source && (DateTime)e["Time"] > since).ToList();
            }
            answer.AddRange(Seeds().Where(e => (string)e["TableName"] == "Updater"
                ? clientVersion != null && new Version((string)e["Row"]["Version"]) > new Version(clientVersion)
                : since == DateTime.MinValue));
            JArray data = new JArray(answer.GroupBy(e => (string)e["TableName"]).Select(g => new JObject { ["TableName"] = g.Key, ["Rows"] = new JArray(g.Select(e => e["Row"])) }));
            Reply(context.Response, 200, new JObject { ["LastSync"] = now.ToString(SyncTimeFormat, CultureInfo.InvariantCulture), ["Data"] = data }.ToString(Formatting.None), "application/json");
        }

        /// <summary>Rows from seed.json in the data folder: {"Data":[{"TableName":..., "Rows":[...]}]}.</summary>
        IEnumerable<JObject> Seeds()
        {
            string seed = Path.Combine(dataFolder, "seed.json");
            if (!File.Exists(seed))
                return new JObject[0];
            return JObject.Parse(File.ReadAllText(seed))["Data"].SelectMany(t => t["Rows"].Select(r => new JObject { ["TableName"] = t["TableName"], ["Row"] = r }));
        }

        /// <summary>The object store: an object is the file s3/{bucket}/{key} in the data folder.</summary>
        void S3(HttpListenerContext context, string bucketAndKey)
        {
            string file = Path.Combine(dataFolder, "s3", bucketAndKey);
            if (!File.Exists(file))
            {
                Reply(context.Response, 404, "NoSuchKey");
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            if (context.Request.HttpMethod != "HEAD")
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
