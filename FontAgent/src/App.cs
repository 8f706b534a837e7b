/*
 * Runs the program's startup. A plug-in install or uninstall command on the command line is
 * carried out and the process exits; otherwise a second running instance is refused and default
 * data and font paths are filled in. The SQLite database is then found, copied from the older data
 * folder, or created after the user picks its location. UpdateDatabase brings any database up to
 * the current schema before the factory's path is set and the bootstrapper runs. CreateDatabase,
 * UpdateDatabase and the two Check helpers each open their own connection, and settings are saved
 * again on exit.
 */
#pragma warning disable CS1591

namespace FontAgent
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using FontAgent.Properties;
    using Eldalor.Core;
    using Eldalor.Core.Plugins;
    using Eldalor.Orm;
    using log4net;
    using log4net.Config;
    using Settings = FontAgent.Properties.Settings;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Protected Static Fields

        /// <summary>
        /// log4net logger named after the declaring type, App, shared by startup, the database
        /// helpers, the plug-in command and the exception handler.
        /// </summary>
        protected static ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Protected Methods

        /// <summary>
        /// Order matters here: plug-in commands first, then the single-instance check, then paths,
        /// database creation or migration, and only then the bootstrapper.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A plug-in command has already ended the application with an exit code, so startup
            // stops here, before the single-instance check, and no window or database is touched.
            if (RunPluginCommand(e.Args))
            {
                return;
            }

            // The count includes this process, so more than one means another process with the
            // same name is already running.
            if (Process.GetProcessesByName("FontAgent").Count() > 1)
            {
                RadWindow.Alert(new DialogParameters { Header = Settings.Default.FontAgentHeader, Content = "Another instance of FontAgent is already running", DialogStartupLocation = WindowStartupLocation.CenterOwner, Owner = Current.MainWindow });

                Current.Shutdown();
                return;
            }

            // Registered only after the early exits, so failures in the plug-in command path are
            // not routed to this handler.
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // Empty settings get defaults under the roaming application data folder; the database
            // file and the fonts folder share one parent folder.
            if (string.IsNullOrEmpty(Settings.Default.DatabasePath))
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Settings.Default.DatabasePath = System.IO.Path.Combine(path, "Example Vendor", "FontAgent 9", "FontAgentPro.s3db");
            }

            if (string.IsNullOrEmpty(Settings.Default.FontsFolder))
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Settings.Default.FontsFolder = System.IO.Path.Combine(path, "Example Vendor", "FontAgent 9", "Fonts");
            }

            // The subfolder is removed on every start. Any failure is logged at Info level and
            // startup goes on.
            try
            {
                var dir = Path.Combine(Settings.Default.FontsFolder, "TypekitFonts");
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Info(ex);
            }

            var previousVersionApplicationFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Example Vendor", "FontAgent 8");

            // No database at the configured path: if the older data folder holds a database, that
            // whole folder is copied into the database's directory; otherwise the user chooses a
            // location and a new database is created.
            if (!File.Exists(Settings.Default.DatabasePath))
            {
                if (File.Exists(System.IO.Path.Combine(previousVersionApplicationFolder, "FontAgentPro.s3db")))
                {
                    FileSystemUtilities.DirectoryCopy(previousVersionApplicationFolder, System.IO.Path.GetDirectoryName(Settings.Default.DatabasePath), true);
                }
                else
                {
                    // While the dialog is the only window, closing it must not end the
                    // application, so shutdown is explicit until the mode is restored below.
                    Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    string databasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Example Vendor", "FontAgent 9");
                    if (!Directory.Exists(databasePath))
                    {
                        Directory.CreateDirectory(databasePath);
                    }
                    // Default paths under the current data folder are written and saved before the
                    // dialog opens, so settings hold valid paths even before the user confirms.
                    Settings.Default.DatabasePath = Path.Combine(databasePath, "FontAgentPro.s3db");
                    Settings.Default.FontsFolder = Path.Combine(databasePath, "Fonts");
                    Settings.Default.Save();

                    // The user confirms or changes the data folder; the dialog saves the paths and
                    // creates the database there. Leaving it with Exit ends the program.
                    var databaseLocationDialog = new Views.DatabaseLocationDialog();
                    databaseLocationDialog.ShowDialog();
                    // DialogResult is a nullable bool; both false and null (closed without a
                    // result) count as leaving the dialog.
                    if (databaseLocationDialog.DialogResult != true)
                    {
                        Current.Shutdown();
                        return;
                    }

                    // Set before CreateDatabase, so the factory already holds the chosen path when
                    // that method's repository inserts run.
                    EldalorEntityFactory.DatabasePath = Settings.Default.DatabasePath;

                    // Runs only if the dialog left no file at the chosen path.
                    if (!File.Exists(Settings.Default.DatabasePath))
                        CreateDatabase(Settings.Default.DatabasePath);

                    // WPF makes the first window created the main window, here the dialog;
                    // clearing it lets the next window take that role. Restoring OnLastWindowClose
                    // then ties shutdown to the normal windows.
                    Current.MainWindow = null;
                    Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
                }
            }

            // Logging is configured from the application's config file only at this point, so the
            // Logger calls made earlier in startup run before this configuration.
            XmlConfigurator.Configure();
            // Runs on every normal start, for existing, copied and freshly created databases
            // alike. This is also how a new database gets the FaTags and FaFontTags tables, which
            // CreateDatabase does not create.
            UpdateDatabase();

            // Set again here because the copied and already-existing paths never pass the
            // assignment inside the dialog branch.
            EldalorEntityFactory.DatabasePath = Settings.Default.DatabasePath;

            new EldalorBootstrapper().Run(true);
        }

        /// <summary>
        /// Creates the file, builds every table and index on one connection with one reused
        /// command, then seeds FaClientModel through the repository. Does nothing if the file
        /// exists. Any exception is logged and not rethrown, so statements that ran before it stay
        /// applied and startup continues.
        /// </summary>
        private void CreateDatabase(string path)
        {
            if (!File.Exists(path))
            {
                try
                {
                    string connectionString = string.Concat("Data Source=", path);
                    SQLiteConnection.CreateFile(path);
                    using (var connection = new SQLiteConnection(connectionString))
                    {

                        connection.Open();
                        using (var command = new SQLiteCommand(connection))
                        {                           
                            // Font rows. FontId is the local key used by FaFontFiles,
                            // FaFontSetFonts and FaErrors, while ServerId is stored separately and
                            // indexed below.
                            command.CommandText = "CREATE TABLE [FaFonts] ( [FontId] INTEGER PRIMARY KEY AUTOINCREMENT, Active BIT NOT NULL, ServerId INTEGER NOT NULL, ImportSetGid TEXT NULL, [AutoActivatedBy] TEXT  NULL, [Comments] TEXT  NULL,[Copyright] TEXT  NULL,[Created] DATETIME  NOT NULL,[FamilyName] TEXT  NOT NULL,[FileSize] INTEGER NOT NULL,[FontFile] TEXT  NOT NULL, [FontFiles] TEXT  NULL,[FontFormat] TEXT  NULL,[FontName] TEXT  NOT NULL,[FoundryName] TEXT  NOT NULL, [FullName] TEXT NULL, [Gid] TEXT  NULL, [RowVersion] INTEGER NOT NULL,[LastModified] DATETIME  NULL,[PostscriptName] TEXT  NULL,[Rating] INTEGER  NULL, [LicenseName] TEXT NULL, [ManufacturerName] TEXT NULL,[StyleName] TEXT  NULL,[SubFamilyName] TEXT  NULL,[Trademark] TEXT  NULL, [Version] TEXT NULL, Shared BIT NOT NULL, SharedPullPending BIT NOT NULL, Owner BIT NOT NULL, SystemFont BIT NOT NULL);";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaFonts_FontId_Index ON FaFonts(FontId)";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaFonts_ServierId_Index ON FaFonts(ServerId)";
                            command.ExecuteNonQuery();
                            
                            // One row per file of a font, keyed back to FaFonts.FontId with
                            // cascading delete and update clauses.
                            command.CommandText = "CREATE TABLE FaFontFiles (FontFileId INTEGER PRIMARY KEY AUTOINCREMENT, FontId INTEGER NOT NULL, ServerId INTEGER NOT NULL, ServerFontId INTEGER NOT NULL, FileName TEXT NOT NULL, FileSize INTEGER NOT NULL, Md5 TEXT NOT NULL, ModificationDate DATETIME, FOREIGN KEY(FontId) REFERENCES FaFonts(FontId) ON DELETE CASCADE ON UPDATE CASCADE);";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaFontFiles_FontFilesId_Index ON FaFontFiles(FontFileId)";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE TABLE FaFontSets (SetId INTEGER PRIMARY KEY AUTOINCREMENT, Gid TEXT NOT NULL, ParentGuid TEXT, ServerId INTEGER NOT NULL,SetType INTEGER NOT NULL, Comments TEXT, Created DATETIME NOT NULL, FileSize INTEGER NOT NULL, RowVersion INTEGER NOT NULL ,PredicateData TEXT,LastModified DATETIME, SetName TEXT NOT NULL, StartupSet BIT NOT NULL, Shared BIT NOT NULL, SharedPullPending BIT NOT NULL, Owner BIT NOT NULL);";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaFontSets_ServierId_Index ON FaFontSets(ServerId)";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaFontSets_SetId_Index ON FaFontSets(SetId)";
                            command.ExecuteNonQuery();

                            // The composite primary key lets a font appear at most once in a given
                            // set.
                            command.CommandText = "CREATE TABLE [FaFontSetFonts] ([SetId] INTEGER,[FontId] INTEGER,PRIMARY KEY ([SetId], [FontId])FOREIGN KEY(SetId) REFERENCES FaFontSets(SetId) FOREIGN KEY(FontId) REFERENCES FaFonts(FontId));";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaFontSetFonts_FontId_Index ON FaFontSetFonts(SetId, FontId)";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE TABLE FaErrors (ErrorId INTEGER PRIMARY KEY AUTOINCREMENT, FontId INTEGER NOT NULL, Created DATETIME NOT NULL, ErrorCode TEXT NOT NULL,ErrorDescription TEXT NOT NULL,ErrorSubCode TEXT,ErrorType TEXT NOT NULL, FOREIGN KEY(FontId) REFERENCES FaFonts(FontId));";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaErrors_ErrorId_Index ON FaErrors(ErrorId)";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE TABLE FaUserAssign (Id INTEGER PRIMARY KEY AUTOINCREMENT, CustomerId INTEGER NOT NULL, UserId INTEGER NOT NULL, ServerId INTEGER NOT NULL ,LastModified DATETIME, RowVersion INTEGER NOT NULL);";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaUserAssign_Id_Index ON FaUserAssign(Id)";
                            command.ExecuteNonQuery();
                            
                            command.CommandText = "CREATE TABLE FaFontUsage (Id INTEGER PRIMARY KEY AUTOINCREMENT, ServerFontId INTEGER NOT NULL, CreatedOn DATETIME, UsageType INTEGER NOT NULL);";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaFontUsage_Id_Index ON FaFontUsage(Id)";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE TABLE FaAssignedAsset (AssetId INTEGER PRIMARY KEY AUTOINCREMENT, CustomerId INTEGER NOT NULL, Id INTEGER NOT NULL, AssetClassId INTEGER NOT NULL ,LastModified DATETIME, RowVersion INTEGER NOT NULL);";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaAssignedAsset_AssetId_Index ON FaAssignedAsset(AssetId)";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE TABLE FaClientModel (ClientModelId INTEGER PRIMARY KEY AUTOINCREMENT, Gid TEXT NOT NULL, ClassName TEXT NOT NULL, ClassId INTEGER NOT NULL, ClassVersion INTEGER NOT NULL,Created DATETIME, LastModified DATETIME);";
                            command.ExecuteNonQuery();

                            command.CommandText = "CREATE INDEX FaClientModel_ClientModelId_Index ON FaClientModel(ClientModelId)";
                            command.ExecuteNonQuery();
                        }
                        // The schema connection is closed before the repository adds rows below.
                        connection.Close();
                    }

                    // Adds eleven rows, one per model class name, each with its class id, class
                    // version and Gid. All use version 7040 except FaPendingDelete, which uses
                    // 7060. The values are written as given.
                    using (var repo = new DataRepository<FaClientModel>())
                    {
                        var fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaAssignedAsset", ClassId = 1001, ClassVersion = 7040, Gid = "D7A4BD57-C291-4E93-A0FC-A7235134084A", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaFont", ClassId = 2001, ClassVersion = 7040, Gid = "A61A63C5-C491-47CF-9C22-BB209381B5EF", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaFontFile", ClassId = 2002, ClassVersion = 7040, Gid = "CB558058-9D1F-4949-9CA0-D58898D27327", LastModified = DateTime.Now  };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaFontSet", ClassId = 2003, ClassVersion = 7040, Gid = "988D687D-2023-4E97-8CDB-FFEC96CC5A0D", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaFontUsage", ClassId = 2004, ClassVersion = 7040, Gid = "893F730C-6E6D-4B0A-8DB2-623FF303F076", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaSmartSet", ClassId = 3001, ClassVersion = 7040, Gid = "B4B89623-91C4-456C-A927-65564294FFEB", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaUserAssign", ClassId = 4001, ClassVersion = 7040, Gid = "027E37E4-24FB-46A3-B887-FD0175BBD4E5", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaImportSet", ClassId = 10001, ClassVersion = 7040, Gid = "6F2A4FBC-E956-4CDC-A424-04BA45378405", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaPendingDelete", ClassId = 10002, ClassVersion = 7060, Gid = "D278AE79-B8E4-4838-AEA0-5AB29AD422E4", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaError", ClassId = 10003, ClassVersion = 7040, Gid = "BF9E2D73-4F31-4A46-AFCF-88E08F270B9F", LastModified = DateTime.Now };
                        repo.Add(fac);
                        fac = new FaClientModel { Created = DateTime.Now, ClassName = "FaPermission", ClassId = 10004, ClassVersion = 7040, Gid = "EE2C2F88-8ED9-4A60-BCEC-BEAD9BE472DB", LastModified = DateTime.Now  };
                        repo.Add(fac);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Migrates an existing database in place. The three existence checks run first, each on
        /// its own connection, and only the missing pieces are added. Everything else uses
        /// drop-if-exists or create-if-not-exists, so running it on every start leaves a current
        /// database unchanged. No exception is caught here, so a failing statement propagates out
        /// of OnStartup.
        /// </summary>
        private void UpdateDatabase()
        {
            string connectionString = string.Concat("Data Source=", Settings.Default.DatabasePath);

            var modified = this.CheckIfColumnExists(connectionString, "FaFontSets", "ParentGuid");
            var tagsTableExists = this.CheckIfTableExists(connectionString, "FaTags");
            var fontUsageTableExists = this.CheckIfTableExists(connectionString, "FaFontUsage");
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    // Databases without FaFontUsage get the same table and index that
                    // CreateDatabase builds.
                    if (!fontUsageTableExists)
                    {
                        command.CommandText = "CREATE TABLE FaFontUsage (Id INTEGER PRIMARY KEY AUTOINCREMENT, ServerFontId INTEGER NOT NULL, CreatedOn DATETIME, UsageType INTEGER NOT NULL);";
                        command.ExecuteNonQuery();

                        command.CommandText = "CREATE INDEX FaFontUsage_Id_Index ON FaFontUsage(Id)";
                        command.ExecuteNonQuery();
                    }

                    // Tags come as a pair: FaTags, and the FaFontTags link table whose composite
                    // key allows each font/tag pair once.
                    if (!tagsTableExists)
                    {
                        command.CommandText = "CREATE TABLE FaTags (TagId INTEGER PRIMARY KEY AUTOINCREMENT, Gid TEXT NOT NULL, ParentGuid TEXT, ServerId INTEGER NOT NULL, Name TEXT, Created DATETIME NOT NULL, Creator BIT NOT NULL, Shared BIT NOT NULL)";
                        command.ExecuteNonQuery();

                        command.CommandText = "CREATE INDEX FaTags_Index ON FaTags(TagId)";
                        command.ExecuteNonQuery();

                        command.CommandText = "CREATE TABLE [FaFontTags] ([FontId] INTEGER,[TagId] INTEGER,PRIMARY KEY ([FontId], [TagId])FOREIGN KEY(FontId) REFERENCES FaFonts(FontId) FOREIGN KEY(TagId) REFERENCES FaTags(TagId));";
                        command.ExecuteNonQuery();

                        command.CommandText = "CREATE INDEX FaFontTags_FontId_Index ON FaFontTags(FontId, TagId)";
                        command.ExecuteNonQuery();
                    }

                    // Existing set rows get NULL in the new ParentGuid column through its default.
                    if (!modified)
                    {
                        command.CommandText = "alter table FaFontSets add column ParentGuid text default null;";
                        command.ExecuteNonQuery();
                    }

                    // This index is dropped and then rebuilt by the create-if-not-exists further
                    // down, so it is recreated on each start.
                    command.CommandText = "drop index if exists 'FaFontSetFonts_FontId_Index';";
                    command.ExecuteNonQuery();

                    // This one is only dropped; nothing below creates it again.
                    command.CommandText = "drop index if exists 'FaFonts_Gid_Index';";
                    command.ExecuteNonQuery();

                    // The remaining statements make sure every index CreateDatabase builds also
                    // exists on older databases; with "if not exists" an index already present is
                    // left alone.
                    command.CommandText = "create index if not exists FaFonts_FontId_Index ON FaFonts(FontId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaFonts_FontId_Index ON FaFonts(FontId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaFonts_ServierId_Index ON FaFonts(ServerId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaFontFiles_FontFilesId_Index ON FaFontFiles(FontFileId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaFontSets_ServierId_Index ON FaFontSets(ServerId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaFontSets_SetId_Index ON FaFontSets(SetId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaFontSetFonts_FontId_Index ON FaFontSetFonts(SetId, FontId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaErrors_ErrorId_Index ON FaErrors(ErrorId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaUserAssign_Id_Index ON FaUserAssign(Id)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaFontUsage_Id_Index ON FaFontUsage(Id)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaAssignedAsset_AssetId_Index ON FaAssignedAsset(AssetId)";
                    command.ExecuteNonQuery();

                    command.CommandText = "create index if not exists FaClientModel_ClientModelId_Index ON FaClientModel(ClientModelId)";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Looks the name up in sqlite_master through a bound parameter. It returns true on the
        /// first matching row and false when the query returns no rows.
        /// </summary>
        private bool CheckIfTableExists(string connectionString, string tableName)
        {
            bool result = false;
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @name;";
                    command.Parameters.AddWithValue("@name", tableName);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            return tableName == reader[0].ToString();
                        }
                    }
                }
            }

            return result;
        }

        private bool CheckIfColumnExists(string connectionString, string tableName, string columnName)
        {
            bool result = false;
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = string.Format("PRAGMA table_info(\"{0}\")", (tableName ?? string.Empty).Replace("\"", "\"\""));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // The ordinal is looked up once, before the loop, and reused for each row.
                        int nameOrdinal = reader.GetOrdinal("Name");
                        while (reader.Read())
                        {
                            if (reader.GetString(nameOrdinal).Equals(columnName))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Persists the paths and any other settings changed during the session.
            Settings.Default.Save();
            base.OnExit(e);
        }

        /// <summary>
        /// Returns false, so normal startup goes on, when there are no arguments or neither plug-in
        /// flag is present. Otherwise it runs the command, optionally writes the results, shuts
        /// down with an exit code and returns true.
        /// </summary>
        private bool RunPluginCommand(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return false;
            }

            bool install = args.Contains("--install-plugins");
            bool uninstall = args.Contains("--uninstall-plugins");
            if (!install && !uninstall)
            {
                return false;
            }

            IList<PluginActionResult> results;
            try
            {
                // When both flags are given, install wins.
                results = install
                    ? PluginInstaller.InstallAll()
                    : PluginInstaller.UninstallAll();
            }
            catch (Exception ex)
            {
                // A thrown exception leaves an empty result list. Nothing is then counted as
                // failed, so the exit code below is 0.
                Logger.Error("The elevated plug-in command failed", ex);
                results = new List<PluginActionResult>();
            }

            // Takes the argument right after --plugin-results. For "--install-plugins
            // --plugin-results out.txt" that is out.txt. If the flag is missing or is the last
            // argument, the result is null and nothing is written.
            string resultsFile = args
                .SkipWhile(a => a != "--plugin-results")
                .Skip(1)
                .FirstOrDefault();
            if (!string.IsNullOrEmpty(resultsFile))
            {
                try
                {
                    // A write failure is only logged; the exit code still comes from the results.
                    PluginInstaller.WriteResults(resultsFile, results);
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not write the plug-in results to " + resultsFile, ex);
                }
            }

            // Exit code 1 only if some result was applicable and did not succeed. For example, one
            // applicable failure gives 1, while a failure marked not applicable gives 0.
            Shutdown(results.Any(r => r.Applicable && !r.Succeeded) ? 1 : 0);
            return true;
        }

        /// <summary>
        /// Handles exceptions raised on the UI dispatcher thread. Marking them handled keeps the
        /// application running; the busy indicator is cleared in case the failure interrupted work
        /// that set it, and the message is shown to the user.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error(e.Exception);
            e.Handled = true;
            EldalorProgressBar.Instance.IsBusy = false;
            RadWindow.Alert(new DialogParameters { DialogStartupLocation = WindowStartupLocation.CenterOwner, Content = e.Exception.Message, Owner = Current.MainWindow });
        }
        #endregion
    }
}
