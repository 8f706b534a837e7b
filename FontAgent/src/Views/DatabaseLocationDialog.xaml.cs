/*
 * Lets the user choose the folder for the local font database and, where needed, creates that
 * database. On load the text box shows the folder of the stored database path, and Browse replaces
 * it with a folder picked in a dialog. Create makes the folder, stores the database and fonts
 * paths under it, points EldalorEntityFactory at the database file and, when no file exists there
 * yet, builds the SQLite schema and seeds the class rows. The dialog then closes with true; Exit
 * closes it with false and changes nothing.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Eldalor.Orm;
using log4net;
using Telerik.Windows.Controls;

namespace FontAgent.Views
{
    /// <summary>
    /// Interaction logic for DatabaseLocationDialog.xaml
    /// </summary>
    public partial class DatabaseLocationDialog : RadWindow
    {
        /// <summary>
        /// Shared by all instances and named after this class through reflection; only
        /// CreateDatabase writes to it.
        /// </summary>
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public DatabaseLocationDialog()
        {
            InitializeComponent();
            // The text box is filled on Loaded rather than here, and the handler reads the setting
            // each time the window loads.
            Loaded += EldalorDataFolderDialog_Loaded;
        }

        private void EldalorDataFolderDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the folder, not the file: a stored path of C:\Data\FontAgentPro.s3db shows
            // C:\Data.
            this.tbFolderPath.Text = System.IO.Path.GetDirectoryName(Properties.Settings.Default.DatabasePath);
        }

        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            var folderDialog = new RadOpenFolderDialog();
            folderDialog.ShowDialog();
            // DialogResult is a nullable bool, so only an explicit true replaces the text; a
            // cancelled dialog or one closed without a result leaves the text box as it was.
            if (folderDialog.DialogResult == true)
            {
                tbFolderPath.Text = folderDialog.FileName;
            }
        }

        /// <summary>
        /// Order matters: the folder must exist before the database file is created in it, and the
        /// paths are saved and handed to EldalorEntityFactory before CreateDatabase runs, so anything
        /// using the factory afterwards targets the chosen file.
        /// </summary>
        private void OnCreateFolder(object sender, RoutedEventArgs e)
        {
            // The typed text is used as is: a relative path resolves against the process's current
            // directory, and CreateDirectory also creates any missing parent folders.
            var path = this.tbFolderPath.Text;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // With D:\FontData, the database becomes D:\FontData\FontAgentPro.s3db and the fonts
            // folder D:\FontData\Fonts; only that path is stored, and the Fonts folder itself is
            // not created here.
            Properties.Settings.Default.DatabasePath = System.IO.Path.Combine(path, "FontAgentPro.s3db");
            Properties.Settings.Default.FontsFolder = System.IO.Path.Combine(path, "Fonts");
            Properties.Settings.Default.Save();
            EldalorEntityFactory.DatabasePath = Properties.Settings.Default.DatabasePath;

            // An existing file is kept as it is and its schema is not checked, so choosing a
            // folder that already holds a database reuses its contents.
            if (!File.Exists(Properties.Settings.Default.DatabasePath))
            {
                CreateDatabase(Properties.Settings.Default.DatabasePath);
            }

            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        /// Closes without touching settings or the factory; false lets the caller tell a cancel
        /// from a successful create.
        /// </summary>
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Creates the catalogue schema and seeds the class table; on any exception the file is
        /// removed and the exception rethrown, so the dialog stays open and is not closed with true.
        /// </summary>
        private void CreateDatabase(string path)
        {
            // Repeats the caller's check so that the method on its own never overwrites an
            // existing file.
            if (!File.Exists(path))
            {
                try
                {
                    // For D:\FontData\FontAgentPro.s3db the string becomes Data
                    // Source=D:\FontData\FontAgentPro.s3db.
                    var connectionString = "Data Source=" + path;
                    // CreateFile leaves an empty file, and the tables are then created one
                    // statement at a time on the opened connection; if a later statement fails,
                    // the earlier tables remain until the catch removes the file.
                    SQLiteConnection.CreateFile(path);
                    using (var connection = new SQLiteConnection(connectionString))
                    {
                        connection.Open();
                        using (SQLiteCommand cmd = new SQLiteCommand(connection))
                        {
                            // The other tables that refer to a font use FontId from this table;
                            // NOT NULL columns without defaults, such as Shared, Owner and
                            // SystemFont, must be supplied on every insert.
                            cmd.CommandText = "CREATE TABLE [FaFonts] ( " +
                                "[FontId] INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "Active BIT NOT NULL, " +
                                "ServerId INTEGER NOT NULL, " +
                                "ImportSetGid TEXT NULL, " +
                                "[AutoActivatedBy] TEXT  NULL, " +
                                "[Comments] TEXT  NULL," +
                                "[Copyright] TEXT  NULL," +
                                "[Created] DATETIME  NOT NULL," +
                                "[FamilyName] TEXT  NOT NULL," +
                                "[FileSize] INTEGER NOT NULL," +
                                "[FontFile] TEXT  NOT NULL, " +
                                "[FontFiles] TEXT  NULL," +
                                "[FontFormat] TEXT  NULL," +
                                "[FontName] TEXT  NOT NULL," +
                                "[FoundryName] TEXT  NOT NULL, " +
                                "[FullName] TEXT NULL, " +
                                "[Gid] TEXT  NULL, " +
                                "[RowVersion] INTEGER NOT NULL," +
                                "[LastModified] DATETIME  NULL," +
                                "[PostscriptName] TEXT  NULL," +
                                "[Rating] INTEGER  NULL, " +
                                "[LicenseName] TEXT NULL, " +
                                "[ManufacturerName] TEXT NULL," +
                                "[StyleName] TEXT  NULL," +
                                "[SubFamilyName] TEXT  NULL," +
                                "[Trademark] TEXT  NULL, " +
                                "[Version] TEXT NULL, " +
                                "Shared BIT NOT NULL, " +
                                "SharedPullPending BIT NOT NULL, Owner BIT NOT NULL, SystemFont BIT NOT NULL);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaFonts_FontId_Index ON FaFonts(FontId)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaFonts_ServierId_Index ON FaFonts(ServerId)";
                            cmd.ExecuteNonQuery();

                            // ON DELETE CASCADE removes a font's file rows along with the font
                            // only on connections where SQLite foreign key enforcement is switched
                            // on, since SQLite leaves it off by default.
                            cmd.CommandText = "CREATE TABLE FaFontFiles (FontFileId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "FontId INTEGER NOT NULL, ServerId INTEGER NOT NULL, ServerFontId INTEGER NOT NULL, " +
                                "FileName TEXT NOT NULL, FileSize INTEGER NOT NULL, Md5 TEXT NOT NULL, " +
                                "ModificationDate DATETIME, "+
                                "FOREIGN KEY(FontId) REFERENCES FaFonts(FontId) ON DELETE CASCADE ON UPDATE CASCADE);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaFontFiles_FontFilesId_Index ON FaFontFiles(FontFileId)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE TABLE FaFontSets (SetId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "Gid TEXT NOT NULL, ParentGuid TEXT, ServerId INTEGER NOT NULL,SetType INTEGER NOT NULL, " +
                                "Comments TEXT, Created DATETIME NOT NULL, FileSize INTEGER NOT NULL, RowVersion INTEGER NOT NULL " +
                                ",PredicateData TEXT" +
                                ",LastModified DATETIME, SetName TEXT NOT NULL, StartupSet BIT NOT NULL, Shared BIT NOT NULL, " +
                                "SharedPullPending BIT NOT NULL, Owner BIT NOT NULL);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaFontSets_ServierId_Index ON FaFontSets(ServerId)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaFontSets_SetId_Index ON FaFontSets(SetId)";
                            cmd.ExecuteNonQuery();

                            // The composite key lets a font belong to many sets but to each set at
                            // most once; a second insert of the same pair fails.
                            cmd.CommandText = "CREATE TABLE [FaFontSetFonts] ([SetId] INTEGER,[FontId] INTEGER," +
                            "PRIMARY KEY ([SetId], [FontId])" +
                            "FOREIGN KEY(SetId) REFERENCES FaFontSets(SetId) " +
                            "FOREIGN KEY(FontId) REFERENCES FaFonts(FontId));";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaFontSetFonts_FontId_Index ON FaFontSetFonts(SetId, FontId)";
                            cmd.ExecuteNonQuery();

                            // Each error row names a font through FontId, under the same SQLite
                            // foreign key enforcement rule as FaFontFiles.
                            cmd.CommandText = "CREATE TABLE FaErrors (ErrorId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "FontId INTEGER NOT NULL, Created DATETIME NOT NULL, ErrorCode TEXT NOT NULL," +
                                "ErrorDescription TEXT NOT NULL,ErrorSubCode TEXT,ErrorType TEXT NOT NULL, "+
                                "FOREIGN KEY(FontId) REFERENCES FaFonts(FontId));";

                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaErrors_ErrorId_Index ON FaErrors(ErrorId)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE TABLE FaUserAssign (Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "CustomerId INTEGER NOT NULL, UserId INTEGER NOT NULL, ServerId INTEGER NOT NULL ," +
                                       "LastModified DATETIME, RowVersion INTEGER NOT NULL);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaUserAssign_Id_Index ON FaUserAssign(Id)";
                            cmd.ExecuteNonQuery();

                            // Refers to ServerFontId rather than the local FontId and has no
                            // foreign key, so usage rows do not depend on local font rows.
                            cmd.CommandText = "CREATE TABLE FaFontUsage (Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "ServerFontId INTEGER NOT NULL, CreatedOn DATETIME, UsageType INTEGER NOT NULL);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaFontUsage_Id_Index ON FaFontUsage(Id)";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE TABLE FaAssignedAsset (AssetId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "CustomerId INTEGER NOT NULL, Id INTEGER NOT NULL, AssetClassId INTEGER NOT NULL ," +
                                       "LastModified DATETIME, RowVersion INTEGER NOT NULL);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaAssignedAsset_AssetId_Index ON FaAssignedAsset(AssetId)";
                            cmd.ExecuteNonQuery();

                            // Filled below with one row per class name.
                            cmd.CommandText = "CREATE TABLE FaClientModel (ClientModelId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                               "Gid TEXT NOT NULL, ClassName TEXT NOT NULL, ClassId INTEGER NOT NULL, ClassVersion INTEGER NOT NULL," +
                               "Created DATETIME, LastModified DATETIME);";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "CREATE INDEX FaClientModel_ClientModelId_Index ON FaClientModel(ClientModelId)";
                            cmd.ExecuteNonQuery();
                        }
                        // The schema is complete before any seed row is written, since the inserts
                        // below go into FaClientModel.
                        connection.Close();
                    }

                    // Eleven fixed rows are added through the repository, which is disposed once
                    // they are written; the Gid values are literals, so every new database gets
                    // identical seed rows.
                    using (var repo = new DataRepository<FaClientModel>())
                    {
                        var item = new FaClientModel { Created = DateTime.Now, ClassName = "FaAssignedAsset", ClassId = 1001, ClassVersion = 7040, 
                            Gid = "D7A4BD57-C291-4E93-A0FC-A7235134084A", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaFont", ClassId = 2001, ClassVersion = 7040, 
                            Gid = "A61A63C5-C491-47CF-9C22-BB209381B5EF", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaFontFile", ClassId = 2002, ClassVersion = 7040, 
                            Gid = "CB558058-9D1F-4949-9CA0-D58898D27327", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaFontSet", ClassId = 2003, ClassVersion = 7040, 
                            Gid = "988D687D-2023-4E97-8CDB-FFEC96CC5A0D", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaFontUsage", ClassId = 2004, ClassVersion = 7040, 
                            Gid = "893F730C-6E6D-4B0A-8DB2-623FF303F076", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaSmartSet", ClassId = 3001, ClassVersion = 7040, 
                            Gid = "B4B89623-91C4-456C-A927-65564294FFEB", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaUserAssign", ClassId = 4001, ClassVersion = 7040, 
                            Gid = "027E37E4-24FB-46A3-B887-FD0175BBD4E5", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaImportSet", ClassId = 10001, ClassVersion = 7040,
                            Gid = "6F2A4FBC-E956-4CDC-A424-04BA45378405", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaPendingDelete", ClassId = 10002, ClassVersion = 7060,
                            Gid = "D278AE79-B8E4-4838-AEA0-5AB29AD422E4", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaError", ClassId = 10003, ClassVersion = 7040,
                            Gid = "BF9E2D73-4F31-4A46-AFCF-88E08F270B9F", LastModified = DateTime.Now };
                        repo.Add(item);
                        item = new FaClientModel { Created = DateTime.Now, ClassName = "FaPermission", ClassId = 10004, ClassVersion = 7040,
                            Gid = "EE2C2F88-8ED9-4A60-BCEC-BEAD9BE472DB", LastModified = DateTime.Now };
                        repo.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    // The half-built file goes, so that the folder can be chosen again.
                    logger.Error(ex);
                    File.Delete(path);
                    // A bare throw keeps the original stack trace for whatever handles the
                    // exception above the button handler.
                    throw;
                }
            }
        }
    }
}
