/*
 * Keeps the single SkyFonts set and mirrors third-party font files into it as they appear and
 * disappear. The constructor loads the set and subscribes to the add and remove events. For each
 * added file, the add handler copies it into the application fonts folder under a new GUID folder,
 * reads its metadata through GlyphTypeface and builds a FaFont holding both the source and the
 * copied path. The batch goes to fontService on the UI thread. The remove handler matches SkyFonts
 * files by name, deletes the copies' folders and removes the records.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using static Eldalor.Orm.EntityEnums;
using Unity;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;

namespace SetModule.ViewModels
{
    public class SkyFontsSetViewModel : SetListViewModelBase
    {
        #region Fields
        protected override SetType SetType => SetType.SkyFontsSet;

        private readonly List<string> skyFontPaths = new List<string>
        {
            Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Monotype\skyfonts-google"),
            Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Monotype\skyfonts-fonts"),
            Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Monotype\skyfonts-myfonts")
        };
        #endregion
        #region Constructor
        public SkyFontsSetViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, Eldalor.Properties.ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                // Single throws unless exactly one set row has the SkyFonts type.
                var skyFontSet = context.FaFontSets.AsNoTracking().Single(s => s.SetType == (int)SetType.SkyFontsSet);
                Sets = new System.Collections.ObjectModel.ObservableCollection<FaFontSet>(new List<FaFontSet> { skyFontSet });
            }

            // Prism runs these handlers on the publishing thread by default, which is why each
            // handler sends fontService calls through the dispatcher.
            eventAggregator.GetEvent<ThirdPartyFontsAddedEvent>().Subscribe(OnThirdPartyFontsAdded);
            eventAggregator.GetEvent<ThirdPartyFontsRemovedEvent>().Subscribe(OnThirdPartyFontsRemoved);
        }
        #endregion

        #region Methods
        private void OnThirdPartyFontsAdded(List<string> paths)
        {
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            XmlLanguage.GetLanguage(currentCulture.Name);

            List<FaFont> fonts = new List<FaFont>();
            foreach (string path in paths)
            {
                try
                {
                    // The same event carries the SkyFonts folders' files and the Adobe Fonts (Typekit)
                    // folder's files; each goes to its own folder and set.
                    bool skyFont = Path.GetDirectoryName(path).ToLower().Contains("skyfonts");
                    if (File.Exists(path) && paths.Any(p => p == path))
                    {
                        // The upper-case GUID names a folder for this font alone, so same-named
                        // files from different sources keep apart; it is also stored as Gid.
                        string gid = Guid.NewGuid().ToString().ToUpper();
                        string newPath = settingsService.FontsFolder;
                        // The copy goes under the SkyFonts folder or the other third-party folder,
                        // inside the GUID folder, with ".otf" appended to the full file name; e.g.
                        // "A.ttf" becomes "A.ttf.otf".
                        newPath = Path.Combine(newPath, skyFont ? "SkyFonts" : "TypekitFonts", gid, $"{Path.GetFileName(path)}.otf");
                        if (!Directory.Exists(Path.GetDirectoryName(newPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(newPath));
                        }
                        File.Copy(path, newPath, true);

                        Uri uri = new Uri(newPath);
                        if (uri != null)
                        {
                            GlyphTypeface typeface = new GlyphTypeface(uri);
                            FileInfo fi = new FileInfo(path);
                            // FontTechnology is looked up with non-public as well as public flags,
                            // and PostscriptOpenType is parsed from the property's own enum type;
                            // a match gives "OTF", any other value "TTF".
                            PropertyInfo fiTechnology = typeof(GlyphTypeface).GetProperty("FontTechnology", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                            object postscriptOpenType = Enum.Parse(fiTechnology.PropertyType, "PostscriptOpenType");
                            object technology = fiTechnology.GetValue(typeface);
                            string fontName = LocalName(typeface.FamilyNames) + " " + LocalName(typeface.FaceNames);
                            // Convert.ToInt32 throws for a file larger than int.MaxValue bytes,
                            // and the catch below logs it and skips that file.
                            FaFont font = new FaFont
                            {
                                FontId = -9999,
                                Active = NativeUtilities.IsFontActive(fontName),
                                FamilyName = LocalName(typeface.FamilyNames),
                                FontName = fontName,
                                FontFiles = Path.GetFileName(path),
                                FontFile = Path.GetFileName(path),
                                FontFormat = Equals(technology, postscriptOpenType) ? "OTF" : "TTF",
                                SubFamilyName = typeface.Style.ToString(),
                                StyleName = typeface.Style.ToString(),
                                Typeface = typeface,
                                Weight = typeface.Weight,
                                FileSize = Convert.ToInt32(fi.Length),
                                Version = typeface.Version.ToString(),
                                Copyright = LocalName(typeface.Copyrights),
                                Trademark = LocalName(typeface.Trademarks),
                                ManufacturerName = LocalName(typeface.ManufacturerNames),
                                SystemFont = false,
                                IsTypekitFont = !skyFont,
                                IsSkyFont = skyFont,
                                Gid = gid
                            };
                            // FaFontFiles keeps the source path and TypekitFontFiles the copy; the
                            // remove handler deletes the folder of each TypekitFontFiles entry.
                            font.FaFontFiles.Add(new FaFontFile
                            {
                                FileName = path,
                                FileSize = font.FileSize,
                                ModificationDate = DateTime.Now
                            });
                            font.TypekitFontFiles.Add(new FaFontFile
                            {
                                FileName = newPath,
                                FileSize = font.FileSize,
                                ModificationDate = DateTime.Now
                            });
                            fonts.Add(font);
                        }
                    }
                }
                catch (Exception ex)
                {
                   // A failure skips only this file; a copy already made stays on disk.
                   Logger.Error(ex);
                }
            }
            
            // Nothing is sent when no file produced a font.
            if (fonts.Any())
            {
                // Adding the fonts and refreshing the set's count are marshalled to the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() => 
                {
                    fontService.AddFonts(fonts);

                    Sets.First().RefreshCount();
                });
            }
        }

        private void OnThirdPartyFontsRemoved(List<string> paths)
        {
            foreach (string path in paths)
            {
                // Only paths in a folder whose name contains "skyfonts", in any case, are handled;
                // other third-party removals are ignored here.
                if (Path.GetDirectoryName(path).ToLower().Contains("skyfonts"))
                {
                    // The full file name is compared, as an added font's FontFile keeps it.
                    string file = Path.GetFileName(path.ToLower());

                    // Both sides are lower-cased, so matching ignores case.
                    var fonts = Sets.First().FaFonts.Where(f => f.FontFile.ToLower() == file).ToList();                    
                    foreach (FaFont font in fonts)
                    {
                        //related font set refresh the font count.
                        Sets.First().RefreshCount();

                        foreach (var fontFile in font.TypekitFontFiles)
                        {
                            try
                            {
                                // Deletes the whole GUID folder made when the font was added,
                                // recursively; a failure is only logged, and the record is still
                                // removed below.
                                Directory.Delete(Path.GetDirectoryName(fontFile.FileName), true);
                            }
                            catch (Exception ex)
                            {
                                Logger.Info(ex);
                            }
                        }
                    }

                    // Removal runs on the UI thread once per handled path, after the copies are
                    // deleted, with whatever matched, which can be an empty list.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => 
                    {
                        // A removal from the database after the deletion.
                        fontService.RemoveFonts(fonts);                                     
                    });
                }
            }
        }                
        #endregion
    }
}
