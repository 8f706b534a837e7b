/*
 * Declares a service that is given a server, a user and a registration, is started and stopped,
 * and updates font usage asynchronously.
 */
using Eldalor.Properties;
using System.Threading.Tasks;

namespace ServerContext
{
    public interface IFontUsageService
    {
        string Server { get; set; }


        string User { get; set; }


        SoftwareRegistration Registration { get; set; }
        void Start();
        void Stop();

        Task UpdateFontUsage();

    }

}
