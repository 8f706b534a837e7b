using System.Threading.Tasks;

namespace Authentication
{
    /// <summary>
    /// Sign-in with the cloud identity provider, used instead of e-mail and password when the
    /// managed-client settings ask for it.
    /// </summary>
    public interface IOidcService
    {
        /// <summary>
        /// True only when the authorization server granted an activation and it has been stored
        /// as the registration; a refusal from the server is thrown with its reason.
        /// </summary>
        Task<bool> SignIn();
    }
}
