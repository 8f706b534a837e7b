namespace FontAgent.Properties
{
    /// <summary>
    /// The user's stored preferences (user scope, saved in user.config) and the application's fixed
    /// values, with the defaults that App.config repeats.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DatabasePath
        {
            get { return (string)this["DatabasePath"]; }
            set { this["DatabasePath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FontsFolder
        {
            get { return (string)this["FontsFolder"]; }
            set { this["FontsFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ClientSettingsPath
        {
            get { return (string)this["ClientSettingsPath"]; }
            set { this["ClientSettingsPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string User
        {
            get { return (string)this["User"]; }
            set { this["User"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SoftwareRegistration
        {
            get { return (string)this["SoftwareRegistration"]; }
            set { this["SoftwareRegistration"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseCloudServer
        {
            get { return (bool)this["UseCloudServer"]; }
            set { this["UseCloudServer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DeactivateFontsOnExit
        {
            get { return (bool)this["DeactivateFontsOnExit"]; }
            set { this["DeactivateFontsOnExit"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowSharing
        {
            get { return (bool)this["AllowSharing"]; }
            set { this["AllowSharing"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Server
        {
            get { return (string)this["Server"]; }
            set { this["Server"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PropertiesVisible
        {
            get { return (bool)this["PropertiesVisible"]; }
            set { this["PropertiesVisible"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlayerVisible
        {
            get { return (bool)this["PlayerVisible"]; }
            set { this["PlayerVisible"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SetsVisible
        {
            get { return (bool)this["SetsVisible"]; }
            set { this["SetsVisible"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableAutoActivation
        {
            get { return (bool)this["EnableAutoActivation"]; }
            set { this["EnableAutoActivation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowConflictResolver
        {
            get { return (bool)this["ShowConflictResolver"]; }
            set { this["ShowConflictResolver"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowDeactivateDialogOnQuit
        {
            get { return (bool)this["ShowDeactivateDialogOnQuit"]; }
            set { this["ShowDeactivateDialogOnQuit"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideSystemFonts
        {
            get { return (bool)this["HideSystemFonts"]; }
            set { this["HideSystemFonts"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomText
        {
            get { return (string)this["CustomText"]; }
            set { this["CustomText"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Synchronize
        {
            get { return (bool)this["Synchronize"]; }
            set { this["Synchronize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int Frequency
        {
            get { return (int)this["Frequency"]; }
            set { this["Frequency"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("hours")]
        public string Interval
        {
            get { return (string)this["Interval"]; }
            set { this["Interval"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowWarning
        {
            get { return (bool)this["ShowWarning"]; }
            set { this["ShowWarning"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSynchronization
        {
            get { return (string)this["LastSynchronization"]; }
            set { this["LastSynchronization"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthorizationServer
        {
            get { return (string)this["AuthorizationServer"]; }
            set { this["AuthorizationServer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthorizationEmail
        {
            get { return (string)this["AuthorizationEmail"]; }
            set { this["AuthorizationEmail"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsManagedClient
        {
            get { return (bool)this["IsManagedClient"]; }
            set { this["IsManagedClient"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAzureLogin
        {
            get { return (bool)this["IsAzureLogin"]; }
            set { this["IsAzureLogin"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLogin
        {
            get { return (string)this["LastLogin"]; }
            set { this["LastLogin"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CloudServer
        {
            get { return (string)this["CloudServer"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FontAgent")]
        public string FontAgentHeader
        {
            get { return (string)this["FontAgentHeader"]; }
        }
    }
}
