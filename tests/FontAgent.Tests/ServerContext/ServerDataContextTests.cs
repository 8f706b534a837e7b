namespace FontAgent.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading.Tasks;
    using CommonServiceLocator;
    using Eldalor.Orm;
    using Eldalor.Properties;
    using ServerContext;
    using ServerContext.ServerObjects;
    using Xunit;

    /// <summary>
    /// Sign-in and usage reports through ServerDataContext,
    /// against the server stand-in on a free loopback port, with the program's own settings
    /// service.
    /// </summary>
    [Collection("SharedState")]
    public class ServerDataContextTests : IDisposable
    {
        /// <summary>
        /// Static because the server field's initializer below cannot read an instance field.
        /// </summary>
        private static readonly Dictionary<string, object> clientSettings = new Dictionary<string, object>
        {
            ["authenticationServerUrl"] = "http://localhost:1/auth",
            ["isManagedClient"] = true,
            ["syncIntervalInHours"] = 6,
            ["hideSystemFonts"] = "true"
        };

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own server, stopped in
        /// Dispose.
        /// </summary>
        private readonly FAServer.Server server = new FAServer.Server(clientSettings);
        private readonly ISettingsService settings = new FontAgent.SettingsService();
        private readonly ServerDataContext context;

        /// <summary>
        /// The collection keeps these tests from running alongside others that set the process-wide
        /// locator.
        /// </summary>
        public ServerDataContextTests()
        {
            // ServerDataContext takes the settings service from the service locator.
            ServiceLocator.SetLocatorProvider(() => new InstanceLocator(settings));
            // Started before the context is made from its BaseAddress.
            server.Start();
            settings.SoftwareRegistration = new SoftwareRegistration();
            context = ServerDataContext.GetInstance(server.BaseAddress);
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public async Task ARefusedSignInReachesTheCaller()
        {
            // ThrowsAnyAsync also accepts types derived from Exception.
            var error = await Assert.ThrowsAnyAsync<Exception>(() => context.Register("anne@example.com", "secret"));

            Assert.Equal("Software registration is not available on this server.", error.Message);
            Assert.False(context.SoftwareRegistration.IsValid);
        }

        [Fact]
        public async Task UsageRowsSentAreAccepted()
        {
            // Replaces the fresh registration from the constructor with one holding activation
            // ids.
            context.SoftwareRegistration = new SoftwareRegistration
            {
                Activation = new Dictionary<string, string> { ["CustomerId"] = "3", ["MachineId"] = "5", ["UserId"] = "7" }
            };
            var usage = new FaFontUsage { ServerFontId = 11, CreatedOn = DateTime.Now, UsageType = 1 };

            Assert.True(await context.UpdateFontUsage("anne@example.com", new List<FAFontUsage> { new FAFontUsage(usage) }));
        }

        [Fact]
        public void WithoutAProcessorIdTheMachineIsNamedByANetworkCardNotTheLoopback()
        {
            // Mono has no WMI, so the processor id is empty and the MAC address stands in for it.
            var cards = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString()).Where(mac => mac.Length > 0);

            // When no non-loopback card has an address, the only accepted value is the empty
            // string.
            Assert.Contains(context.DefaultLoginContext["macAddress"], cards.DefaultIfEmpty(string.Empty));
        }

        [Fact]
        public void AServerDateThatCannotBeReadIsTheDefaultDate()
        {
            // Unreadable text gives default(DateTime) rather than an exception.
            Assert.Equal(default(DateTime), IDDDate.DateFromString("not a date"));
        }
    }
}
