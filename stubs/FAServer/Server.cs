// Stand-in for the vendor's server that ServerContext (WebServices, ServerDataContext) talks to,
// written from those callers: JSON POSTs under /FAServer/json/ and /json/clientSetting on a loopback
// port chosen at start. Licence, registration, trial and password-reset requests are always refused;
// content requests keep what they are sent in memory and answer from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FAServer
{
    public class Server
    {
        /// <summary>The status the client reads as success.</summary>
        public const string Success = "666";

        private readonly JObject clientSettings;
        private HttpListener listener;

        private readonly object store = new object();
        private long nextId = 1;
        private readonly Dictionary<string, List<JObject>> objects = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, string> joins = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly HashSet<string> completedAssets = new HashSet<string>();
        private readonly List<JToken> fontUsages = new List<JToken>();

        /// <summary>
        /// clientSettings is what /json/clientSetting answers; port 0 takes a free port.
        /// </summary>
        public Server(IDictionary<string, object> clientSettings = null, int port = 0)
        {
            this.clientSettings = clientSettings == null ? new JObject() : JObject.FromObject(clientSettings);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseAddress = "http://localhost:" + port;
        }

        /// <summary>For example "http://localhost:41234", without a closing slash.</summary>
        public string BaseAddress { get; private set; }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var answer = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var status = 200;
            object reply;
            try
            {
                byte[] body;
                using (var input = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(input);
                    body = input.ToArray();
                }
                reply = Route(context.Request.Url.AbsolutePath, context.Request.ContentType, body);
                if (reply == null)
                {
                    status = 404;
                    reply = Refusal("Unknown request " + context.Request.Url.AbsolutePath);
                }
            }
            catch (Exception e)
            {
                reply = Refusal(e.Message);
            }

            var bytes = reply as byte[];
            context.Response.StatusCode = status;
            context.Response.ContentType = bytes != null ? "application/octet-stream" : "application/json; charset=utf-8";
            bytes = bytes ?? Encoding.UTF8.GetBytes(((JToken)reply).ToString(Formatting.None));
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The answer to one request: a JSON token, raw bytes, or null for an unknown path.
        /// </summary>
        private object Route(string path, string contentType, byte[] body)
        {
            if (path == "/json/clientSetting")
            {
                return clientSettings;
            }
            if (path == "/json/signIn")
            {
                return Refusal("Sign-in is not available on this server.");
            }
            if (!path.StartsWith("/FAServer/json/"))
            {
                return null;
            }

            var name = path.Substring("/FAServer/json/".Length);
            if (name == "pushFontFiles")
            {
                return PushFontFiles(contentType, body);
            }

            var request = JObject.Parse(Encoding.UTF8.GetString(body));
            lock (store)
            {
                switch (name)
                {
                    case "pingServer":
                        return new JObject { ["status"] = Success };
                    case "registerSoftware":
                        return Refusal("Software registration is not available on this server.");
                    case "requestTrial":
                        return Refusal("Trial requests are not available on this server.");
                    case "resetPassword":
                        return Refusal("Password reset is not available on this server.");
                    case "insertObject":
                        return Upsert((JObject)request["object"]);
                    case "insertObjects":
                        return new JArray(Unzipped((string)request["objects"]).Select(o => Upsert((JObject)o)));
                    case "fetchObjects":
                        return new JArray(Find((string)request["iddURL"]));
                    case "pushJoins":
                        return PushJoins(new[] { request });
                    case "pullJoins":
                        return PullJoins(new[] { request });
                    case "pushAssetCompleted":
                        foreach (var font in Find((string)request["iddURL"]))
                        {
                            completedAssets.Add((string)font["id"]);
                        }
                        return new JObject { ["status"] = Success };
                    case "fetchAssignedAssets":
                        var assets = Class("FAFontFile").Where(f => completedAssets.Contains((string)f["assetID"]));
                        return Encoding.UTF8.GetBytes(new JArray(assets).ToString(Formatting.None));
                    case "pullFontFiles":
                        return PullFontFiles((string)request["iddURL"]);
                    case "updateFontUsages":
                        fontUsages.AddRange(Unzipped((string)request["objects"]));
                        return new JObject { ["status"] = Success };
                }
            }
            return null;
        }

        /// <summary>The server's error shape, which the client throws with errorReason.</summary>
        private static JObject Refusal(string reason)
        {
            return new JObject { ["objectClassName"] = "IDDException", ["errorReason"] = reason };
        }

        /// <summary>"objects" fields are Base64 of GZip of UTF-8 JSON.</summary>
        private static JArray Unzipped(string objects)
        {
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(objects)), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                var token = JToken.Parse(reader.ReadToEnd());
                return token as JArray ?? new JArray(token);
            }
        }

        private List<JObject> Class(string className)
        {
            List<JObject> list;
            if (!objects.TryGetValue(className, out list))
            {
                objects[className] = list = new List<JObject>();
            }
            return list;
        }

        /// <summary>
        /// Stores the object under its class, matched by gid (font files by assetID and fileName). A
        /// new object gets the next server id; each write raises rowVersion; an empty lastModified
        /// becomes now.
        /// </summary>
        private JObject Upsert(JObject obj)
        {
            var className = (string)obj["objectClassName"];
            if (string.IsNullOrEmpty(className))
            {
                throw new InvalidDataException("Object without objectClassName");
            }

            var key = className == "FAFontFile" ? "fileName" : "gid";
            if (key == "gid" && string.IsNullOrEmpty((string)obj["gid"]))
            {
                obj["gid"] = Guid.NewGuid().ToString().ToUpper();
            }
            obj["objectGID"] = obj["gid"];

            var list = Class(className);
            var existing = list.FirstOrDefault(o => (string)o[key] == (string)obj[key] && (string)o["assetID"] == (string)obj["assetID"]);
            obj["id"] = existing != null ? existing["id"] : (nextId++).ToString();
            obj["rowVersion"] = ((existing != null ? long.Parse((string)existing["rowVersion"]) : 0) + 1).ToString();
            if (obj["lastModified"] != null && string.IsNullOrEmpty((string)obj["lastModified"]))
            {
                obj["lastModified"] = Now();
            }
            list.Remove(existing);
            list.Add(obj);
            return obj;
        }

        /// <summary>
        /// The stored objects an iddURL "Class:column:value1,value2" names; with no values, every
        /// object of the class.
        /// </summary>
        private List<JObject> Find(string iddUrl)
        {
            var parts = (iddUrl ?? string.Empty).Split(':');
            if (parts.Length < 3)
            {
                throw new InvalidDataException("Bad iddURL " + iddUrl);
            }

            var values = parts[2].Split(',').Where(v => v.Length > 0).ToList();
            return Class(parts[0]).Where(o => !values.Any() || values.Contains((string)o[parts[1]])).ToList();
        }

        /// <summary>
        /// Each entry {iddURL, joinName, joinIDDUrl} sets the named join of every object iddURL
        /// names to joinIDDUrl. Answers the entries stored, one per object.
        /// </summary>
        private JArray PushJoins(IEnumerable<JToken> entries)
        {
            var stored = new JArray();
            foreach (var entry in entries)
            {
                foreach (var owner in Owners((string)entry["iddURL"]))
                {
                    joins[owner + "|" + (string)entry["joinName"]] = (string)entry["joinIDDUrl"];
                    stored.Add(JoinEntry(owner, (string)entry["joinName"]));
                }
            }
            return stored;
        }

        /// <summary>
        /// Each entry {iddURL, joinName} answers {iddURL, joinName, joinIDDUrl} for every object
        /// iddURL names; a join never pushed answers an empty joinIDDUrl.
        /// </summary>
        private JArray PullJoins(IEnumerable<JToken> entries)
        {
            var pulled = new JArray();
            foreach (var entry in entries)
            {
                foreach (var owner in Owners((string)entry["iddURL"]))
                {
                    pulled.Add(JoinEntry(owner, (string)entry["joinName"]));
                }
            }
            return pulled;
        }

        private JObject JoinEntry(string owner, string joinName)
        {
            string joinUrl;
            joins.TryGetValue(owner + "|" + joinName, out joinUrl);
            return new JObject { ["iddURL"] = owner, ["joinName"] = joinName, ["joinIDDUrl"] = joinUrl ?? string.Empty };
        }

        /// <summary>The objects an iddURL names, as "Class:gid:gid"; each must be stored.</summary>
        private List<string> Owners(string iddUrl)
        {
            var found = Find(iddUrl);
            if (!found.Any())
            {
                throw new InvalidDataException("No object for " + iddUrl);
            }
            return found.Select(o => (string)o["objectClassName"] + ":gid:" + (string)o["gid"]).ToList();
        }

        /// <summary>
        /// Multipart form: part "jsonString" holds the context with "fontFiles" (FAFontFile
        /// records); each "fileItems" part holds one file, named by its fileName. Answers the
        /// stored records.
        /// </summary>
        private JArray PushFontFiles(string contentType, byte[] body)
        {
            var boundary = contentType.Split(';').Select(p => p.Trim()).First(p => p.StartsWith("boundary=")).Substring("boundary=".Length).Trim('"');
            var parts = Multipart(body, boundary);
            var context = JObject.Parse(Encoding.UTF8.GetString(parts.First(p => p.Item1 == "jsonString").Item3));

            lock (store)
            {
                var stored = new JArray();
                foreach (JObject record in context["fontFiles"])
                {
                    var part = parts.FirstOrDefault(p => p.Item1 == "fileItems" && p.Item2 == (string)record["fileName"]);
                    if (part != null)
                    {
                        files[(string)record["fileName"]] = part.Item3;
                    }
                    stored.Add(Upsert(record));
                }
                return stored;
            }
        }

        /// <summary>
        /// A zip archive holding each pushed file the iddURL names (font files directly, or the
        /// files of the fonts it names by assetID), each entry named by its fileName.
        /// </summary>
        private byte[] PullFontFiles(string iddUrl)
        {
            var found = Find(iddUrl);
            var fontIds = found.Select(o => (string)o["id"]).ToList();
            var records = iddUrl.StartsWith("FAFontFile:") ? found : Class("FAFontFile").Where(f => fontIds.Contains((string)f["assetID"])).ToList();

            using (var output = new MemoryStream())
            {
                using (var archive = new ZipArchive(output, ZipArchiveMode.Create))
                {
                    foreach (var fileName in records.Select(r => (string)r["fileName"]).Distinct().Where(files.ContainsKey))
                    {
                        using (var entry = archive.CreateEntry(fileName).Open())
                        {
                            entry.Write(files[fileName], 0, files[fileName].Length);
                        }
                    }
                }
                return output.ToArray();
            }
        }

        /// <summary>Splits a multipart body into (name, filename, content) parts.</summary>
        private static List<Tuple<string, string, byte[]>> Multipart(byte[] body, string boundary)
        {
            var parts = new List<Tuple<string, string, byte[]>>();
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                var headerStart = start + delimiter.Length + 2;
                var end = IndexOf(body, delimiter, headerStart);
                if (end < 0)
                {
                    break;
                }

                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                var headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                var content = new byte[end - 2 - (headerEnd + 4)];
                Array.Copy(body, headerEnd + 4, content, 0, content.Length);
                parts.Add(Tuple.Create(HeaderValue(headers, "name"), HeaderValue(headers, "filename"), content));
                start = end;
            }
            return parts;
        }

        private static string HeaderValue(string headers, string name)
        {
            var disposition = headers.Split(new[] { "\r\n" }, StringSplitOptions.None).First(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase));
            var field = disposition.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith(name + "="));
            return field?.Substring(name.Length + 1).Trim('"');
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
