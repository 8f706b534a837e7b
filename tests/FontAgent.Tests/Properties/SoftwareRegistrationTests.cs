namespace FontAgent.Tests.Properties
{
    using System;
    using System.Collections.Generic;
    using Eldalor.Properties;
    using Xunit;

    /// <summary>
    /// The registration record that the licence-gated jobs read: how it is stored (ToString and
    /// Create) and which font operations it allows.
    /// </summary>
    public class SoftwareRegistrationTests
    {
        private static SoftwareRegistration MultiUser(params PermissionTagsEnum[] tags)
        {
            var registration = new SoftwareRegistration { IsMultiUser = true, PermissionTags = new List<string>() };
            foreach (var tag in tags)
            {
                registration.PermissionTags.Add(tag.ToString());
            }

            return registration;
        }

        [Fact]
        public void StoredRecordReadsBackWithItsDates()
        {
            var registration = new SoftwareRegistration
            {
                Activation = new Dictionary<string, string> { { "key", "value" } },
                IsValid = true,
                IsMultiUser = true,
                DaysToExpire = 12,
                EmailAddress = "user@example.invalid",
                Password = "secret",
                ServerDate = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc),
                PermissionTags = new List<string> { PermissionTagsEnum.AllowUserToImportFonts.ToString() },
                RegistrationExpirationDate = new DateTime(2022, 1, 2, 0, 0, 0, DateTimeKind.Utc),
            };

            var read = SoftwareRegistration.Create(registration.ToString());

            Assert.True(read.IsValid);
            Assert.True(read.IsMultiUser);
            Assert.Equal(12, read.DaysToExpire);
            Assert.Equal("user@example.invalid", read.EmailAddress);
            Assert.Equal("secret", read.Password);
            Assert.Equal("value", read.Activation["key"]);
            Assert.Equal(registration.PermissionTags, read.PermissionTags);
            Assert.Equal(registration.ServerDate, read.ServerDate.ToUniversalTime());
            Assert.Equal(registration.RegistrationExpirationDate, read.RegistrationExpirationDate.ToUniversalTime());
        }

        [Fact]
        public void StoredRecordWithDefaultDatesReadsBack()
        {
            var read = SoftwareRegistration.Create(new SoftwareRegistration().ToString());

            Assert.Equal(DateTime.MinValue, read.ServerDate.ToUniversalTime().Date);
            Assert.Equal(DateTime.MinValue, read.RegistrationExpirationDate.ToUniversalTime().Date);
            Assert.False(read.IsValid);
        }

        [Fact]
        public void EmptyJsonGivesSingleUserRegistrationThatAllowsEverything()
        {
            var registration = SoftwareRegistration.Create(string.Empty);

            Assert.False(registration.IsValid);
            Assert.False(registration.IsMultiUser);
            Assert.True(registration.CanUploadFonts);
            Assert.True(registration.CanImportFonts);
            Assert.True(registration.CanExportFonts);
            Assert.True(registration.CanAccessFontFiles);
        }

        [Fact]
        public void MultiUserAdministratorMayDoEverything()
        {
            var registration = MultiUser(PermissionTagsEnum.AllowUserToAdministerServer);

            Assert.True(registration.CanUploadFonts);
            Assert.True(registration.CanImportFonts);
            Assert.True(registration.CanExportFonts);
            Assert.True(registration.CanAccessFontFiles);
        }

        [Fact]
        public void MultiUserSpecificTagAllowsOnlyItsOperation()
        {
            var registration = MultiUser(PermissionTagsEnum.AllowUserToImportFonts);

            Assert.True(registration.CanImportFonts);
            Assert.False(registration.CanUploadFonts);
            Assert.False(registration.CanExportFonts);
            Assert.False(registration.CanAccessFontFiles);
        }
    }
}
