/*
 * Carries a software registration record that round-trips as JSON through
 * DataContractJsonSerializer: Create parses a string into an instance and ToString writes one back
 * out. The Can properties derive feature permissions from it. Single-user registrations allow
 * everything, while multi-user ones require PermissionTags to hold the numeric string of the
 * matching PermissionTagsEnum value or of the administer-server tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Eldalor.Properties
{
    public class SoftwareRegistration
    {
        /// <summary>
        /// Null or empty input returns a new default instance rather than null, with all flags
        /// false and Activation and PermissionTags left null.
        /// </summary>
        public static SoftwareRegistration Create(string json)
        {
            SoftwareRegistration info = null;
            if (!string.IsNullOrEmpty(json))
            {
                // Encoding.Unicode yields UTF-16 bytes, and the serializer's JSON reader detects
                // that encoding from them; malformed JSON makes ReadObject throw.
                using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    var ser = new DataContractJsonSerializer(typeof(SoftwareRegistration));
                    info = (SoftwareRegistration)ser.ReadObject(ms);
                }
                return info;
            }
            return new SoftwareRegistration();
        }

        public Dictionary<string, string> Activation { get; set; }
        public bool IsValid { get; set; }
        public bool IsMultiUser { get; set; }
        public int DaysToExpire { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public DateTime ServerDate { get; set; }
        public List<string> PermissionTags { get; set; }

        public override string ToString()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SoftwareRegistration));
                serializer.WriteObject(memoryStream, this);
                // WriteObject leaves the stream positioned at its end, so without rewinding,
                // ReadToEnd would return an empty string.
                memoryStream.Position = 0;
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public bool CanUploadFonts
        {
            get
            {
                if (IsMultiUser)
                {
                    // Tags are matched as enum numbers in text form: AllowUserToUploadFonts is 12,
                    // so the list must contain "12", or "10" for administer-server, which grants
                    // every permission below.
                    return PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToUploadFonts).ToString()) || PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToAdministerServer).ToString());
                }
                return true;
            }
        }

        public bool CanImportFonts
        {
            get
            {
                if (IsMultiUser)
                {
                    return PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToImportFonts).ToString()) || PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToAdministerServer).ToString());
                }
                return true;
            }
        }

        public bool CanExportFonts
        {
            get
            {
                if (IsMultiUser)
                {
                    return PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToExportFonts).ToString()) || PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToAdministerServer).ToString());
                }
                return true;
            }
        }

        public bool CanAccessFontFiles
        {
            get
            {
                if (IsMultiUser)
                {
                    return PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToAccessFontFiles).ToString()) || PermissionTags.Contains(((int)PermissionTagsEnum.AllowUserToAdministerServer).ToString());
                }
                return true;
            }
        }
    }
}
