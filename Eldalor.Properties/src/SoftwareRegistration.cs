/*
 * Carries a license registration and converts it to and from JSON with DataContractJsonSerializer.
 * Create parses text, ToString writes a copy after EnsureDateTimesAreSerializable clamps its dates
 * so writing cannot fail, and the Can properties derive feature permissions from IsMultiUser and
 * PermissionTags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Eldalor.Properties
{
    public class SoftwareRegistration
    {
        /// <summary>
        /// Null or empty text yields a default instance, where IsMultiUser is false so every Can
        /// property returns true; malformed JSON throws from ReadObject and is not caught here.
        /// </summary>
        public static SoftwareRegistration Create(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                // The string is encoded as UTF-16 bytes for the serializer to read.
                using (MemoryStream jsonStream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    return (SoftwareRegistration)(new DataContractJsonSerializer(typeof(SoftwareRegistration))).ReadObject(jsonStream);
                }
            }
            else
            {
                return new SoftwareRegistration();
            }
        }

        private static void EnsureDateTimesAreSerializable(SoftwareRegistration softwareRegistration)
        {
            softwareRegistration.ServerDate = MakeSerializerSafe(softwareRegistration.ServerDate);
            softwareRegistration.RegistrationExpirationDate = MakeSerializerSafe(softwareRegistration.RegistrationExpirationDate);
        }

        /// <summary>
        /// The serializer converts non-UTC dates to UTC when writing and throws if that leaves the
        /// DateTime range, so the same subtraction is checked here first. Example: default
        /// ServerDate has 0 ticks; at UTC+1, 0 minus 36,000,000,000 is negative, so a UTC-kind
        /// minimum is returned; at UTC-5 the value is kept.
        /// </summary>
        private static DateTime MakeSerializerSafe(DateTime value)
        {
            if (value.Kind == DateTimeKind.Utc)
                return value;

            long ticks = value.Ticks - TimeZone.CurrentTimeZone.GetUtcOffset(value).Ticks;

            if (ticks > DateTime.MaxValue.Ticks || ticks < DateTime.MinValue.Ticks)
                return DateTime.MinValue.ToUniversalTime();

            return value;
        }

        public Dictionary<string, string> Activation { get; set; }

        public bool IsValid { get; set; }

        public bool IsMultiUser { get; set; }

        public int DaysToExpire { get; set; }

        public string EmailAddress { get; set; }

        public string Password { get; set; }

        public DateTime ServerDate { get; set; }

        public List<string> PermissionTags { get; set; }

        public DateTime RegistrationExpirationDate { get; set; }

        public override string ToString()
        {
            // Dates are adjusted on a copy so this instance keeps its own values; Activation and
            // PermissionTags are shared references, not duplicated.
            var serializeSafeRegistration =
                new SoftwareRegistration()
                {
                    Activation = Activation,
                    IsValid = IsValid,
                    IsMultiUser = IsMultiUser,
                    DaysToExpire = DaysToExpire,
                    EmailAddress = EmailAddress,
                    Password = Password,
                    ServerDate = ServerDate,
                    PermissionTags = PermissionTags,
                    RegistrationExpirationDate = RegistrationExpirationDate,
                };

            EnsureDateTimesAreSerializable(serializeSafeRegistration);

            using (MemoryStream stream = new MemoryStream())
            {
                (new DataContractJsonSerializer(typeof(SoftwareRegistration))).WriteObject(stream, serializeSafeRegistration);
                // Rewinds after writing so the reader starts at the first byte rather than at the
                // end.
                stream.Position = 0;

                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Single-user registrations always allow; multi-user ones need the administer-server tag
        /// or the upload tag. PermissionTags must be non-null when IsMultiUser is true, since
        /// Contains is then called on it.
        /// </summary>
        public bool CanUploadFonts
        {
            get
            {
                return !this.IsMultiUser || this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToAdministerServer.ToString()) ||
                       this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToUploadFonts.ToString());
            }
        }

        public bool CanImportFonts
        {
            get
            {
                return !this.IsMultiUser || this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToAdministerServer.ToString()) ||
                       this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToImportFonts.ToString());
            }
        }

        public bool CanExportFonts
        {
            get
            {
                return !this.IsMultiUser || this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToAdministerServer.ToString()) ||
                       this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToExportFonts.ToString());
            }
        }

        /// <summary>
        /// Same pattern as CanUploadFonts, with the file-access tag in place of the upload tag.
        /// </summary>
        public bool CanAccessFontFiles
        {
            get
            {
                return !this.IsMultiUser || this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToAdministerServer.ToString()) ||
                       this.PermissionTags.Contains(PermissionTagsEnum.AllowUserToAccessFontFiles.ToString());
            }
        }
    }
}
