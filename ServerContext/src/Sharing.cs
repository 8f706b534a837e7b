/*
 * Moves font sets and fonts between the local database and the server in both directions. Push and
 * PushFonts upload entities and write back the server ids, row versions and shared flags from the
 * replies, which the caller's SaveChanges then stores. SyncWithServer matches server sets to local
 * ones with SetComparer. It fills their membership through Pull, Joined and Extract, removes sets
 * gone from the server and fonts left in no set, and then pushes again the owned shared sets that
 * differ. The static converters parse the numbers the server sends as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Eldalor.Core;
using Eldalor.Orm;
using Eldalor.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerContext.ServerObjects;

namespace ServerContext
{
    /// <summary>
    /// Shares local sets through the server and brings the sets shared there into the library.
    /// An instance serves one run: the Added, Updated and Removed lists hold what that run changed.
    /// </summary>
    public class Sharing
    {
        private readonly ServerDataContext context;
        private readonly ISettingsService settingsService;

        public Sharing(string server, ISettingsService settingsService, IFontService fontService)
        {
            this.context = ServerDataContext.GetInstance(server);
            this.settingsService = settingsService;
        }

        public List<FaFontSet> AddedSharedSets { get; } = new List<FaFontSet>();
        public List<FaFontSet> UpdatedSharedSets { get; } = new List<FaFontSet>();
        public List<FaFontSet> RemovedSharedSets { get; } = new List<FaFontSet>();
        public List<FaFont> AddedSharedFonts { get; } = new List<FaFont>();
        public List<FaFont> UpdatedSharedFonts { get; } = new List<FaFont>();
        public List<FaFont> RemovedSharedFonts { get; } = new List<FaFont>();

        /// <summary>
        /// Uploads each set with its fonts, their files and tags, pushes the set's fonts and the
        /// fonts' tags as joins, and marks the set and its fonts shared.
        /// </summary>
        public async Task ShareObjects(string user, string password, List<FaFontSet> sets)
        {
            // One context serves all sets, and saving after each set stores its server ids before
            // the next upload starts; Single throws if a set is no longer in the database.
            using (var db = new EldalorEntityFactory().GetEntities())
            {
                foreach (var set in sets)
                {
                    await Push(db.FaFontSets.Single(s => s.SetId == set.SetId));
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Uploads the fonts with their files and tags and pushes the fonts' tags as joins, and
        /// marks the fonts shared.
        /// </summary>
        public async Task ShareObjects(string user, string password, List<FaFont> fonts)
        {
            using (var db = new EldalorEntityFactory().GetEntities())
            {
                // The ids go into a plain list so that Entity Framework can translate Contains
                // into SQL; files and tags are included because PushFonts reads both.
                var ids = fonts.Select(f => f.FontId).ToList();
                await PushFonts(db.FaFonts.Include("FaFontFiles").Include("FaTags").Where(f => ids.Contains(f.FontId)).ToList());
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Brings the sets shared on the server into the library: new ones are added, changed ones
        /// (every one on a full sync) are read again, and those gone from the server are removed
        /// with the fonts no other set holds. Only fonts whose files are on the server come in.
        /// Then the sets this user shared are pushed again where they changed (every one on a full
        /// sync).
        /// </summary>
        public async Task SyncWithServer(string user, string password, bool fullSync)
        {
            // No ids are given, so the whole list of sets the server returns is used as its side
            // of the comparison.
            var serverSets = Parse<FAFontSet>(await context.FetchObjects(Url("FAFontSet", "gid")));
            // The assigned assets are decoded from UTF-8 JSON; a server font is pulled only if it
            // has an entry here, and these entries become its file rows.
            var assets = Parse<FAFontFile>(Encoding.UTF8.GetString(await context.FetchAssignedAssets(user, password)));
            var comparer = new SetComparer();

            using (var db = new EldalorEntityFactory().GetEntities())
            {
                // A ServerId of 0 marks a set or font that was never linked to the server, so only
                // linked rows are compared.
                var localSets = db.FaFontSets.Where(s => s.ServerId != 0).ToList();
                var remoteSets = serverSets.Select(ToSet).ToList();
                // This list is shared with every Pull call, which appends new fonts to it, so a
                // font that arrives with one set is reused by later sets rather than added twice.
                var fonts = db.FaFonts.Include("FaFontSets").Include("FaTags").Where(f => f.ServerId != 0).ToList();
                var unlinked = new List<FaFont>();

                // Remote sets with no local match under SetComparer are new; each one is added and
                // filled before the next.
                foreach (var set in remoteSets.Except(localSets, comparer))
                {
                    db.FaFontSets.Add(set);
                    await Pull(set, fonts, assets, db, unlinked);
                    AddedSharedSets.Add(set);
                }

                // Only received sets are reconciled here; sets this user owns are handled by the
                // push step at the end.
                foreach (var set in localSets.Where(s => !s.Owner))
                {
                    var remote = remoteSets.FirstOrDefault(s => comparer.Equals(s, set));
                    if (remote == null)
                    {
                        unlinked.AddRange(set.FaFonts);
                        set.FaFonts.Clear();
                        db.FaFontSets.Remove(set);
                        RemovedSharedSets.Add(set);
                    }
                    else if (fullSync || remote.RowVersion != set.RowVersion)
                    {
                        set.SetName = remote.SetName;
                        set.ParentGuid = remote.ParentGuid;
                        set.FileSize = remote.FileSize;
                        set.LastModified = remote.LastModified;
                        set.RowVersion = remote.RowVersion;
                        await Pull(set, fonts, assets, db, unlinked);
                        UpdatedSharedSets.Add(set);
                    }
                }
                db.SaveChanges();

                // Distinct is needed because a font can leave several sets in one run. Fonts still
                // in some set are kept, while the rest lose their files, file rows and tag joins
                // and move from the updated list to the removed list.
                foreach (var font in unlinked.Distinct().Where(f => !f.FaFontSets.Any()).ToList())
                {
                    FontUtilities.DeleteFontFiles(new List<FaFont> { font }, settingsService.FontsFolder);
                    db.FaFontFiles.RemoveRange(font.FaFontFiles.ToList());
                    font.FaTags.Clear();
                    db.FaFonts.Remove(font);
                    UpdatedSharedFonts.Remove(font);
                    RemovedSharedFonts.Add(font);
                }
                db.SaveChanges();

                foreach (var set in db.FaFontSets.Where(s => s.Owner && s.Shared).ToList())
                {
                    var local = new FAFontSet(set);
                    var remote = serverSets.FirstOrDefault(s => s.gid == set.Gid);
                    // A set is pushed again when the server lacks it or its name, fonts text or
                    // parent differs; for example, a renamed owned set whose fonts are unchanged
                    // is still pushed.
                    if (fullSync || remote == null || local.setName != remote.setName || local.fonts != remote.fonts || local.parentSetGID != remote.parentSetGID)
                    {
                        await Push(set);
                        db.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Puts the set's fonts, with their files and tags, on the server, then the set and its
        /// join to its fonts.
        /// </summary>
        private async Task Push(FaFontSet set)
        {
            // The fonts go first because the set's join to its fonts needs their server ids.
            var serverFonts = await PushFonts(set.FaFonts.ToList());

            var serverSet = JsonConvert.DeserializeObject<FAFontSet>(await context.InsertObject(new FAFontSet(set)));
            // The server returns id and rowVersion as text, and both are parsed into longs.
            set.ServerId = long.Parse(serverSet.id);
            set.RowVersion = long.Parse(serverSet.rowVersion);
            set.Shared = true;
            set.Owner = true;
            if (serverFonts.Any())
            {
                await context.PushJoins(new IDDUrl(serverFonts, "id"), "fonts", serverSet);
            }
        }

        /// <summary>
        /// Puts the fonts, with their files and tags, on the server and answers the server's copies.
        /// </summary>
        private async Task<List<FAServerBase>> PushFonts(List<FaFont> fonts)
        {
            var serverFonts = new List<FAServerBase>();
            if (fonts.Any())
            {
                // The server's copies are matched back to local fonts by gid, and Single throws if
                // a gid is missing from the reply or appears twice.
                serverFonts = Parse<FAFont>(await context.InsertObjects(fonts.Select(f => new FAFont(f)).ToList())).Cast<FAServerBase>().ToList();
                foreach (var font in fonts)
                {
                    font.ServerId = long.Parse(serverFonts.Single(s => s.gid == font.Gid).id);
                    font.Shared = true;
                    foreach (var file in font.FaFontFiles)
                    {
                        // ServerFontId is set before the upload, because the uploaded records are
                        // matched back by assetID, which equals that id.
                        file.ServerFontId = font.ServerId;
                    }
                }

                var files = fonts.SelectMany(f => f.FaFontFiles).ToList();
                // File contents are read once for each distinct name, so the dictionary gets no
                // duplicate key when several fonts share a file.
                var uploaded = Parse<FAFontFile>(await context.Upload(files.Select(f => new FAFontFile(f)).ToList(),
                    files.Select(f => f.FileName).Distinct().ToDictionary(n => n, n => File.ReadAllBytes(Path.Combine(settingsService.FontsFolder, n)))));
                foreach (var file in files)
                {
                    file.ServerId = long.Parse(uploaded.Single(u => u.fileName == new FAFontFile(file).fileName && u.assetID == file.ServerFontId.ToString()).id);
                }
                // This tells the server that uploading the fonts' files is finished.
                await context.PushAssetsCompleted(new IDDUrl(serverFonts, "id"));

                // Tags shared by several fonts are inserted once, and each font then gets its own
                // join to the tags it holds, matched by gid.
                var tags = fonts.SelectMany(f => f.FaTags).Distinct().ToList();
                if (tags.Any())
                {
                    var serverTags = Parse<FATag>(await context.InsertObjects(tags.Select(t => new FATag(t)).ToList()));
                    foreach (var tag in tags)
                    {
                        tag.ServerId = long.Parse(serverTags.Single(s => s.gid == tag.Gid).id);
                        tag.Shared = true;
                    }
                    foreach (var font in fonts.Where(f => f.FaTags.Any()))
                    {
                        var fontTags = serverTags.Where(s => font.FaTags.Any(t => t.Gid == s.gid)).Cast<FAServerBase>().ToList();
                        await context.PushJoins(new IDDUrl(fontTags, "id"), "tags", serverFonts.Single(s => s.gid == font.Gid));
                    }
                }
            }
            return serverFonts;
        }

        /// <summary>
        /// Makes the set hold the fonts the server joins to it: fonts new to the library are added
        /// with their files and tags, and the files are written under the fonts folder.
        /// </summary>
        private async Task Pull(FaFontSet set, List<FaFont> fonts, List<FAFontFile> assets, FontAgentProEntities db, List<FaFont> unlinked)
        {
            var comparer = new FontComparer();
            // Joined fonts without an assigned asset are left out, so only fonts whose files can
            // be fetched enter the library.
            var remoteFonts = (await Joined<FAFont>(Url("FAFontSet", "gid", set.Gid), "fonts"))
                .Where(f => assets.Any(a => a.assetID == f.id)).Select(ToFont).ToList();

            var added = remoteFonts.Except(fonts, comparer).ToList();
            foreach (var font in added)
            {
                foreach (var asset in assets.Where(a => a.assetID == font.ServerId.ToString()))
                {
                    font.FaFontFiles.Add(ToFile(asset));
                }
                foreach (var tag in await Joined<FATag>(Url("FAFont", "gid", font.Gid), "tags"))
                {
                    font.FaTags.Add(ToTag(tag, db));
                }
                db.FaFonts.Add(font);
                // Appending to the shared list lets later sets find this font instead of creating
                // it again.
                fonts.Add(font);
                AddedSharedFonts.Add(font);
            }
            if (added.Any())
            {
                // The files of all fonts added for this set come in one zip archive.
                Extract(await context.PullFontFiles(new IDDUrl { ClassName = "FAFont", ColumnName = "id", ObjectIds = added.Select(f => f.ServerId.ToString()).ToList() }));
            }

            // Members are the local instances that match the remote fonts, so the set holds
            // tracked entities and not the fresh copies made by ToFont.
            var members = fonts.Where(f => remoteFonts.Contains(f, comparer)).ToList();
            foreach (var font in set.FaFonts.Except(members).ToList())
            {
                set.FaFonts.Remove(font);
                unlinked.Add(font);
                if (!UpdatedSharedFonts.Contains(font))
                {
                    UpdatedSharedFonts.Add(font);
                }
            }
            // Fonts created in this run count only as added, never as updated.
            foreach (var font in members.Except(set.FaFonts).ToList())
            {
                set.FaFonts.Add(font);
                if (!added.Contains(font) && !UpdatedSharedFonts.Contains(font))
                {
                    UpdatedSharedFonts.Add(font);
                }
            }
        }

        /// <summary>
        /// The objects the server joins, under joinName, to the object iddUrl names.
        /// </summary>
        private async Task<List<T>> Joined<T>(string iddUrl, string joinName)
        {
            // Only the first join record is read; when there is none, or its URL is empty, the
            // result is an empty list without a second request.
            var joinUrl = (string)JArray.Parse(await context.PullJoins(iddUrl, joinName)).FirstOrDefault()?["joinIDDUrl"];
            return string.IsNullOrEmpty(joinUrl) ? new List<T>() : Parse<T>(await context.FetchObjects(joinUrl));
        }

        /// <summary>
        /// Writes each file of the zip archive under the fonts folder, at the relative path it is
        /// named by.
        /// </summary>
        private void Extract(byte[] zip)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip)))
            {
                foreach (var entry in archive.Entries)
                {
                    // Entry names are converted to local separators, and their folders are created
                    // first so that nested entries can be written; File.Create replaces an
                    // existing file.
                    var path = Path.Combine(settingsService.FontsFolder, entry.FullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var input = entry.Open())
                    using (var output = File.Create(path))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }

        private static List<T> Parse<T>(string json)
        {
            return JsonConvert.DeserializeObject<List<T>>(json);
        }

        /// <summary>
        /// With no ids the list is empty; for example, Url("FAFontSet", "gid", set.Gid) names a
        /// single set by its gid.
        /// </summary>
        private static string Url(string className, string columnName, params string[] ids)
        {
            return new IDDUrl { ClassName = className, ColumnName = columnName, ObjectIds = ids.ToList() }.ToJsonString();
        }

        /// <summary>
        /// A set received from the server becomes a shared set of the MyFontSet type that is not
        /// owned; a numeric field that is not a number makes long.Parse throw.
        /// </summary>
        private static FaFontSet ToSet(FAFontSet set)
        {
            return new FaFontSet
            {
                ServerId = long.Parse(set.id),
                Gid = set.gid,
                SetName = set.setName,
                ParentGuid = set.parentSetGID,
                SetType = (long)EntityEnums.SetType.MyFontSet,
                FileSize = long.Parse(set.fileSize),
                Created = IDDDate.DateFromString(set.created),
                LastModified = IDDDate.DateFromString(set.lastModified),
                RowVersion = long.Parse(set.rowVersion),
                Shared = true,
                Owner = false
            };
        }

        /// <summary>
        /// fontFormat arrives as text, is parsed as an int and then mapped by
        /// FaFont.ConvertFontFormat; received fonts are shared and not owned.
        /// </summary>
        private static FaFont ToFont(FAFont font)
        {
            return new FaFont
            {
                ServerId = long.Parse(font.id),
                Gid = font.gid,
                FontName = font.fontName,
                FamilyName = font.familyName,
                FullName = font.fullName,
                PostscriptName = font.postscriptName,
                StyleName = font.styleName,
                SubFamilyName = font.subFamilyName,
                FoundryName = font.foundryName,
                ManufacturerName = font.manufacturerName,
                LicenseName = font.licenseName,
                Copyright = font.copyright,
                Trademark = font.trademarkName,
                Version = font.version,
                Comments = font.comments,
                FileSize = long.Parse(font.fileSize),
                FontFile = font.fontFile,
                FontFiles = font.fontFiles,
                FontFormat = FaFont.ConvertFontFormat(int.Parse(font.fontFormat)),
                Rating = long.Parse(font.rating),
                ImportSetGid = font.importSetGID,
                Created = IDDDate.DateFromString(font.created),
                LastModified = IDDDate.DateFromString(font.lastModified),
                RowVersion = long.Parse(font.rowVersion),
                Shared = true,
                Owner = false
            };
        }

        /// <summary>
        /// Separators are converted the same way Extract converts entry names, so FileName points
        /// at the extracted file.
        /// </summary>
        private static FaFontFile ToFile(FAFontFile file)
        {
            return new FaFontFile
            {
                ServerId = long.Parse(file.id),
                ServerFontId = long.Parse(file.assetID),
                FileName = file.fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar),
                FileSize = long.Parse(file.fileSize),
                Md5 = file.md5,
                ModificationDate = IDDDate.DateFromString(file.modificationDate)
            };
        }

        /// <summary>
        /// A tag is reused by name, as FaFont.AddTag does.
        /// </summary>
        private static FaTag ToTag(FATag tag, FontAgentProEntities db)
        {
            // Local is checked first so that tags added earlier in this run but not yet saved are
            // found; for example, two new fonts tagged "Serif" in one pull share a single new tag.
            return db.FaTags.Local.FirstOrDefault(t => t.Name == tag.stringValue)
                ?? db.FaTags.FirstOrDefault(t => t.Name == tag.stringValue)
                ?? db.FaTags.Add(new FaTag
                {
                    ServerId = long.Parse(tag.id),
                    Gid = tag.gid,
                    Name = tag.stringValue,
                    Created = IDDDate.DateFromString(tag.created),
                    Shared = true
                });
        }
    }
}
