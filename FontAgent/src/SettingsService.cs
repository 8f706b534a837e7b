/*
 * Exposes the program's persisted user settings as bindable properties for the rest of the
 * program. Most properties are thin wrappers: the getter reads the matching entry of
 * Properties.Settings.Default, and the setter writes it, saves the whole settings store at once
 * and raises a change notification through ViewModelBase. A few differ: SoftwareRegistration is
 * stored as a string and rebuilt on every read, Server picks between two stored addresses
 * according to UseCloudServer, HasTypekitFonts lives only in memory, and Version comes from the
 * assembly rather than from settings. Apart from HasTypekitFonts, nothing is held in the instance,
 * so every instance reads and writes the same shared settings.
 */
using Eldalor.Properties;
using Eldalor.Orm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace FontAgent
{
    /// <summary>
    /// Implements ISettingsService on top of ViewModelBase so that views can bind directly to these
    /// properties and refresh when a setter runs.
    /// </summary>
    public class SettingsService : ViewModelBase, ISettingsService
    {
        /// <summary>
        /// Full path of the local database file, not its folder; the database location dialog
        /// writes this entry directly and derives the folder from it with Path.GetDirectoryName.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                return Properties.Settings.Default.DatabasePath;
            }
            set
            {
                Properties.Settings.Default.DatabasePath = value;
                // Save runs on every assignment, so each setter persists its value immediately; it
                // also writes any other entries that were changed directly on Settings.Default
                // without being saved.
                Properties.Settings.Default.Save();
                // The lambda names the property for the notification, so renaming the property
                // keeps the raised name in step.
                OnPropertyChanged(() => DatabasePath);
            }
        }

        public string ClientSettingsPath
        {
            get
            {
                return Properties.Settings.Default.ClientSettingsPath;
            }
            set
            {
                Properties.Settings.Default.ClientSettingsPath = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => ClientSettingsPath);
            }
        }

        /// <summary>
        /// The database location dialog sets this together with DatabasePath, placing it in a Fonts
        /// subfolder next to the database file.
        /// </summary>
        public string FontsFolder
        {
            get
            {
                return Properties.Settings.Default.FontsFolder;
            }
            set
            {
                Properties.Settings.Default.FontsFolder = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => FontsFolder);
            }
        }

        public string User
        {
            get
            {
                return Properties.Settings.Default.User;
            }
            set
            {
                Properties.Settings.Default.User = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => User);
            }
        }

        public string Password
        {
            get
            {
                return Properties.Settings.Default.Password;
            }
            set
            {
                Properties.Settings.Default.Password = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// Rebuilt from the stored string on each read, so every get returns a new object, and
        /// changes made to that object are not stored until it is assigned back through the setter.
        /// </summary>
        public SoftwareRegistration SoftwareRegistration
        {
            get
            {
                var softwareRegistration = Properties.Settings.Default.SoftwareRegistration;
                if (!string.IsNullOrEmpty(softwareRegistration))
                {
                    return SoftwareRegistration.Create(softwareRegistration);
                }
                // When nothing is stored yet, callers get an invalid registration with an empty
                // permission list rather than null, so they can check IsValid and enumerate
                // PermissionTags without a null test.
                return new SoftwareRegistration { IsValid = false, PermissionTags = new List<string>() };
            }
            set
            {
                // Stored as the text from ToString, which the getter reads back through
                // SoftwareRegistration.Create, so the value survives a restart only as far as
                // Create accepts what ToString produced.
                Properties.Settings.Default.SoftwareRegistration = value.ToString();
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => SoftwareRegistration);
            }
        }

        /// <summary>
        /// Changes what Server returns, since the getter of Server reads this flag on every call.
        /// </summary>
        public bool UseCloudServer
        {
            get
            {
                return Properties.Settings.Default.UseCloudServer;
            }

            set
            {
                Properties.Settings.Default.UseCloudServer = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => UseCloudServer);
            }
        }

        public bool DeactivateFontsOnExit
        {
            get
            {
                return Properties.Settings.Default.DeactivateFontsOnExit;
            }
            set
            {
                Properties.Settings.Default.DeactivateFontsOnExit = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => DeactivateFontsOnExit);
            }
        }

        public bool AllowSharing
        {
            get
            {
                return Properties.Settings.Default.AllowSharing;
            }
            set
            {
                Properties.Settings.Default.AllowSharing = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => AllowSharing);
            }
        }

        /// <summary>
        /// Reads and writes the same stored Server entry that Server falls back to, regardless of
        /// UseCloudServer; the notification is raised under the name Server, so bindings to Server
        /// re-read.
        /// </summary>
        public string DefaultServer
        {
            get
            {
                return Properties.Settings.Default.Server;
            }
            set
            {
                Properties.Settings.Default.Server = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => Server);
            }
        }

        /// <summary>
        /// Returns the cloud entry when UseCloudServer is true and the stored Server entry
        /// otherwise; for example, with UseCloudServer false and Server holding a host name, that
        /// host name comes back and the cloud entry is ignored.
        /// </summary>
        public string Server
        {
            get
            {
                if (UseCloudServer)
                {
                    return Properties.Settings.Default.CloudServer;
                }
                return Properties.Settings.Default.Server;
            }
            set
            {
                // The setter always writes the Server entry and never CloudServer, so while
                // UseCloudServer is true an assignment here does not change what the getter
                // returns.
                Properties.Settings.Default.Server = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => Server);
            }
        }

        /// <summary>
        /// Shell also writes this entry directly when the properties pane group is toggled, without
        /// Save or a notification, so a value set there reaches disk on the next Save of any
        /// setting.
        /// </summary>
        public bool PropertiesVisible
        {
            get
            {
                return Properties.Settings.Default.PropertiesVisible;
            }
            set
            {
                Properties.Settings.Default.PropertiesVisible = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => PropertiesVisible);
            }
        }

        /// <summary>
        /// Shell also writes this entry directly, without Save, when the player pane group is
        /// toggled.
        /// </summary>
        public bool PlayerVisible
        {
            get
            {
                return Properties.Settings.Default.PlayerVisible;
            }
            set
            {
                Properties.Settings.Default.PlayerVisible = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => PlayerVisible);
            }
        }

        /// <summary>
        /// Shell also writes this entry directly, without Save, when the sets pane group is
        /// toggled.
        /// </summary>
        public bool SetsVisible
        {
            get
            {
                return Properties.Settings.Default.SetsVisible;
            }
            set
            {
                Properties.Settings.Default.SetsVisible = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => SetsVisible);
            }
        }

        public bool EnableAutoActivation
        {
            get
            {
                return Properties.Settings.Default.EnableAutoActivation;
            }
            set
            {
                Properties.Settings.Default.EnableAutoActivation = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => EnableAutoActivation);
            }
        }

        public bool ShowConflictResolver
        {
            get
            {
                return Properties.Settings.Default.ShowConflictResolver;
            }
            set
            {
                Properties.Settings.Default.ShowConflictResolver = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => ShowConflictResolver);
            }
        }

        public bool ShowDeactivateDialogOnQuit
        {
            get
            {
                return Properties.Settings.Default.ShowDeactivateDialogOnQuit;
            }
            set
            {
                Properties.Settings.Default.ShowDeactivateDialogOnQuit = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => ShowDeactivateDialogOnQuit);
            }
        }

        public bool HideSystemFonts
        {
            get
            {
                return Properties.Settings.Default.HideSystemFonts;
            }
            set
            {
                Properties.Settings.Default.HideSystemFonts = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => HideSystemFonts);
            }
        }
        /// <summary>
        /// Not backed by settings: the value lives only in this instance, starts as false and is
        /// lost when the program ends.
        /// </summary>
        public bool HasTypekitFonts { get; set; }
        
        public string CustomText
        {
            get
            {
                return Properties.Settings.Default.CustomText;
            }
            set
            {
                Properties.Settings.Default.CustomText = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => CustomText);
            }
        }

        public bool Synchronize
        {
            get
            {
                return Properties.Settings.Default.Synchronize;
            }
            set
            {
                Properties.Settings.Default.Synchronize = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => Synchronize);
            }
        }
        
        public int Frequency
        {
            get
            {
                return Properties.Settings.Default.Frequency;
            }
            set
            {
                Properties.Settings.Default.Frequency = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => Frequency);
            }
        }

        public string Interval
        {
            get
            {
                return Properties.Settings.Default.Interval;
            }
            set
            {
                Properties.Settings.Default.Interval = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => Interval);
            }
        }

        public bool ShowWarning
        {
            get
            {
                return Properties.Settings.Default.ShowWarning;
            }
            set
            {
                Properties.Settings.Default.ShowWarning = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => ShowWarning);
            }
        }

        /// <summary>
        /// Kept as a string, so its date format is whatever the code assigning it uses.
        /// </summary>
        public string LastSynchronization
        {
            get
            {
                return Properties.Settings.Default.LastSynchronization;
            }
            set
            {
                Properties.Settings.Default.LastSynchronization = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => LastSynchronization);
            }
        }

        public string AuthorizationServer
        {
            get
            {
                return Properties.Settings.Default.AuthorizationServer;
            }
            set
            {
                Properties.Settings.Default.AuthorizationServer = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => AuthorizationServer);
            }
        }

        public string AuthorizationEmail
        {
            get
            {
                return Properties.Settings.Default.AuthorizationEmail;
            }
            set
            {
                Properties.Settings.Default.AuthorizationEmail = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => AuthorizationEmail);
            }
        }

        public bool IsManagedClient
        {
            get
            {
                return Properties.Settings.Default.IsManagedClient;
            }
            set
            {
                Properties.Settings.Default.IsManagedClient = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => IsManagedClient);
            }
        }

        public bool IsAzureLogin
        {
            get
            {
                return Properties.Settings.Default.IsAzureLogin;
            }
            set
            {
                Properties.Settings.Default.IsAzureLogin = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => IsAzureLogin);
            }
        }

        public string LastLogin
        {
            get
            {
                return Properties.Settings.Default.LastLogin;
            }
            set
            {
                Properties.Settings.Default.LastLogin = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(() => LastLogin);
            }
        }

        public string Version
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
