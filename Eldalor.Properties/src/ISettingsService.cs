/*
 * Declares the settings contract for connection, login, visibility, synchronization and
 * registration state, and the numeric permission codes whose names SoftwareRegistration matches
 * against its tag strings.
 */
namespace Eldalor.Properties
{
    public interface ISettingsService
    {
        string DatabasePath { get; set; }

        string FontsFolder { get; set; }

        string ClientSettingsPath { get; set; }

        string User { get; set; }

        string DefaultServer { get; set; }

        string Server { get; set; }

        string Password { get; set; }

        string AuthorizationServer { get; set; }

        string AuthorizationEmail { get; set; }

        bool UseCloudServer { get; set; }

        bool DeactivateFontsOnExit { get; set; }

        bool PropertiesVisible { get; set; }

        bool SetsVisible { get; set; }

        bool PlayerVisible { get; set; }

        bool EnableAutoActivation { get; set; }

        bool ShowConflictResolver { get; set; }

        bool HideSystemFonts { get; set; }

        /// <summary>
        /// Held as an object; SoftwareRegistration.ToString and Create convert it to and from JSON.
        /// </summary>
        SoftwareRegistration SoftwareRegistration { get; set; }

        /// <summary>
        /// Get-only, so implementers supply the value and callers cannot set it.
        /// </summary>
        string Version { get; }

        string CustomText { get; set; }

        bool ShowDeactivateDialogOnQuit { get; set; }

        bool HasTypekitFonts { get; set; }

        bool AllowSharing { get; set; }

        string LastSynchronization { get; set; }

        bool Synchronize { get; set; }

        int Frequency { get; set; }

        string Interval { get; set; }

        bool ShowWarning { get; set; }

        bool IsManagedClient { get; set; }

        bool IsAzureLogin { get; set; }

        string LastLogin { get; set; }
    }

    /// <summary>
    /// SoftwareRegistration compares PermissionTags with member names via ToString, not with these
    /// numbers, so renaming a member changes which tag grants the permission.
    /// </summary>
    public enum PermissionTagsEnum
    {
        /// <summary>
        /// Grants every Can check in SoftwareRegistration for multi-user registrations.
        /// </summary>
        AllowUserToAdministerServer = 10,
        AllowUserToAdministerGroup = 11,
        AllowUserToUploadFonts = 12,
        AllowUserToEditSets = 14,
        AllowUserToEditLicenseInfo = 15,

        AllowUserToImportFonts = 16,
        AllowUserToExportFonts = 17,
        AllowUserToAccessFontFiles = 18,
    }
}
