namespace FontAgent.Tests.Shell
{
    using System.Collections.Generic;
    using Eldalor.Properties;
    using Xunit;

    /// <summary>
    /// The program's settings service over the stored user settings.
    /// </summary>
    [Collection("SharedState")]
    public class SettingsServiceTests
    {
        [Fact]
        public void WhatIsSetIsKeptForEveryInstance()
        {
            ISettingsService settings = new FontAgent.SettingsService();
            settings.DatabasePath = @"C:\Data\FontAgentPro.s3db";
            settings.Frequency = 3;
            settings.HideSystemFonts = true;
            settings.AuthorizationEmail = "anne@example.com";
            settings.LastLogin = "2026-12-01";

            ISettingsService other = new FontAgent.SettingsService();

            Assert.Equal(@"C:\Data\FontAgentPro.s3db", other.DatabasePath);
            Assert.Equal(3, other.Frequency);
            Assert.True(other.HideSystemFonts);
            Assert.Equal("anne@example.com", other.AuthorizationEmail);
            Assert.Equal("2026-12-01", other.LastLogin);
        }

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

        [Fact]
        public void AStoredRegistrationReadsBackAndAnEmptyOneIsInvalid()
        {
            ISettingsService settings = new FontAgent.SettingsService();
            settings.SoftwareRegistration = new SoftwareRegistration
            {
                IsValid = true,
                EmailAddress = "anne@example.com",
                PermissionTags = new List<string> { "12" }
            };

            SoftwareRegistration read = settings.SoftwareRegistration;
            Assert.True(read.IsValid);
            Assert.Equal("anne@example.com", read.EmailAddress);
            Assert.Equal(new List<string> { "12" }, read.PermissionTags);

            settings.SoftwareRegistration = new SoftwareRegistration();
            Assert.False(settings.SoftwareRegistration.IsValid);
        }
    }
}
