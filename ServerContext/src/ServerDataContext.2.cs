/*
 * Holds one process-wide client for a font server. It builds a login context that describes this
 * machine, adds the registration identifiers to it, and posts it to the server through a
 * WebServices object, or through its own HttpClient for uploads. GetInstance must be called first:
 * it binds the shared instance to a server name and loads the saved registration. Register then
 * finds a reachable port, activates and replaces that registration. Most later calls read
 * CustomerId, MachineId and UserId from SoftwareRegistration.Activation, so a registration holding
 * those keys must exist before they run.
 */
using Eldalor.Core;
using Eldalor.Orm;
using Eldalor.Properties;
using Microsoft.Practices.ServiceLocation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerContext.ServerObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Utilities;

namespace ServerContext
{
    public class ServerDataContext
    {
        /// <summary>
        /// Created once by the static constructor; every GetInstance call returns this same object.
        /// </summary>
        private static readonly ServerDataContext instance;
        /// <summary>
        /// Port suffixes that Register tries in order when the address has no port. The empty entry
        /// tries the address as given first, and reaching the last entry decides when a failure is
        /// rethrown.
        /// </summary>
        private readonly List<string> ports = new List<string>()
        {
            string.Empty,
            "8080",
            //https://stackoverflow.com/questions/122608/what-port-number-should-i-use-for-an-http-proxy-server
            "6996",
            "6997"
        };

        /// <summary>
        /// Machine identifier sent under the macAddress key: the CPU's WMI ProcessorId in upper
        /// case, or the first usable hardware address when WMI gives nothing.
        /// </summary>
        private readonly string processorId;

        /// <summary>
        /// Resolved from ServiceLocator while the static constructor builds the instance, so the
        /// locator must be configured before this type is first used.
        /// </summary>
        private readonly ISettingsService settingsService = ServiceLocator.Current.GetInstance<ISettingsService>();

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static ServerDataContext()
        {
            instance = new ServerDataContext();
            logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }

        private ServerDataContext()
        {
            LastPingDate = DateTime.Today.AddYears(-1);
            processorId = GetProcessorId();
            // An empty or null ProcessorId falls back to the network hardware address, which may
            // itself be empty when no interface qualifies.
            processorId = string.IsNullOrEmpty(processorId) ? GetMacAddress().ToString() : processorId;
        }

        private WebServices webService;

        public static ServerDataContext GetInstance(string serverName)
        {
            if (instance.ServerNameOrIP != serverName)
            {
                instance.ServerNameOrIP = serverName;
                instance.webService = new WebServices(serverName);
                instance.SoftwareRegistration = instance.settingsService.SoftwareRegistration;
            }

            return instance;
        }

        /// <summary>
        /// Each read builds a fresh dictionary and repeats the DNS lookups, so callers can add keys
        /// to the result without changing what later calls receive.
        /// </summary>
        public Dictionary<string, string> DefaultLoginContext
        {
            get
            {
                // hostIP prefers the first IPv4 address; with none it maps the first address to
                // IPv4, and indexing [0] throws if the host resolves to no addresses at all.
                var hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                return new Dictionary<string, string>
                {
                    {"hostIP",          (hostAddresses.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? hostAddresses[0]).MapToIPv4().ToString()},
                    {"hostName",        Dns.GetHostName()},
                    {"macAddress",      processorId},
                    {"apiVersion",      "9010"},
                    {"bundleIdentifier",@"com.zenletix.v9.fontagent"},
                    {"bundleVersion",   "9.0.1"},
                };
            }
        }

        private DateTime LastPingDate { get; set; }

        public SoftwareRegistration SoftwareRegistration { get; set; }

        public string ServerNameOrIP { get; set; }

        public string FontFolderPath { get; set; }

