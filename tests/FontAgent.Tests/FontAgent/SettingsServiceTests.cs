namespace FontAgent.Tests.Shell
{
    using Eldalor.Properties;
    using Xunit;

    /// <summary>
    /// The program's settings service over the stored user settings.
    /// </summary>
    [Collection("SharedState")]
    public class SettingsServiceTests
    {
        [Fact]
        public void TheCloudServerReplacesTheStoredServerOnlyWhileItIsInUse()
        {
            ISettingsService settings = new FontAgent.SettingsService();
            settings.DefaultServer = "http://localhost:8080";

            settings.UseCloudServer = true;
            Assert.Equal(string.Empty, settings.Server);
            Assert.Equal("http://localhost:8080", settings.DefaultServer);

            settings.UseCloudServer = false;
            Assert.Equal("http://localhost:8080", settings.Server);
        }
    }
}
