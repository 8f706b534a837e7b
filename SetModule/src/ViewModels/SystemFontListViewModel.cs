/*
 * Keeps a one-item Sets list holding the database's system-fonts set, read once at construction,
 * and adds new fonts from the Windows fonts folder whenever ScanSystemFontsEvent is published. The
 * scan runs on a worker thread with its own entity context and saves all new fonts in one batch.
 * Afterwards, on the awaiting context, the same objects go to the font service and
 * FontCollectionChangedEvent is published.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Unity;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Media;

namespace SetModule.ViewModels
{
    /// <summary>
    /// Lists the single System Fonts set.
    /// </summary>
    public class SystemFontListViewModel : SetListViewModelBase
    {
        protected override EntityEnums.SetType SetType => EntityEnums.SetType.SystemFontsSet;

        public SystemFontListViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                // Single throws unless exactly one row has the system-fonts type. AsNoTracking
                // suits this read, as the context is disposed before the set is used.
                var set = context.FaFontSets.AsNoTracking().Single(s => s.SetType == (long)EntityEnums.SetType.SystemFontsSet);
                Sets = new ObservableCollection<FaFontSet>(new List<FaFontSet> { set });
            }
            eventAggregator.GetEvent<ScanSystemFontsEvent>().Subscribe(OnScanSystemFonts);
        }

        /// <summary>
        /// Reads each file of the Windows fonts folder in place, as SkyFonts files are read, and
        /// saves it as a system font unless the database already holds its Gid (the file's MD5 in
        /// the form the importer gives). A file that cannot be read is logged and skipped.
        /// </summary>
        private async void OnScanSystemFonts()
        {
            // Task.Run keeps the file reads and hashing off the calling thread. The two lines
            // after the await run only once the whole folder has been scanned and saved.
            var fonts = await Task.Run(() =>
            {
                var added = new List<FaFont>();
                using (var context = new EldalorEntityFactory().GetEntities())
                {
                    foreach (var path in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Fonts)))
                    {
                        try
                        {
                            string gid;
                            using (var md5 = MD5.Create())
                            using (var stream = File.OpenRead(path))
                            {
                                // The 16 hash bytes become 32 hex digits, which are parsed as a
                                // Guid and printed in uppercase. The digits keep their order and
                                // gain hyphens in 8-4-4-4-12 groups, so the same file always
                                // yields the same gid.
                                gid = new Guid(BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty)).ToString().ToUpper();
                            }
                            // Only saved rows are checked, so a rescan skips every file an earlier
                            // scan stored.
                            if (context.FaFonts.AsNoTracking().Any(f => f.Gid == gid))
                            {
                                continue;
                            }
                            // This throws for a file it cannot read as a font; the catch below
                            // logs it and moves on to the next file.
                            var typeface = new GlyphTypeface(new Uri(path));
                            var fi = new FileInfo(path);
                            // FontTechnology is not public, so it is read by reflection.
                            // Enum.Parse yields the boxed PostscriptOpenType member, which Equals
                            // compares with the boxed value read from the typeface.
                            var fiTechnology = typeof(GlyphTypeface).GetProperty("FontTechnology", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                            var postscriptOpenType = Enum.Parse(fiTechnology.PropertyType, "PostscriptOpenType");
                            // Family and face names are joined by a space; for example, Arial and
                            // Bold give Arial Bold, and IsFontActive is asked about this name.
                            var fontName = LocalName(typeface.FamilyNames) + " " + LocalName(typeface.FaceNames);
                            // FontFormat is OTF only for PostscriptOpenType and TTF for every
                            // other technology. FontFiles and FontFile keep only the file name,
                            // while the FaFontFile below keeps the full path.
                            var font = new FaFont
                            {
                                Active = NativeUtilities.IsFontActive(fontName),
                                Created = DateTime.Now,
                                FamilyName = LocalName(typeface.FamilyNames),
                                FontName = fontName,
                                FontFiles = Path.GetFileName(path),
                                FontFile = Path.GetFileName(path),
                                FontFormat = Equals(fiTechnology.GetValue(typeface), postscriptOpenType) ? "OTF" : "TTF",
                                FoundryName = string.Empty,
                                SubFamilyName = typeface.Style.ToString(),
                                StyleName = typeface.Style.ToString(),
                                FileSize = fi.Length,
                                Version = typeface.Version.ToString(),
                                Copyright = LocalName(typeface.Copyrights),
                                Trademark = LocalName(typeface.Trademarks),
                                ManufacturerName = LocalName(typeface.ManufacturerNames),
                                SystemFont = true,
                                Gid = gid
                            };
                            // The file stays in the fonts folder; a system font is opened by its
                            // full name.
                            font.FaFontFiles.Add(new FaFontFile { FileName = path, FileSize = fi.Length, Md5 = gid, ModificationDate = DateTime.Now });
                            added.Add(font);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                    // One SaveChanges after the loop stores all new fonts together; when nothing
                    // is new, the list is empty and nothing is added.
                    context.FaFonts.AddRange(added);
                    context.SaveChanges();
                }
                return added;
            });
            fontService.AddFonts(fonts);
            eventAggregator.GetEvent<FontCollectionChangedEvent>().Publish();
        }
    }
}
