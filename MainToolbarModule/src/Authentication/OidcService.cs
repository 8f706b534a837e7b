using Eldalor.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerContext;
using System.Threading.Tasks;

namespace Authentication
{
    /// <summary>
    /// Posts the login context for the configured e-mail to the configured authorization server.
    /// The server answers with an activation in the licence server's form, and only that answer is
    /// stored (valid for seven days) by ServerDataContext.SetSoftwareRegistration.
    /// </summary>
    public class OidcService : IOidcService
    {
        private const string SignInPath = "/json/signIn";

        private readonly ISettingsService settingsService;

        public OidcService(ISettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        public async Task<bool> SignIn()
        {
            var context = ServerDataContext.GetInstance(settingsService.Server);
            var login = context.DefaultLoginContext;
            login["emailAddress"] = settingsService.AuthorizationEmail;

            // An error reply from the server is thrown by PostRequest with the server's reason.
            var webService = new WebServices(settingsService.AuthorizationServer);
            var response = await webService.PostRequest(webService.ServerHost + SignInPath, JsonConvert.SerializeObject(login));

            if ((string)JObject.Parse(response)["returnCode"] != "RETURN_CODE_SOFTWARE_ACTIVATION")
            {
                return false;
            }

            // No password is typed for this login, so none is kept with the registration.
            context.SetSoftwareRegistration(settingsService.AuthorizationEmail, string.Empty, response);
            return true;
        }
    }
}
