/*
 * A process-wide singleton holds the client's connection state for one server and turns each
 * operation into a request dictionary sent through WebServices. GetInstance must run first: when
 * the server name changes, it sets the machine identifier, the host and the web service, and
 * reloads the stored registration from the settings service. Every request starts from
 * DefaultLoginContext, and most also add the customer, machine and user ids from
 * SoftwareRegistration.Activation, so a registration must be loaded, registered or set before
 * those calls. Register probes ports before registering, object payloads are zipped and base64
 * encoded, and Upload posts a multipart form.
 */
using Eldalor.Properties;
using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Eldalor.Orm;
using Eldalor.Core;
using System.IO;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Management;
using ServerContext.ServerObjects;
using System.Net.Http;
using System.Net.Http.Headers;

using Utilities;

namespace ServerContext
{
	public class ServerDataContext
	{
		#region Ctor

		/// <summary>
		/// The static constructor builds the single instance before the logger is assigned.
		/// Building the instance runs the field initializers, so ServiceLocator.Current must
		/// already be configured when the type is first touched.
		/// </summary>
		static ServerDataContext(){
			instance = new ServerDataContext ();

			logger = log4net.LogManager.GetLogger (MethodBase.GetCurrentMethod().DeclaringType);

		}

		/// <summary>
		/// Ports Register tries, in order. The empty entry means the host as given is tried first.
		/// A failure on the last entry is rethrown, and failures on the others are swallowed.
		/// </summary>
		private readonly List<string> ports = new List<string>() { string.Empty, "8080", "6996", "6997" }; 

		private static readonly ServerDataContext instance;
		private readonly ISettingsService settingsService = ServiceLocator.Current.GetInstance<ISettingsService> ();
		/// <summary>
		/// Sent as the "macAddress" field of every login context. It holds the processor id, or the
		/// MAC address when no processor id can be read.
		/// </summary>
		private string processorId;
		private WebServices webService; 
		protected static log4net.ILog logger;

		private ServerDataContext ()
		{

		}

		/// <summary>
		/// Status value that UpdateFontUsage and FetchUserAssignedAssets compare server responses
		/// against.
		/// </summary>
		public const string ServerSuccess = "666";

		#endregion

		#region Public Methods

		public static ServerDataContext GetInstance(string serverName){

			if (instance.ServerNameOrIP != serverName) {

				instance.LastPingDate = DateTime.Today.AddYears(-1);

				instance.processorId = instance.GetProcessorId ();
				// GetMacAddress returns an empty string when no usable adapter exists, so the
				// identifier can end up empty.
				instance.processorId = string.IsNullOrEmpty (instance.processorId) ? instance.GetMacAddress ().ToString () : instance.processorId;


				instance.ServerNameOrIP = serverName;
				instance.webService = new WebServices (serverName);
				// Replaces any in-memory registration with the persisted one from the settings
				// service.
				instance.SoftwareRegistration = instance.settingsService.SoftwareRegistration; 
			}

			return instance;

		}

		/// <summary>
		/// Builds a new dictionary on every get, so callers can add keys without affecting other
		/// requests. Each get also queries DNS again.
		/// </summary>
		public Dictionary<string,string> DefaultLoginContext
		{
			get{
				// hostIP uses the first IPv4 address, or the first address of any family mapped to
				// IPv4 form. If DNS returns no addresses, indexing hostAddresses[0] throws.
				var hostAddresses = Dns.GetHostAddresses (Dns.GetHostName ());

				return new Dictionary<string, string>() {
					{ "hostIP", (hostAddresses.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? hostAddresses[0]).MapToIPv4().ToString() },
					{ "hostName", Dns.GetHostName() },
					{ "macAddress", processorId },
					{ "apiVersion", "10000" },
					{ "bundleIdentifier", "com.zenletix.v10.fontagent" },
					{ "bundleVersion", "10.0.0"}
				};
			}
		}

		private DateTime LastPingDate { get; set; }

		public SoftwareRegistration SoftwareRegistration { get; set; }
		public string ServerNameOrIP { get; set; }
		public string FontFolderPath { get; set; }
		/// <summary>
		/// Alias for ServerNameOrIP. Setting it changes the name that GetInstance compares against.
		/// </summary>
		public string DisplayName { 
			get{ return ServerNameOrIP; }
			set{ ServerNameOrIP = value; }
		}

