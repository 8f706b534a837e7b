/*
 * Writes batches of font records, font usage entries and font file entries into a SQLite database
 * reached through the ConnectionString property. Each public method opens its own connection,
 * starts one transaction and prepares one parameterized statement. It runs that statement once per
 * list item, rebinding the parameters each time, then commits. Because Commit comes after the
 * loop, an exception on any item leaves the transaction uncommitted and disposing it discards the
 * whole batch. The methods share no state besides the connection string, so they can be called in
 * any order.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;
using Eldalor.Orm.DatabaseConfigurations;
using log4net;

namespace Eldalor.Orm
{
    public class SqliteUtilities
    {
        /// <summary>
        /// Static, so every instance shares it; the logger is named after the declaring type, which
        /// is found by reflecting on the current method.
        /// </summary>
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Must be set before any method is called, since each method builds a fresh connection
        /// from it and no connection is held between calls.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Inserts each font as a new FaFonts row inside one transaction; an empty list runs no
        /// insert and commits an empty transaction. No database-generated key is read back into the
        /// font objects.
        /// </summary>
        public void AddFonts(List<FaFont> fonts)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {

                    // The column list and the @-placeholder list are matched by position, 29
                    // entries each, and every placeholder needs a matching AddWithValue below, so
                    // adding a field means editing all three places.
                    var sqlBuilder = new StringBuilder();
                    sqlBuilder.Append(
                        "insert into FaFonts ( Active, ServerId, ImportSetGid, Comments,Copyright, Created, FamilyName,");
                    sqlBuilder.Append(
                        "FileSize,FontFile, FontFiles,FontFormat,FontName,FoundryName, FullName, Gid, RowVersion,");
                    sqlBuilder.Append("LastModified,PostscriptName,Rating, LicenseName, ManufacturerName,");
                    sqlBuilder.Append(
                        "StyleName,SubFamilyName,Trademark, Version, Shared, SharedPullPending, Owner, SystemFont) values (");
                    sqlBuilder.Append(
                        "@Active, @ServerId, @ImportSetGid, @Comments,@Copyright, @Created, @FamilyName,");
                    sqlBuilder.Append(
                        "@FileSize,@FontFile, @FontFiles,@FontFormat,@FontName,@FoundryName, @FullName, @Gid, @RowVersion,");
                    sqlBuilder.Append("@LastModified,@PostscriptName,@Rating, @LicenseName, @ManufacturerName,");
                    sqlBuilder.Append(
                        "@StyleName,@SubFamilyName,@Trademark, @Version, @Shared, @SharedPullPending, @Owner, @SystemFont)");
                    // The command is built once and reused for every font; only its parameter
                    // values change between executions.
                    using (var command = new SQLiteCommand(sqlBuilder.ToString(), connection))
                    {
                        foreach (var font in fonts)
                        {

                            // AddWithValue appends to the collection, so without clearing, the
                            // second font would stack a second set of same-named parameters on top
                            // of the first font's.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@Active", font.Active);
                            command.Parameters.AddWithValue("@ServerId", font.ServerId);
                            command.Parameters.AddWithValue("@ImportSetGid", font.ImportSetGid);
                            command.Parameters.AddWithValue("@Comments", font.Comments);
                            command.Parameters.AddWithValue("@Copyright", font.Copyright);
                            command.Parameters.AddWithValue("@Created", font.Created);
                            command.Parameters.AddWithValue("@FamilyName", font.FamilyName);
                            command.Parameters.AddWithValue("@FileSize", font.FileSize);
                            command.Parameters.AddWithValue("@FontFile", font.FontFile);
                            command.Parameters.AddWithValue("@FontFiles", font.FontFiles);
                            command.Parameters.AddWithValue("@FontFormat", font.FontFormat);
                            command.Parameters.AddWithValue("@FontName", font.FontName);
                            command.Parameters.AddWithValue("@FoundryName", font.FoundryName);
                            command.Parameters.AddWithValue("@FullName", font.FullName);
                            command.Parameters.AddWithValue("@Gid", font.Gid);
                            command.Parameters.AddWithValue("@RowVersion", font.RowVersion);
                            command.Parameters.AddWithValue("@LastModified", font.LastModified);
                            command.Parameters.AddWithValue("@PostscriptName", font.PostscriptName);
                            command.Parameters.AddWithValue("@Rating", font.Rating);
                            command.Parameters.AddWithValue("@LicenseName", font.LicenseName);
                            command.Parameters.AddWithValue("@ManufacturerName", font.ManufacturerName);
                            command.Parameters.AddWithValue("@StyleName", font.StyleName);
                            command.Parameters.AddWithValue("@SubFamilyName", font.SubFamilyName);
                            command.Parameters.AddWithValue("@Trademark", font.Trademark);
                            command.Parameters.AddWithValue("@Version", font.Version);
                            command.Parameters.AddWithValue("@Shared", font.Shared);
                            command.Parameters.AddWithValue("@SharedPullPending", font.SharedPullPending);
                            command.Parameters.AddWithValue("@Owner", font.Owner);
                            command.Parameters.AddWithValue("@SystemFont", font.SystemFont);
                            command.CommandText = sqlBuilder.ToString();
                            command.ExecuteNonQuery();

                        }
                        // Reached only when every insert has succeeded; if one throws, the using
                        // block disposes the transaction uncommitted and no font from this call is
                        // kept.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Records usage entries, each with a server font id, a creation time and a usage type,
        /// using the same single-transaction, reused-command pattern as AddFonts.
        /// </summary>
        public void AddFontUsage(List<FaFontUsage> usages)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {

                    var sqlBuilder = new StringBuilder();
                    sqlBuilder.Append(
                        "insert into FaFontUsage ( ServerFontId, CreatedOn, UsageType) values (@ServerFontId, @CreatedOn, @UsageType)");

                    using (var command = new SQLiteCommand(sqlBuilder.ToString(), connection))
                    {
                        foreach (var font in usages)
                        {

                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@ServerFontId", font.ServerFontId);
                            command.Parameters.AddWithValue("@CreatedOn", font.CreatedOn);
                            command.Parameters.AddWithValue("@UsageType", font.UsageType);
                            command.CommandText = sqlBuilder.ToString();

                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes usage rows by their Id alone and ignores the other fields of each usage. An Id
        /// that matches no row, or one listed twice, deletes nothing for that entry and raises no
        /// error, since the affected-row count is not checked.
        /// </summary>
        public void DeleteFontUsage(List<FaFontUsage> usages)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {

                    var sqlBuilder = new StringBuilder();
                    sqlBuilder.Append("delete from FaFontUsage where Id = @Id");

                    using (var command = new SQLiteCommand(sqlBuilder.ToString(), connection))
                    {
                        foreach (var font in usages)
                        {

                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@Id", font.Id);
                            command.ExecuteNonQuery();
                        }
                        // Committing after the loop makes the deletions all-or-nothing: an
                        // exception partway through the list leaves the earlier deletions undone
                        // too.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts file records for fonts; FontId and ServerFontId are stored exactly as given, and
        /// nothing here looks up or checks the fonts they point to.
        /// </summary>
        public void AddFontFiles(List<FaFontFile> files)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {

                    var sqlBuilder = new StringBuilder();
                    sqlBuilder.Append(
                        "insert into FaFontFiles ( FontId, ServerId, ServerFontId, FileName, FileSize, Md5, ModificationDate ) values (@FontId, @ServerId, @ServerFontId, @FileName, @FileSize, @Md5, @ModificationDate)");

                    // The seven placeholders line up by position with the seven columns in the
                    // insert text above.
                    using (var command = new SQLiteCommand(sqlBuilder.ToString(), connection))
                    {
                        foreach (var fontFile in files)
                        {

                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@FontId", fontFile.FontId);
                            command.Parameters.AddWithValue("@ServerId", fontFile.ServerId);
                            command.Parameters.AddWithValue("@ServerFontId", fontFile.ServerFontId);
                            command.Parameters.AddWithValue("@FileName", fontFile.FileName);
                            command.Parameters.AddWithValue("@FileSize", fontFile.FileSize);
                            command.Parameters.AddWithValue("@Md5", fontFile.Md5);
                            command.Parameters.AddWithValue("@ModificationDate", fontFile.ModificationDate);
                            command.CommandText = sqlBuilder.ToString();
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }
    }
}
