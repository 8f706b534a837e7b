using System;

namespace Eldalor.Properties
{
    /// <summary>Provides a settings service interface for the application settings.</summary>
    public interface ISettingsService
    {
        string DatabasePath { get; set; }
        string FontsFolder { get; set; }   
        
        /// <summary>Gets or sets the last folder addressed in a client file dialog.</summary>
        string ClientSettingsPath { get; set; }

        /// <summary>Gets or sets a user name to sign in with the server.</summary>
        string User { get; set; }

        /// <summary>Gets or sets the default server location and port.</summary>
        string DefaultServer { get; set; }

        /// <summary>Gets or sets the user defined custom server location and port.</summary>
        string Server { get; set; }

        /// <summary>Gets or sets a password to sign in with the server.  WARNING: Readable format.</summary>
        string Password { get; set; }

        /// <summary>Gets or sets a value indicating whether the cloud server is used.</summary>
        bool UseCloudServer { get; set; }

        /// <summary>Gets or sets a value indicating whether fonts will be set off when closing the application.</summary>
        bool DeactivateFontsOnExit { get; set; }

        /// <summary>Gets or sets a value indicating whether the properties editor is shown within host applications.</summary>
        bool PropertiesVisible { get; set; }

        /// <summary>Gets or sets a value indicating whether the font sets editor is shown within host applications.</summary>
        bool SetsVisible { get; set; }

        /// <summary>Gets or sets a value indicating whether the font sample player is shown within host applications.</summary>
        bool PlayerVisible { get; set; }

        /// <summary>Gets or sets a value indicating whether fonts are automatically activated.</summary>
        bool EnableAutoActivation { get; set; }

        bool ShowConflictResolver { get; set; }

        bool HideSystemFonts { get; set; }

        /// <summary>
        /// The registration record whose IsMultiUser and PermissionTags decide which font
        /// operations are allowed.
        /// </summary>
        SoftwareRegistration SoftwareRegistration { get; set; }

        /// <summary>
        /// Read-only; callers can display it but not assign it.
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
    }

    /// <summary>
    /// The numeric values are compared as decimal strings against
    /// SoftwareRegistration.PermissionTags, so renumbering a member changes which stored tags grant
    /// it.
    /// </summary>
    public enum PermissionTagsEnum
    {
        /// <summary>
        /// Grants upload, import, export and font-file access on its own in every multi-user check.
        /// </summary>
        AllowUserToAdministerServer = 10,
        AllowUserToAdministerGroup = 11,
        AllowUserToUploadFonts = 12,
        /// <summary>
        /// There is no member with value 13, and stored tag "13" matches nothing here.
        /// </summary>
        AllowUserToEditSets = 14,
        AllowUserToEditLicenseInfo = 15,
        AllowUserToImportFonts = 16,
        AllowUserToExportFonts = 17,
        AllowUserToAccessFontFiles = 18
    }
}