		/// <summary>
		/// Sends only the basic login context, with no registration ids, so it works before
		/// registration.
		/// </summary>
		public async Task<string> Ping(){
			var result = await webService.Ping (this.DefaultLoginContext);
			return result;
		}

		/// <summary>
		/// Adds the email and the cipher-encrypted password to the login context, normalizes the
		/// host and probes ports, then calls RegisterSoftware. SoftwareRegistration is replaced in
		/// memory only when the server answers with the activation code, and it is not persisted
		/// here. The server's return code is returned in every case.
		/// </summary>
		public async Task<string> Register(string user, string password){

			var cipher = new Cipher ("CIPHER_KEY_PLACEHOLDER");
			var encrypted = cipher.EncryptString (password);

			var context = this.DefaultLoginContext;
			context ["emailAddress"] = user;
			context ["password"] = encrypted;

			// Adds a scheme so that the colon count checked below is predictable.
			if (!instance.ServerNameOrIP.StartsWith ("http")) {
				instance.ServerNameOrIP = "http://" + instance.ServerNameOrIP;
			}

			#region Try different ports

			if (instance.ServerNameOrIP.Split (':').Length != 3) {
				var tmpHost = instance.ServerNameOrIP;

				foreach (var port in ports) {	//Try to connect at least '8080'
					try {
						tmpHost = string.IsNullOrEmpty (port) ? tmpHost : (instance.ServerNameOrIP + ":" + port);
						webService.ServerHost = tmpHost;
						await webService.Ping (context);

						// On the first successful ping, the working host with its port becomes the
						// stored server name.
						if (tmpHost != instance.ServerNameOrIP) {
							instance.ServerNameOrIP = tmpHost;
						}

						break;
					} catch (Exception ex) {
						if (ports.Last () == port) {
							throw ex;
						}
					}
				}
			}
			#endregion


			var response = await webService.RegisterSoftware (context);
			// Template whose shape tells DeserializeAnonymousType which JSON fields to read from
			// the registration response.
			var configuration = new {
				returnCode = string.Empty,
				userID = string.Empty,
				bundleIdentifier = string.Empty,
				bundleVersion = string.Empty,
				activation = new {
					id = string.Empty,
					customerID = string.Empty,
					machineID = string.Empty,
					userID = string.Empty,
					activationCode = string.Empty,
					apiVersion = string.Empty,
					created = string.Empty,
					bundleIdentifier = string.Empty,
					bundleVersion = string.Empty,
					gid = string.Empty
				},
				isMultiUser = string.Empty,
				serverDateString = string.Empty,
				permissionTags = new List<string>()
			};

			var result = JsonConvert.DeserializeAnonymousType(response, configuration);

			// DateTime.Parse uses the invariant culture and throws if serverDateString is absent
			// or not a parsable date. The stored password is the encrypted form, and ApiVersion
			// comes from the login context.
			if (result.returnCode == "RETURN_CODE_SOFTWARE_ACTIVATION") {
				SoftwareRegistration = new SoftwareRegistration () {
					Activation = new Dictionary<string, string> () {  
						{ "MachineId", result.activation.machineID },
						{ "Gid", result.activation.gid },
						{ "Created", result.activation.created },
						{ "BundleVersion", result.activation.bundleVersion},
						{ "CustomerId", result.activation.customerID },
						{ "Id", result.activation.id },
						{ "ActivationCode", result.activation.activationCode },
						{ "BundleIdentifier", result.activation.bundleIdentifier },
						{ "UserId", result.activation.userID },
						{ "IsMultiUser", result.isMultiUser },
						{ "ApiVersion", context["apiVersion"] }
					},
					EmailAddress = user,
					IsMultiUser = result.isMultiUser == "1",
					IsValid = true,
					Password = encrypted,
					ServerDate = DateTime.Parse(result.serverDateString, CultureInfo.InvariantCulture),
					PermissionTags = result.permissionTags

				};
			}

			return result.returnCode;

		}

