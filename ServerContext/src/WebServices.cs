/*
 * Acts as the client for the server's JSON endpoints. Each endpoint method serializes a context
 * dictionary with Json.NET, appends a path to ServerHost and posts the result through PostRequest.
 * PostRequest retries, logs the payload and the response, and turns a server-reported IDDException
 * into a thrown exception. PostBinaryRequest is a single-attempt path for byte responses, and
 * GetClientSetting targets a server passed by the caller instead of ServerHost.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;

namespace ServerContext
{
    public class WebServices
    {
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);



        /// <summary>
        /// Total attempts per PostRequest call, counting the first one, not extra retries.
        /// </summary>
        private const int retries = 4;
        public string ServerHost { get; set; }
        private readonly Eldalor.Core.Cipher cipher = new Eldalor.Core.Cipher();

        public WebServices(string serverHost)
        {
            if (!serverHost.ToLower().StartsWith("http"))
            {
                serverHost = "http://" + serverHost;
            }
            ServerHost = serverHost;
        }

        /// <summary>
        /// Makes up to four attempts, with a fresh WebClient each time and no delay between them.
        /// Any exception inside the try uses up an attempt, including invalid JSON in the payload
        /// or response and a server IDDException raised by HandleServerError. The fourth failure is
        /// rethrown.
        /// </summary>
        public async Task<string> PostRequest(string url, string payload)
        {
            var attempts = retries;
            while (attempts > 0)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        logger.Info(url);
                        // Re-parsing the payload checks that it is JSON and produces an indented
                        // form for the log; the bytes sent are this reformatted text, not the
                        // caller's original string.
                        var jPayload = JToken.Parse(payload).ToString();
                        logger.Info(jPayload);
                        var requestBytes = Encoding.UTF8.GetBytes(jPayload);
                        var uri = new Uri(url);

                        var responseBytes = await client.UploadDataTaskAsync(uri, "POST", requestBytes);
                        var responseData = Encoding.UTF8.GetString(responseBytes);
                        // This parse is only for logging, yet a non-JSON reply throws here and
                        // counts as a failed attempt; the caller receives the raw responseData.
                        var response = JToken.Parse(responseData).ToString();
                        logger.Info(response);
                        HandleServerError(responseData);
                        logger.Info("PostRequest:  " + sw.Elapsed);
                        return responseData;
                    }

                }
                catch (System.Exception ex)
                {

                    if (--attempts == 0) { throw ex; }
                }

            }
            // Reached only if retries were zero, since otherwise the loop either returns or
            // rethrows.
            return null;
        }

        /// <summary>
        /// Makes a single attempt with the proxy disabled and no HandleServerError check, so the
        /// raw bytes are returned whatever the server put in them.
        /// </summary>
        public async Task<byte[]> PostBinaryRequest(string url, string payload)
        {
            logger.Info(url);
            var jPayload = JToken.Parse(payload).ToString();
            logger.Info(jPayload);
            // The using declaration disposes the client when the method ends, after the awaited
            // upload completes.
            using var client = new WebClient();
            client.Proxy = null;
            var requestBytes = Encoding.UTF8.GetBytes(jPayload);
            var uri = new Uri(url);

            var responseBytes = await client.UploadDataTaskAsync(uri, "POST", requestBytes);

            return responseBytes;
        }

        public async Task<string> Ping(Dictionary<string, string> context)
        {
            // The endpoint methods differ only in the path appended to ServerHost and in the
            // dictionary's value type; all share PostRequest's retry and error handling.
            var url = ServerHost + "/FAServer/json/pingServer";
            string payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> RegisterSoftware(Dictionary<string, string> context)
        {
            var url = ServerHost + "/FAServer/json/registerSoftware";
            string payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> RequestTrial(Dictionary<string, string> context)
        {
            var url = ServerHost + "/FAServer/json/requestTrial";
            var payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> ResetPassword(Dictionary<string, string> context)
        {
            var url = ServerHost + "/FAServer/json/resetPassword";
            var payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> FetchObjects(Dictionary<string, object> context)
        {
            var url = ServerHost + "/FAServer/json/fetchObjects";
            var payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> PullJoins(Dictionary<string, object> context)
        {
            var url = ServerHost + "/FAServer/json/pullJoins";
            var payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> PullJoinsV9(Dictionary<string, object> context)
        {
            var url = ServerHost + "/FAServer/json/pullJoinsV9";
            var payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> PushJoinsV9(Dictionary<string, object> context)
        {
            var url = ServerHost + "/FAServer/json/pushJoinsV9";
            var payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> PushJoins(Dictionary<string, object> context)
        {
            var url = ServerHost + "/FAServer/json/pushJoins";
            var payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> PushAssetCompleted(Dictionary<string, object> context)
        {
            var url = ServerHost + "/FAServer/json/pushAssetCompleted";
            var payload = JsonConvert.SerializeObject(context);
            // Logs the formatted payload here, and PostRequest logs it again before sending.
            logger.Info(JToken.Parse(payload).ToString());
            return await PostRequest(url, payload);
        }


        public async Task<string> InsertObjects(Dictionary<string, string> context)
        {
            var url = ServerHost + "/FAServer/json/insertObjects";
            string payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> InsertObject(Dictionary<string, object> context)
        {
            var url = ServerHost + "/FAServer/json/insertObject";
            string payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }

        public async Task<string> GetClientSetting(string server, Dictionary<string, object> context)
        {
            var url = server + "/json/clientSetting";
            string payload = JsonConvert.SerializeObject(context);
            return await PostRequest(url, payload);
        }


        /// <summary>
        /// Only a top-level JSON object is inspected; arrays and scalars pass without effect. An
        /// object whose objectClassName is "IDDException" becomes a System.Exception with
        /// errorReason as its message, and text that isn't JSON makes DeserializeObject throw.
        /// </summary>
        public void HandleServerError(string response)
        {
            dynamic jResponse = JsonConvert.DeserializeObject<object>(response);
            if (jResponse.GetType() == typeof(JObject))
            {
                JObject jObject = JObject.Parse(response);
                string className = (string)jObject["objectClassName"];
                if (className == "IDDException")
                {
                    string detail = (string)jObject["errorReason"];
                    throw new System.Exception(detail);
                }
            }
           
        }

    }
}
