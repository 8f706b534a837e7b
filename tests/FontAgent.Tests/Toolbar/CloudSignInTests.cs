namespace FontAgent.Tests.Toolbar
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Authentication;
    using CommonServiceLocator;
    using Eldalor.Core.Events;
    using Eldalor.Properties;
    using MainToolbarModule.ViewModels;
    using Prism.Events;
    using ServerContext;
    using Xunit;

    /// <summary>
    /// The cloud sign-in and what a sign-in hands on, against the server stand-in on a free
    /// loopback port, with the program's own settings service.
    /// </summary>
    [Collection("SharedState")]
    public class CloudSignInTests : IDisposable
    {
        private readonly FAServer.Server server = new FAServer.Server();
        private readonly ISettingsService settings = new FontAgent.SettingsService();

        public CloudSignInTests()
        {
            // ServerDataContext takes the settings service from the service locator.
            ServiceLocator.SetLocatorProvider(() => new InstanceLocator(settings));
            server.Start();

            settings.Server = server.BaseAddress;
            settings.User = string.Empty;
            settings.Password = string.Empty;
            settings.SoftwareRegistration = new SoftwareRegistration();
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public async Task ARefusedCloudSignInStoresNoRegistration()
        {
            settings.AuthorizationServer = server.BaseAddress;
            settings.AuthorizationEmail = "anne@example.com";

            var refusal = await Assert.ThrowsAnyAsync<Exception>(() => new OidcService(settings).SignIn());

            Assert.Contains("Sign-in is not available", refusal.Message);

            Assert.False(settings.SoftwareRegistration.IsValid);
            Assert.Equal(string.Empty, settings.User);
        }

        [Fact]
        public void AfterASignInUsageIsReportedToTheNewServerWithTheNewRegistration()
        {
            var events = new EventAggregator();
            var usage = new FontUsageService();
            var ribbon = new RibbonViewModel(null, events, null, settings, usage, null, null);

            settings.User = "anne@example.com";
            settings.SoftwareRegistration = new SoftwareRegistration { IsValid = true, EmailAddress = "anne@example.com" };
            events.GetEvent<ServerChangedEvent>().Publish("http://localhost:1");

            Assert.Equal("http://localhost:1", usage.Server);
            Assert.Equal("anne@example.com", usage.User);
            Assert.True(usage.Registration.IsValid);
            GC.KeepAlive(ribbon);
        }
    }
}