		/// <summary>
		/// Rebuilds a registration from a response JSON obtained earlier, without checking its
		/// returnCode. The password is stored exactly as passed, with no encryption here. The
		/// registration expires seven days from the local current time. It is assigned in memory
		/// first and then persisted, together with the user, through the settings service.
		/// </summary>
		public void SetSoftwareRegistration (string user, string password, string json){
			var configuration = new {
				returnCode = string.Empty,
				userID = string.Empty,
				bundleIdentifier = string.Empty,
				bundleVersion = string.Empty,
				activation = new {
					id = string.Empty,
					customerID = string.Empty,
					machineID = string.Empty,
					userID = string.Empty,
					activationCode = string.Empty,
					apiVersion = string.Empty,
					created = string.Empty,
					bundleIdentifier = string.Empty,
					bundleVersion = string.Empty,
					gid = string.Empty
				},
				isMultiUser = string.Empty,
				serverDateString = string.Empty,
				permissionTags = new List<string>()
			};

			var result = JsonConvert.DeserializeAnonymousType(json, configuration);

			SoftwareRegistration = new SoftwareRegistration () {
				Activation = new Dictionary<string, string> () {  
					{ "MachineId", result.activation.machineID },
					{ "Gid", result.activation.gid },
					{ "Created", result.activation.created },
					{ "BundleVersion", result.activation.bundleVersion},
					{ "CustomerId", result.activation.customerID },
					{ "Id", result.activation.id },
					{ "ActivationCode", result.activation.activationCode },
					{ "BundleIdentifier", result.activation.bundleIdentifier },
					{ "UserId", result.activation.userID },
					{ "IsMultiUser", result.isMultiUser },
					{ "ApiVersion", DefaultLoginContext["apiVersion"] }
				},
				EmailAddress = user,
				IsMultiUser = result.isMultiUser == "1",
				IsValid = true,
				Password = password,
				ServerDate = DateTime.Parse(result.serverDateString, CultureInfo.InvariantCulture),
				PermissionTags = result.permissionTags,
				RegistrationExpirationDate = DateTime.Now.AddDays(7)

			};
			this.settingsService.SoftwareRegistration = SoftwareRegistration;
			this.settingsService.User = user;
		}