        /// <summary>
        /// Alias for ServerNameOrIP; setting it has the same effect as setting the server name
        /// directly.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return ServerNameOrIP;
            }
            set
            {
                ServerNameOrIP = value;
            }
        }

        /// <summary>
        /// Sends the bare login context; WebServices.Ping is what decides success or failure.
        /// </summary>
        public async Task<string> Ping() => await webService.Ping(DefaultLoginContext);

        /// <summary>
        /// Returns the new SoftwareRegistration on success. When the server answers with any other
        /// returnCode, it returns an Exception object instead of throwing it, so callers must check
        /// the result's type. Connection failures during port probing are thrown.
        /// </summary>
        public async Task<dynamic> Register(string user, string password)
        {
            var eCipher = new Cipher("CIPHER-KEY-PLACEHOLDER");
            // The encrypted form is both sent to the server and stored as the registration's
            // Password.
            var encrypted = eCipher.EncryptString(password);
            var context = DefaultLoginContext;
            context["emailAddress"] = user;
            context["password"] = encrypted;

            if (!instance.ServerNameOrIP.StartsWith("http"))
            {
                instance.ServerNameOrIP = $"http://{instance.ServerNameOrIP}";
            }

            if (instance.ServerNameOrIP.Split(':').Length != 3)
            {
                var host = instance.ServerNameOrIP;
                // Stops at the first port whose Ping does not throw and stores that host as
                // ServerNameOrIP. webService.ServerHost keeps the last host tried, and all later
                // URLs are built from it.
                foreach (var port in ports)
                {
                    try
                    {
                        // The empty entry keeps the address unchanged; every other entry is
                        // appended to the original address, not to the previous attempt.
                        host = string.IsNullOrEmpty(port) ? host : $"{instance.ServerNameOrIP}:{port}";
                        webService.ServerHost = host;
                        await webService.Ping(context);
                        if (host != instance.ServerNameOrIP)
                        {
                            instance.ServerNameOrIP = host;
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        // Earlier failures are swallowed so the next port is tried; only the
                        // failure on the final port escapes.
                        if (ports.Last() == port)
                        {
                            throw e;
                        }
                    }
                }
            }

            var returnLoginString = await webService.RegisterSoftware(context);
            var returnString = new
            {
                returnCode = string.Empty,
                isMultiUser = string.Empty,
                activation = new
                {
                    id = string.Empty,
                    customerID = string.Empty,
                    gid = string.Empty,
                    created = string.Empty,
                    machineID = string.Empty,
                    userID = string.Empty,
                    activationCode = string.Empty,
                    bundleIdentifier = string.Empty,
                    bundleVersion = string.Empty,
                },
                serverDateString = string.Empty,
                expirationDateString = string.Empty,
                lastInventoryDateString = string.Empty,
                permissionTags = new List<string>(),
            };

            // Fields missing from the reply stay null in the anonymous result, because the
            // template only supplies property names and types.
            var anonymousSoftwareRegistration = JsonConvert.DeserializeAnonymousType(returnLoginString, returnString);
            // Only this return code counts as a successful activation; the registration is rebuilt
            // from the reply's activation block.
            if (anonymousSoftwareRegistration.returnCode == "RETURN_CODE_SOFTWARE_ACTIVATION")
            {
                // IsMultiUser is true only for the exact string "1". ServerDate is parsed with the
                // invariant culture and throws if serverDateString is missing or malformed.
                SoftwareRegistration = new SoftwareRegistration
                {
                    Activation = new Dictionary<string, string>
                    {
                        {"MachineId",           anonymousSoftwareRegistration.activation.machineID },
                        {"Gid",                 anonymousSoftwareRegistration.activation.gid       },
                        {"Created",             anonymousSoftwareRegistration.activation.created       },
                        {"BundleVersion",       anonymousSoftwareRegistration.activation.bundleVersion },
                        {"CustomerId",          anonymousSoftwareRegistration.activation.customerID },
                        {"Id",                  anonymousSoftwareRegistration.activation.id },
                        {"ActivationCode",      anonymousSoftwareRegistration.activation.activationCode },
                        {"BundleIdentifier",    anonymousSoftwareRegistration.activation.bundleIdentifier },
                        {"UserId",              anonymousSoftwareRegistration.activation.userID },
                        {"IsMultiUser",         anonymousSoftwareRegistration.isMultiUser },
                        {"ApiVersion",          context["apiVersion"] },
                    },
                    EmailAddress = user,
                    IsMultiUser = anonymousSoftwareRegistration.isMultiUser == "1",
                    IsValid = true,
                    Password = encrypted,
                    ServerDate = DateTime.Parse(anonymousSoftwareRegistration.serverDateString, CultureInfo.InvariantCulture),
                    PermissionTags = anonymousSoftwareRegistration.permissionTags
                };
                return SoftwareRegistration;
            }
            else
            {
                return new Exception(anonymousSoftwareRegistration.returnCode);
            }
        }

        /// <summary>
        /// Status string that UpdateFontUsage compares against to decide success.
        /// </summary>
        public const string ServerSuccess = "666";

        /// <summary>
        /// Sends usage data as zipped, Base64-encoded JSON inside the context, and returns true
        /// only when the reply's status equals ServerSuccess.
        /// </summary>
        public async Task<bool> UpdateFontUsage(string user, dynamic objects)
        {
            var context = DefaultLoginContext;
            context["emailAddress"] = user;
            // Throws if SoftwareRegistration is null or Activation lacks the key; the same holds
            // for every method below that reads these three identifiers.
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            var url = $"{webService.ServerHost}/FAServer/json/updateFontUsages";
            var jsonString = JsonConvert.SerializeObject(objects);
            // JSON text, then UTF-8 bytes, then CompressionUtilities.Zipped, then Base64, so the
            // binary payload fits in a string-valued context entry.
            var zippedJsonString = Convert.ToBase64String(CompressionUtilities.Zipped(Encoding.UTF8.GetBytes(jsonString)));
            context["objects"] = zippedJsonString;
            var jsonContext = JsonConvert.SerializeObject(context);
            var str = await webService.PostRequest(url, jsonContext);
            var anonymousType = new { status = string.Empty };
            var returnString = JsonConvert.DeserializeAnonymousType(str, anonymousType);
            return returnString.status == ServerSuccess;
        }

        /// <summary>
        /// Returns the string RETURN_CODE_TRIAL_EMAIL_SENT unless the reply's objectClassName is
        /// IDDException, in which case it returns an Exception carrying errorReason; nothing is
        /// thrown for a server-side refusal.
        /// </summary>
        public async Task<dynamic> RequestTrial(string company, string firstName, string middleName, string lastName, string email)
        {
            var context = DefaultLoginContext;
            context["companyName"] = company;
            context["firstName"] = firstName;
            context["middleName"] = middleName;
            context["lastName"] = lastName;
            context["emailAddress"] = email;
            var returnString = JObject.Parse(await webService.RequestTrial(context));
            var objectClassName = (string)returnString["objectClassName"];
            return objectClassName == "IDDException"
                ? (dynamic)new Exception(((string)returnString["errorReason"]))
                : "RETURN_CODE_TRIAL_EMAIL_SENT";
        }

        /// <summary>
        /// Posts the identifying context and maps the reply into an FaUserAssign; the password
        /// argument is not read.
        /// </summary>
        public async Task<FaUserAssign> FetchUserAssignedAssets(string user, string password)
        {
            var context = DefaultLoginContext;
            context["emailAddress"] = user;
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            var url = $"{webService.ServerHost}/FAServer/json/fetchUserAssign";
            var jsonContext = JsonConvert.SerializeObject(context);
            var str = await webService.PostRequest(url, jsonContext);
            var anonymousType = new
            {
                id = string.Empty,
                userID = string.Empty,
                rowVersion = string.Empty,
                customerID = string.Empty,
                lastModified = string.Empty,
                created = string.Empty,
                returnCode = string.Empty,
            };
            // long.Parse and DateTime.Parse below throw if any of these fields is absent or not in
            // the expected format; created and returnCode are read but not copied.
            var returnString = JsonConvert.DeserializeAnonymousType(str, anonymousType);
            return new FaUserAssign
            {
                RowVersion = long.Parse(returnString.rowVersion),
                CustomerId = long.Parse(returnString.customerID),
                ServerId = long.Parse(returnString.id),
                UserId = long.Parse(returnString.userID),
                LastModified = DateTime.Parse(returnString.lastModified, CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// Same context as FetchUserAssignedAssets, but the reply is returned as raw bytes from
        /// PostBinaryRequest.
        /// </summary>
        public async Task<byte[]> FetchAssignedAssets(string user, string password)
        {
            var context = DefaultLoginContext;
            context["emailAddress"] = user;
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            var url = $"{webService.ServerHost}/FAServer/json/fetchAssignedAssets";
            var jsonContext = JsonConvert.SerializeObject(context);
            return await webService.PostBinaryRequest(url, jsonContext);
        }

        /// <summary>
        /// Copies the login context into an object-valued dictionary because the caller's objects
        /// value need not be a string. Each key read rebuilds DefaultLoginContext.
        /// </summary>
        public async Task<string> FetchObjects(dynamic objects)
        {
            var context = new Dictionary<string, object>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["iddURL"] = objects;
            return await webService.FetchObjects(context);
        }

        /// <summary>
        /// Like UpdateFontUsage, the objects are packed as zipped, Base64 JSON, so the
        /// string-valued login context can hold them.
        /// </summary>
        public async Task<string> InsertObjects(dynamic objects)
        {
            var context = DefaultLoginContext;
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            var jsonString = JsonConvert.SerializeObject(objects);
            var zippedString = Convert.ToBase64String(CompressionUtilities.Zipped(Encoding.UTF8.GetBytes(jsonString)));
            context["objects"] = zippedString;
            return await webService.InsertObjects(context);
        }

        /// <summary>
        /// Passes a single object unpacked under the "object" key, unlike InsertObjects.
        /// </summary>
        public async Task<string> InsertObject(dynamic obj)
        {
            var context = new Dictionary<string, object>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["object"] = obj;
            return await webService.InsertObject(context);
        }

        /// <summary>
        /// Requests the join named joinName for the objects given as iddURL.
        /// </summary>
        public async Task<string> PullJoins(dynamic objects, string joinName)
        {
            var context = new Dictionary<string, object>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["iddURL"] = objects;
            context["joinName"] = joinName;
            return await webService.PullJoins(context);
        }

        /// <summary>
        /// Batch form: takes a list of join entries and sends them through the V9 endpoint instead
        /// of one iddURL and join name.
        /// </summary>
        public async Task<string> PullJoins(List<Dictionary<string, dynamic>> joinEntries)
        {
            var context = new Dictionary<string, object>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["joinEntries"] = joinEntries;
            return await webService.PullJoinsV9(context);
        }

        /// <summary>
        /// Returns the raw bytes of the files for the objects that objectUrl addresses; the URL
        /// travels as its JSON string form.
        /// </summary>
        public async Task<byte[]> PullFontFiles(IDDUrl objectUrl)
        {
            var context = DefaultLoginContext;
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["iddURL"] = objectUrl.ToJsonString();
            var url = $"{webService.ServerHost}/FAServer/json/pullFontFiles";
            var jsonContext = JsonConvert.SerializeObject(context);

            return await webService.PostBinaryRequest(url, jsonContext);
        }

        /// <summary>
        /// Batch push of join entries through the V9 endpoint.
        /// </summary>
        public async Task<string> PushJoins(List<Dictionary<string, dynamic>> joinEntries)
        {
            var context = new Dictionary<string, dynamic>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["joinEntries"] = joinEntries;
            return await webService.PushJoinsV9(context);
        }

        /// <summary>
        /// Links forObject to the objects in iddUrl under joinName. forObject is addressed by an
        /// IDDUrl built from its runtime class name and its gid column.
        /// </summary>
        public async Task<string> PushJoins(IDDUrl iddUrl, string joinName, FAServerBase forObject)
        {
            var context = new Dictionary<string, dynamic>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            var selfUrl = new IDDUrl
            {
                ClassName = forObject.GetType().Name,
                ColumnName = "gid",
                ObjectIds = new List<string>() { forObject.gid },
                ObjectId = forObject.gid,
            };
            context["iddURL"] = selfUrl.ToJsonString();
            context["joinName"] = joinName;
            context["joinIDDUrl"] = iddUrl.ToJsonString();
            return await webService.PushJoins(context);
        }

        /// <summary>
        /// Reports to the server that the assets addressed by iddUrl have finished pushing.
        /// </summary>
        public async Task<string> PushAssetsCompleted(IDDUrl iddUrl)
        {
            var context = new Dictionary<string, dynamic>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["iddURL"] = iddUrl.ToJsonString();
            return await webService.PushAssetCompleted(context);
        }

        /// <summary>
        /// Posts a multipart form: one "jsonString" part with the context and font file list, then
        /// one "fileItems" part per uploadItems entry, named by its key. It logs the URL, the
        /// request and the response, and returns the response text.
        /// </summary>
        public async Task<string> Upload(List<FAFontFile> fontFiles, Dictionary<string, byte[]> uploadItems)
        {
            var context = new Dictionary<string, dynamic>();
            foreach (var key in DefaultLoginContext.Keys)
            {
                context[key] = DefaultLoginContext[key];
            }
            context["customerID"] = SoftwareRegistration.Activation["CustomerId"];
            context["machineID"] = SoftwareRegistration.Activation["MachineId"];
            context["userID"] = SoftwareRegistration.Activation["UserId"];
            context["fontFiles"] = fontFiles;
            using var httpClient = new HttpClient();
            var url = $"{webService.ServerHost}/FAServer/json/pushFontFiles";
            // The boundary gets a fresh upper-case GUID per request so it cannot collide with file
            // contents.
            using (var content = new MultipartFormDataContent("IDDBoundry-" + Guid.NewGuid().ToString("D").ToUpper()))
            {
                var paramString = JsonConvert.SerializeObject(context);
                logger.Info(url);
                logger.Info(JToken.Parse(paramString).ToString());

                var jsonString = new StringContent(paramString);
                // The part name is sent with quotes included, as the form-data header expects.
                jsonString.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"jsonString\"" };
                content.Add(jsonString);

                var mss = new List<MemoryStream>();

                foreach (var keyValuePair in uploadItems)
                {
                    var ms = new MemoryStream(keyValuePair.Value);
                    content.Add(CreateFileContent(ms, keyValuePair.Key, "application/octet-stream"));
                    mss.Add(ms);
                }

                using var response = await httpClient.PostAsync(url, content);
                // The memory streams are disposed only after PostAsync has read them.
                mss.ForEach(m => m.Dispose());
                var responseString = await response.Content.ReadAsStringAsync();
                // Parsing for the log throws if the server replies with anything other than JSON,
                // before the response is returned.
                logger.Info(JToken.Parse(responseString).ToString());
                return responseString;
            }
        }

        /// <summary>
        /// Uses only the email address, not the login context, and lets the caller name the server
        /// explicitly.
        /// </summary>
        public async Task<string> GetClientSettings(string server, string email)
        {
            var context = new Dictionary<string, dynamic>();
            context.Add("emailAddress", email);

            return await webService.GetClientSetting(server, context);
        }

        /// <summary>
        /// Builds one file part; directory separators in the name become the alternate separator,
        /// so on Windows "a\b.otf" is sent as "a/b.otf".
        /// </summary>
        private StreamContent CreateFileContent(Stream stream, string fileName, string contentType)
        {
            return new StreamContent(stream)
            {
                Headers =
            {
                ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"fileItems\"",
                    FileName = "\"" + fileName.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + "\""
                },
                ContentType = new MediaTypeHeaderValue(contentType)
            }
            };
        }

        /// <summary>
        /// Prints diagnostic lines to the console while scanning and returns the first non-loopback
        /// interface with a non-empty hardware address, as PhysicalAddress formats it: hex digits
        /// with no separators. Returns an empty string when no interface qualifies.
        /// </summary>
        private string GetMacAddress()
        {
            var computerProperties = IPGlobalProperties.GetIPGlobalProperties();
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            Console.WriteLine("Interface information for {0}.{1}     ", computerProperties.HostName, computerProperties.DomainName);
            if (nics == null || nics.Length < 1)
            {
                Console.WriteLine("  No network interfaces found.");
                return "";
            }

            Console.WriteLine("  Number of interfaces .................... : {0}", nics.Length);
            foreach (var adapter in nics)
            {
                var properties = adapter.GetIPProperties();
                Console.WriteLine();
                Console.WriteLine(adapter.Description);
                Console.WriteLine(string.Empty.PadLeft(adapter.Description.Length, '='));
                Console.WriteLine("  Interface type .......................... : {0}", adapter.NetworkInterfaceType);
                var pa = adapter.GetPhysicalAddress();
                Console.Write("  Physical address ........................ : ");
                if (pa.GetAddressBytes().Length > 0 && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    return pa.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Queries WMI for Win32_Processor and returns the ProcessorId of the first processor that
        /// reports one, upper-cased; null when none does.
        /// </summary>
        private string GetProcessorId()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
            {
                if (searcher != null)
                {
                    var collection = searcher.Get();
                    if (collection != null)
                    {
                        foreach (var share in collection)
                        {
                            if (share.Properties != null)
                            {
                                foreach (var pd in share.Properties)
                                {
                                    if (pd.Name == "ProcessorId")
                                    {
                                        return pd?.Value?.ToString().ToUpper();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Assigned in the static constructor after the instance, so the instance constructor must
        /// not log.
        /// </summary>
        protected static log4net.ILog logger;
    }

    /// <summary>
    /// Treats font sets as equal when their ServerId matches, for use with Distinct, HashSet and
    /// similar collections; null arguments throw.
    /// </summary>
    public class SetComparer : IEqualityComparer<FaFontSet>
    {
        public bool Equals(FaFontSet x, FaFontSet y) => x.ServerId == y.ServerId;

        public int GetHashCode(FaFontSet set)
            => set.ServerId.GetHashCode();
    }

    /// <summary>
    /// Same rule as SetComparer, applied to fonts: identity is the ServerId alone.
    /// </summary>
    public class FontComparer : IEqualityComparer<FaFont>
    {
        public bool Equals(FaFont x, FaFont y) => x.ServerId == y.ServerId;

        public int GetHashCode(FaFont font)
            => font.ServerId.GetHashCode();
    }
}