		/// <summary>
		/// Requires a registration with Activation holding CustomerId, MachineId and UserId. The
		/// objects are serialized to JSON, encoded as UTF-8, zipped, base64 encoded and placed
		/// under "objects". The whole context is then posted as JSON to the updateFontUsages
		/// endpoint on the current ServerHost.
		/// </summary>
		public async Task<bool> UpdateFontUsage(string user, object objects){

			var context = this.DefaultLoginContext;
			context ["emailAddress"] = user;

			context ["customerID"] = SoftwareRegistration.Activation["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation["UserId"];


			string url = webService.ServerHost + "/FAServer/json/updateFontUsages";
			string json = JsonConvert.SerializeObject (objects);           

			var bytes = Utilities.CompressionUtilities.Zipped(UTF8Encoding.UTF8.GetBytes(json));
			var compressed = Convert.ToBase64String(bytes);            
			context ["objects"] = compressed;
			var jsonRequest = JsonConvert.SerializeObject (context);

			var response = await webService.PostRequest (url, jsonRequest);

			var typeData = new { 
				status = string.Empty
			};

			var result = JsonConvert.DeserializeAnonymousType(response, typeData);
			// The result is true only when status equals ServerSuccess. A missing status gives
			// false.
			return result.status == ServerSuccess;
		}

		/// <summary>
		/// A server error is returned as an Exception object, not thrown, so callers must check the
		/// result's type. Any other response yields the fixed trial code string.
		/// </summary>
		public async Task<object> RequestTrial(string company, string firstName, string middleName, string lastName, string email){
			var context = this.DefaultLoginContext;
			context ["companyName"] = company;
			context ["firstName"] = firstName;
			context ["middleName"] = middleName;
			context ["lastName"] = lastName;
			context ["emailAddress"] = email;

			var response = await webService.RequestTrial (context);

			var jObject = JObject.Parse (response);

			if ((string)jObject ["objectClassName"] == "IDDException") {
				return new Exception ((string)jObject ["errorReason"]);
			} else {
				return "RETURN_CODE_TRIAL_EMAIL_SENT";
			}

		}

		/// <summary>
		/// Returns an Exception object when the server reports an IDDException, and otherwise the
		/// response's returnCode, which is null when that field is absent.
		/// </summary>
		public async Task<object> ResetPassword(string user){
			var context = this.DefaultLoginContext;
			context ["emailAddress"] = user;
			var response = await webService.ResetPassword (context);
			var jObject = JObject.Parse (response);

			if ((string)jObject ["objectClassName"] == "IDDException") {
				return new Exception ((string)jObject ["errorReason"]);
			} else {
				return (string)jObject  ["returnCode"];
			}


		}

		/// <summary>
		/// Posts the identity context to fetchUserAssign and maps the reply into an FaUserAssign.
		/// </summary>
		public async Task<FaUserAssign> FetchUserAssignedAssets(string user, string password){
			var context = this.DefaultLoginContext;
			context ["emailAddress"] = user;

			context ["customerID"] = SoftwareRegistration.Activation["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation["UserId"];

			var url = webService.ServerHost + "/FAServer/json/fetchUserAssign";
			var jsonRequest = JsonConvert.SerializeObject (context);
			var response = await webService.PostRequest (url, jsonRequest);

			var serverUserAssign = new {
				status = string.Empty,
				id = string.Empty,
				customerID = string.Empty,
				userID = string.Empty,
				rowVersion = string.Empty,
				lastModified = string.Empty
			};

			var result = JsonConvert.DeserializeAnonymousType (response, serverUserAssign);
			// An empty or missing status is accepted, and any other value than ServerSuccess
			// throws. After that, long.Parse and DateTime.Parse throw if an id or the date is
			// missing or malformed.
			if (!string.IsNullOrEmpty (result.status) && result.status != ServerSuccess)
				throw new Exception ("The server refused the user assignment request: status " + result.status);

			var userAssign = new FaUserAssign () {  
				RowVersion = long.Parse(result.rowVersion),
				CustomerId = long.Parse(result.customerID),
				ServerId = long.Parse(result.id),
				UserId = long.Parse(result.userID),
				LastModified = DateTime.Parse(result.lastModified, CultureInfo.InvariantCulture)
			};

			return userAssign;

		}

		/// <summary>
		/// Posts the identity context and returns the binary response as is, without interpreting
		/// it.
		/// </summary>
		public async Task<byte[]> FetchAssignedAssets(string user, string password){
			var context = this.DefaultLoginContext;
			context ["emailAddress"] = user;

			context ["customerID"] = SoftwareRegistration.Activation["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation["UserId"];

			var url = webService.ServerHost + "/FAServer/json/fetchAssignedAssets";
			var jsonRequest = JsonConvert.SerializeObject (context);
			var response = await webService.PostBinaryRequest (url, jsonRequest);

			return response;
		}

		#endregion

		#region Server Requests


		/// <summary>
		/// Copies the login context into an object-valued dictionary so that non-string payloads
		/// can be added. The objects argument is passed unchanged under "iddURL".
		/// </summary>
		public async Task<string> FetchObjects(object objects){
			Dictionary<string, object> context = new Dictionary<string, object> ();
			foreach (var key in this.DefaultLoginContext.Keys) {
				context[key] = this.DefaultLoginContext[key];
			}
			context ["customerID"] = SoftwareRegistration.Activation["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation["UserId"];
			context ["iddURL"] = objects;

			var result = await webService.FetchObjects (context);
			return result;
		}

		/// <summary>
		/// Uses the same JSON, zip and base64 encoding of the payload as UpdateFontUsage, but sends
		/// it through WebServices.InsertObjects.
		/// </summary>
		public async Task<string> InsertObjects(object objects){
			var context = this.DefaultLoginContext;
			context ["customerID"] = SoftwareRegistration.Activation["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation["UserId"];

			string json = JsonConvert.SerializeObject (objects);           

			var bytes = Utilities.CompressionUtilities.Zipped(UTF8Encoding.UTF8.GetBytes(json));
			var compressed = Convert.ToBase64String(bytes);            
			context ["objects"] = compressed;

			var result = await webService.InsertObjects (context);
			return result;
		}

		/// <summary>
		/// Sends a single object uncompressed under "object".
		/// </summary>
		public async Task<string> InsertObject(object obj){
			Dictionary<string, object> context = new Dictionary<string, object> ();
			foreach (var key in this.DefaultLoginContext.Keys) {
				context[key] = this.DefaultLoginContext[key];
			}
			context ["customerID"] = SoftwareRegistration.Activation["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation["UserId"];
			context ["object"] = obj;

			var result = await webService.InsertObject (context);
			return result;
		}

		/// <summary>
		/// Pulls the join named joinName for the objects given under "iddURL".
		/// </summary>
		public async Task<string> PullJoins(object objects, string joinName){

			Dictionary<string, object> context = new Dictionary<string, object> ();
			foreach (var key in this.DefaultLoginContext.Keys) {
				context[key] = this.DefaultLoginContext[key];
			}

			context ["customerID"] = SoftwareRegistration.Activation["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation["UserId"];
			context ["iddURL"] = objects;
			context ["joinName"] = joinName;

			var result = await webService.PullJoins (context);
			return result;
		}

		/// <summary>
		/// Batch form that sends a list of join entries through the PullJoinsV9 call.
		/// </summary>
		public async Task<string> PullJoins(List<Dictionary<string,object>> joinEntries){
			Dictionary<string, object> context = new Dictionary<string, object> ();
			foreach (var key in this.DefaultLoginContext.Keys) {
				context [key] = this.DefaultLoginContext [key];
			}
			context ["customerID"] = SoftwareRegistration.Activation ["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation ["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation ["UserId"];
			context ["joinEntries"] = joinEntries;

			var result = await webService.PullJoinsV9 (context);
			return result;
		}

		/// <summary>
		/// The IDDUrl is sent as a JSON string, and the font file data comes back as raw bytes from
		/// the pullFontFiles endpoint.
		/// </summary>
		public async Task<byte[]> PullFontFiles(IDDUrl objectUrl){
			var context = this.DefaultLoginContext;
			context ["customerID"] = SoftwareRegistration.Activation ["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation ["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation ["UserId"];
			context ["iddURL"] = objectUrl.ToJsonString();

			string url = webService.ServerHost + "/FAServer/json/pullFontFiles";
			string json = JsonConvert.SerializeObject (context);

			var result = await webService.PostBinaryRequest (url, json);
			return result;
		}

		/// <summary>
		/// Batch form that pushes a list of join entries through the PushJoinsV9 call.
		/// </summary>
		public async Task<string> PushJoins(List<Dictionary<string,object>> joinEntries){
			var context = new Dictionary<string, object>();
			foreach (var key in this.DefaultLoginContext.Keys) {
				context[key] = this.DefaultLoginContext [key];
			}
			context ["customerID"] = SoftwareRegistration.Activation ["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation ["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation ["UserId"];

			context ["joinEntries"] = joinEntries;

			var result = await webService.PushJoinsV9 (context);
			return result;
		}

		/// <summary>
		/// Identifies forObject by its runtime class name and gid. For an object whose type is
		/// named X with gid g, iddURL names class X, column "gid" and ids [g]. joinIDDUrl carries
		/// the other side of the join, and joinName names the join.
		/// </summary>
		public async Task<string> PushJoins(IDDUrl iddUrl, string joinName, FAServerBase forObject){
			var context = new Dictionary<string, object> ();
			foreach (var key in this.DefaultLoginContext.Keys) {
				context [key] = this.DefaultLoginContext [key];
			}
			context ["customerID"] = SoftwareRegistration.Activation ["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation ["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation ["UserId"];

			var jsonObject = new IDDUrl () {
				ClassName = forObject.GetType ().Name,
				ColumnName = "gid",
				ObjectIds = new List<string> () {
					forObject.gid
				},
				ObjectId = forObject.gid
			};

			context ["iddURL"] = jsonObject.ToJsonString();
			context ["joinName"] = joinName;
			context ["joinIDDUrl"] = iddUrl.ToJsonString();

			var result = await webService.PushJoins (context);
			return result;
		}

		/// <summary>
		/// Reports to the server that assets pushed for the given IDDUrl are complete.
		/// </summary>
		public async Task<string> PushAssetsCompleted(IDDUrl iddUrl){
			var context = new Dictionary<string, object>();

			foreach (var key in this.DefaultLoginContext.Keys) {
				context[key] = this.DefaultLoginContext[key];
			}
			context ["customerID"] = SoftwareRegistration.Activation ["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation ["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation ["UserId"];

			context ["iddURL"] = iddUrl.ToJsonString();

			var result = await webService.PushAssetCompleted (context);
			return result;
		}

		#endregion

		#region Upload

		/// <summary>
		/// Posts a multipart form to pushFontFiles. The first part, named jsonString, holds the
		/// identity context plus the fontFiles metadata. Each uploadItems entry then follows as a
		/// fileItems part whose file name is the dictionary key. Returns the raw response text.
		/// </summary>
		public async Task<string> Upload(List<FAFontFile> fontFiles, Dictionary<string, byte[]> uploadItems){
			var context = new Dictionary<string, object>();
			foreach (var key in this.DefaultLoginContext.Keys) {
				context[key] = this.DefaultLoginContext [key];
			}
			context ["customerID"] = SoftwareRegistration.Activation ["CustomerId"];
			context ["machineID"] = SoftwareRegistration.Activation ["MachineId"];
			context ["userID"] = SoftwareRegistration.Activation ["UserId"];

			context ["fontFiles"] = fontFiles;

			using var httpClient = new HttpClient();
			var url = webService.ServerHost + "/FAServer/json/pushFontFiles";

			// The boundary is "IDDBoundry-" followed by an uppercase GUID, so it differs on every
			// call.
			using (var content = new MultipartFormDataContent("IDDBoundry-" + Guid.NewGuid().ToString("D").ToUpper()))
			{
				var json = JsonConvert.SerializeObject (context);


				logger.Info(url);
				logger.Info(JToken.Parse(json).ToString());

				var stringContent = new StringContent (json);

				// The part name is given with its quotes already in place, because the header
				// value is written as set.
				stringContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
				{
					Name = "\"jsonString\""
				};

				content.Add(stringContent);

				var mss = new List<MemoryStream> ();

				foreach (var pair in uploadItems) {
					var ss = new MemoryStream(pair.Value);
					content.Add(CreateFileContent(ss, pair.Key, "application/octet-stream"));
					mss.Add (ss);
				}

				using var resultMessage = await httpClient.PostAsync(url, content);

				// The memory streams are disposed only after PostAsync completes, since the
				// content reads from them while sending.
				mss.ForEach (m => m.Dispose ());

				var response = await resultMessage.Content.ReadAsStringAsync();

				// JToken.Parse pretty-prints the response for the log, and it throws if the
				// response is not JSON.
				logger.Info(JToken.Parse(response).ToString());
				return response;
			}

		}

		/// <summary>
		/// Sends only the email address and targets the server passed in, not the stored host.
		/// </summary>
		public async Task<string> GetClientSettings(string server, string email) {
			var context = new Dictionary<string, object>();
			context.Add ("emailAddress", email);
			var cs = await webService.GetClientSetting (server, context);
			return cs;
		}

		/// <summary>
		/// Builds one file part of the upload form. Directory separators become forward slashes, so
		/// on Windows "fonts\a.otf" is sent as "fonts/a.otf", while on systems where both
		/// separators are '/' the name is unchanged. The name is then wrapped in quotes.
		/// </summary>
		private StreamContent CreateFileContent(Stream stream, string fileName, string contentType)
		{
			var fileContent = new StreamContent(stream);
			fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
			{
				Name = "\"fileItems\"", 
				FileName = "\"" + fileName.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + "\""
			};
			fileContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);

			return fileContent;
		} 

		#endregion

		#region Private

		/// <summary>
		/// Returns the first adapter that has a non-empty physical address and is not loopback,
		/// formatted as PhysicalAddress.ToString gives it. Returns an empty string when there are
		/// no interfaces or none qualify, and writes adapter diagnostics to the console.
		/// </summary>
		private string GetMacAddress(){

			var computerProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
			var nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();


			Console.WriteLine("Interface information for {0}.{1}     ", computerProperties.HostName, computerProperties.DomainName);
			if (nics == null || nics.Length < 1)
			{
				Console.WriteLine("  No network interfaces found.");
				return "";
			}

			Console.WriteLine("  Number of interfaces .................... : {0}", nics.Length);
			foreach (var adapter in nics)
			{
				var mac = adapter?.GetPhysicalAddress();

				if (mac != null && mac.GetAddressBytes().Length > 0 && adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback) {
					return mac.ToString();
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Queries WMI for Win32_Processor and returns the uppercased ProcessorId of the first
		/// processor that reports one. Returns null when nothing is found or when any exception is
		/// thrown, such as WMI being unavailable; the exception is logged first.
		/// </summary>
		private  string GetProcessorId() {
			try {
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor")) {
					if (searcher != null) {
						var managementObjectCollection = searcher.Get ();

						if (managementObjectCollection != null) {
							foreach (ManagementBaseObject baseObject in  managementObjectCollection) {
								if (baseObject != null && baseObject.Properties != null) {
									foreach (PropertyData data in baseObject.Properties) {
										if (data != null && data.Name == "ProcessorId") {
											// A null property value yields null, which makes
											// GetInstance fall back to the MAC address.
											return data?.Value?.ToString ().ToUpper();
										}
									}
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				logger.Error (ex);
			}
			return null;
		}

		#endregion

	}
}
