/*
 * Holds one font record as both a database entity and a bindable view model, and derives WPF
 * rendering data from the font's first file under the configured fonts folder. The lazy Typeface
 * getter is the hub: Weight, FontStyle, FontStretch, Url, Designer, Description, GlyphDictionary
 * and DisplayFontFamily all read it, and loading it sets IsArial, which DisplayFontFamily then
 * checks. IsActive, FontComments and FontRating setters, plus AddTag and RemoveTag, open a fresh
 * database context or repository on each call and write the change back by FontId. Equality and
 * hashing depend on Gid alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Telerik.Windows.Controls;
using Eldalor.Properties;
using CommonServiceLocator;
using System.Reflection;
using log4net;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;

namespace Eldalor.Orm
{
    #region FaFont

    public class FaFont : ViewModelBase, IEquatable<FaFont>
    {
        /// <summary>
        /// Named after the declaring type resolved through reflection; the lazy getters log
        /// failures here instead of letting them reach the binding layer.
        /// </summary>
        protected log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Resolved from the service locator when each instance is built; FontsFolder is the base
        /// directory that file names from FaFontFiles are combined with.
        /// </summary>
        protected ISettingsService settings = ServiceLocator.Current.GetInstance<ISettingsService>();

        /// <summary>
        /// The navigation sets start empty so IsValid and FaTags.Add work on an instance that was
        /// built in code rather than loaded.
        /// </summary>
        public FaFont()
        {
            FaFontSets = new HashSet<FaFontSet>();
            FaErrors = new HashSet<FaError>();
            FaFontFiles = new HashSet<FaFontFile>();
            FaTags = new HashSet<FaTag>();
        }

        #region Properites

        public long FontId { get; set; }
        public string AutoActivatedBy { get; set; }
        public string Comments { get; set; }
        public string Copyright { get; set; }
        public DateTime Created { get; set; }
        public string FamilyName { get; set; }
        public long FileSize { get; set; }
        public string FontFile { get; set; }
        public string FontFiles { get; set; }
        public string FontFormat { get; set; }
        public string FontName { get; set; }
        public string FoundryName { get; set; }
        /// <summary>
        /// Sole input to Equals and GetHashCode, and the middle segment of RelativePath.
        /// </summary>
        public string Gid { get; set; }
        public long RowVersion { get; set; }
        public DateTime? LastModified { get; set; }
        public string PostscriptName { get; set; }
        /// <summary>
        /// Nullable in storage; FontRating reads a null value as 0.
        /// </summary>
        public long? Rating { get; set; }
        public string StyleName { get; set; }
        public string SubFamilyName { get; set; }
        public string Trademark { get; set; }
        public string Version { get; set; }
        public bool Shared { get; set; }
        public bool Owner { get; set; }
        public long ServerId { get; set; }
        public string FullName { get; set; }
        public string LicenseName { get; set; }
        public string ManufacturerName { get; set; }
        public string ImportSetGid { get; set; }
        public bool SharedPullPending { get; set; }
        /// <summary>
        /// Backing value for IsSystemFont; it also makes FontPath use the stored file name as is
        /// and makes DisplayFontFamily resolve the font by FamilyName.
        /// </summary>
        public bool SystemFont { get; set; }
        /// <summary>
        /// Backing value for IsActive, whose setter also writes it to the database for fonts that
        /// are not system, Typekit or Sky fonts.
        /// </summary>
        public bool Active { get; set; }
        public virtual ICollection<FaFontSet> FaFontSets { get; set; }
        /// <summary>
        /// IsValid scans this set for entries whose type is "error".
        /// </summary>
        public virtual ICollection<FaError> FaErrors { get; set; }
        /// <summary>
        /// Only the first entry is used, by Typeface, DisplayFontFamily, ImagePath and FontPath.
        /// </summary>
        public virtual ICollection<FaFontFile> FaFontFiles { get; set; }
        public virtual ICollection<FaTag> FaTags { get; set; }

        #endregion

        #region Extensions

        /// <summary>
        /// Maps a display name to an inclusive pair of start and end code points; GlyphDictionary
        /// tests every mapped character of the typeface against each pair in enumeration order.
        /// Values above 0xFFFF fit because the bounds are int.
        /// </summary>
        protected static Dictionary<string, Tuple<int, int>> GlyphGroups = new Dictionary<string, Tuple<int, int>>()
        {
            {"Basic Latin (ASCII and Controls)", new Tuple<int, int>(0x0000, 0x007F)},
            {"ISO 8859-1 (Latin-1 Supplement)", new Tuple<int, int>(0x0080, 0x00FF)},
            {"Latin Extended-A (European Latin)", new Tuple<int, int>(0x0100, 0x017F)},
            {"Latin Extended-B", new Tuple<int, int>(0x0180, 0x024F)},
            {"IPA Extensions", new Tuple<int, int>(0x0250, 0x02AF)},
            {"Spacing Modifier Letters", new Tuple<int, int>(0x02B0, 0x02FF)},
            {"Combining Diacritical Marks", new Tuple<int, int>(0x0300, 0x036F)},
            {"Greek and Coptic", new Tuple<int, int>(0x0370, 0x03FF)},
            {"Cyrillic", new Tuple<int, int>(0x0400, 0x04FF)},
            {"Cyrillic Supplementary", new Tuple<int, int>(0x0500, 0x052F)},
            {"Armenian", new Tuple<int, int>(0x0530, 0x58F)},
            {"Hebrew", new Tuple<int, int>(0x0590, 0x05ff)},
            {"Arabic", new Tuple<int, int>(0x0600, 0x06FF)},
            {"Syriac", new Tuple<int, int>(0x0700, 0x074F)},
            {"Thaana", new Tuple<int, int>(0x0780, 0x07bf)},
            {"Devanagari", new Tuple<int, int>(0x0900, 0x097F)},
            {"Bengali", new Tuple<int, int>(0x0980, 0x09FF)},
            {"Gurmukhi", new Tuple<int, int>(0x0A00, 0x0A7F)},
            {"Gujarati", new Tuple<int, int>(0x0A80, 0x0AFF)},
            {"Oriya", new Tuple<int, int>(0x0B00, 0x0B7F)},
            {"Tamil", new Tuple<int, int>(0x0B80, 0x0BFF)},
            {"Telugu", new Tuple<int, int>(0x0C00, 0x0C7F)},
            {"Kannada", new Tuple<int, int>(0x0C80, 0x0CFF)},
            {"Malayalam", new Tuple<int, int>(0x0D00, 0x0D7F)},
            {"Sinhala", new Tuple<int, int>(0x0D80, 0x0DFF)},
            {"Thai", new Tuple<int, int>(0x0E00, 0x0E7F)},
            {"Lao", new Tuple<int, int>(0x0E80, 0x0EFF)},
            {"Tibetan", new Tuple<int, int>(0x0F00, 0x0FFF)},
            {"Myanmar", new Tuple<int, int>(0x1000, 0x109F)},
            {"Georgian", new Tuple<int, int>(0x10A0, 0x10FF)},
            {"Hangul Jamo", new Tuple<int, int>(0x1100, 0x11FF)},
            {"Ethiopic", new Tuple<int, int>(0x1200, 0x137F)},
            {"Cherokee", new Tuple<int, int>(0x13A0, 0x13FF)},
            {"Unified Canadian Aboriginal Syllabics", new Tuple<int, int>(0x1400, 0x167E)},
            {"Ogham", new Tuple<int, int>(0x1680, 0x169F)},
            {"Runic", new Tuple<int, int>(0x16A0, 0x16FF)},
            {"Tagalog", new Tuple<int, int>(0x1700, 0x171F)},
            {"Hanunoo", new Tuple<int, int>(0x1720, 0x173F)},
            {"Buhid", new Tuple<int, int>(0x1740, 0x175F)},
            {"Tagbanwa", new Tuple<int, int>(0x1760, 0x177F)},
            {"Khmer", new Tuple<int, int>(0x1780, 0x17FF)},
            {"Mongolian", new Tuple<int, int>(0x1800, 0x18AF)},
            {"Latin Extended Additional", new Tuple<int, int>(0x1E00, 0x1EFF)},
            {"Greek Extended", new Tuple<int, int>(0x1F00, 0x1FFF)},
            {"General Punctuation", new Tuple<int, int>(0x2000, 0x206F)},
            {"Superscripts and Subscripts", new Tuple<int, int>(0x2070, 0x209F)},
            {"Currency Symbols", new Tuple<int, int>(0x20A0, 0x20CF)},
            {"Combining Diacritical Marks for Symbols", new Tuple<int, int>(0x20D0, 0x20FF)},
            {"Letterlike Symbols", new Tuple<int, int>(0x2100, 0x214F)},
            {"Number Forms", new Tuple<int, int>(0x2150, 0x218F)},
            {"Arrows", new Tuple<int, int>(0x2190, 0x21FF)},
            {"Mathematical Operators", new Tuple<int, int>(0x2200, 0x22FF)},
            {"Miscellaneous Technical", new Tuple<int, int>(0x2300, 0x23FF)},
            {"Control Pictures", new Tuple<int, int>(0x2400, 0x243F)},
            {"Optical Character Recognition", new Tuple<int, int>(0x2440, 0x245F)},
            {"Enclosed Alphanumerics", new Tuple<int, int>(0x2460, 0x24FF)},
            {"Box Drawing", new Tuple<int, int>(0x2500, 0x257F)},
            {"Block Elements", new Tuple<int, int>(0x2580, 0x259F)},
            {"Geometric Shapes", new Tuple<int, int>(0x25A0, 0x25FF)},
            {"Miscellaneous Symbols", new Tuple<int, int>(0x2600, 0x26FF)},
            {"Dingbats", new Tuple<int, int>(0x2700, 0x27BF)},
            {"Miscellaneous Mathematical Symbols-A", new Tuple<int, int>(0x27F0, 0x27FF)},
            {"Supplemental Arrows-ABraille Patterns", new Tuple<int, int>(0x2800, 0x28FF)},
            {"Supplemental Arrows-B", new Tuple<int, int>(0x2900, 0x297F)},
            {"Miscellaneous Mathematical Symbols-B", new Tuple<int, int>(0x2980, 0x29FF)},
            {"Supplemental Mathematical Operators", new Tuple<int, int>(0x2A00, 0x2AFF)},
            {"CJK Radicals Supplement", new Tuple<int, int>(0x2E80, 0x2EFF)},
            {"Kangxi Radicals", new Tuple<int, int>(0x2F00, 0x2FDF)},
            {"Ideographic Description Characters", new Tuple<int, int>(0x2FF0, 0x2FFF)},
            {"CJK Symbols and Punctuation", new Tuple<int, int>(0x3000, 0x303F)},
            {"Hiragana", new Tuple<int, int>(0x3040, 0x309F)},
            {"Katakana", new Tuple<int, int>(0x30A0, 0x30FF)},
            {"Bopomofo", new Tuple<int, int>(0x3100, 0x312F)},
            {"Hangul Compatibility Jamo", new Tuple<int, int>(0x3130, 0x318F)},
            {"Kanbun", new Tuple<int, int>(0x3190, 0x319F)},
            {"Bopomofo Extended", new Tuple<int, int>(0x31A0, 0x31BF)},
            {"Katakana Phonetic Extensions", new Tuple<int, int>(0x31F0, 0x31FF)},
            {"Enclosed CJK Letters and Months", new Tuple<int, int>(0x3200, 0x32FF)},
            {"CJK Compatibility", new Tuple<int, int>(0x3300, 0x33FF)},
            {"CJK Unified Ideographs Extension A", new Tuple<int, int>(0x3400, 0x4DB5)},
            {"CJK Unified Ideographs", new Tuple<int, int>(0x4E00, 0x9FFF)},
            {"Yi Syllables", new Tuple<int, int>(0xA000, 0xA48F)},
            {"Yi Radicals", new Tuple<int, int>(0xA490, 0xA4CF)},
            {"Hangul Syllables", new Tuple<int, int>(0xAC00, 0xD7A3)},
            {"High Surrogates", new Tuple<int, int>(0xD800, 0xDB7F)},
            {"High Private Use Surrogates", new Tuple<int, int>(0xDB80, 0xDBFF)},
            {"Low Surrogates", new Tuple<int, int>(0xDC00, 0xDFFF)},
            {"Private Use", new Tuple<int, int>(0xE000, 0xF8FF)},
            {"CJK Compatibility Ideographs", new Tuple<int, int>(0xF900, 0xFAFF)},
            {"Alphabetic Presentation Forms", new Tuple<int, int>(0xFB00, 0xFB4F)},
            {"Arabic Presentation Forms-A", new Tuple<int, int>(0xFB50, 0xFDFF)},
            {"Variation Selectors", new Tuple<int, int>(0xFE00, 0xFE0F)},
            {"Combining Half Marks", new Tuple<int, int>(0xFE20, 0xFE2F)},
            {"CJK Compatibility Forms", new Tuple<int, int>(0xFE30, 0xFE4F)},
            {"Small Form Variants", new Tuple<int, int>(0xFE50, 0xFE6F)},
            {"Arabic Presentation Forms-B", new Tuple<int, int>(0xFE70, 0xFEFE)},
            {"Halfwidth and Fullwidth Forms", new Tuple<int, int>(0xFF00, 0xFFEF)},
            {"Specials", new Tuple<int, int>(0xFFF0, 0xFFFF)},
            {"Old Italic", new Tuple<int, int>(0x00010300, 0x0001032F)},
            {"Gothic", new Tuple<int, int>(0x00010330, 0x0001034F)},
            {"Deseret", new Tuple<int, int>(0x00010400, 0x0001044F)},
            {"Byzantine Musical Symbols", new Tuple<int, int>(0x0001D000, 0x0001D0FF)},
            {"Musical Symbols", new Tuple<int, int>(0x0001D100, 0x0001D1FF)},
            {"Mathematical Alphanumeric Symbols", new Tuple<int, int>(0x0001D400, 0x0001D7FF)},
            {"CJK Unified Ideographs Extension B", new Tuple<int, int>(0x00020000, 0x0002A6D6)},
            {"CJK Compatibility Ideographs Supplement", new Tuple<int, int>(0x0002F800, 0x0002FA1F)},
            {"Tags", new Tuple<int, int>(0x000E0000, 0x000E007F)},
            {"Supplementary Private Use Area-A", new Tuple<int, int>(0x000F0000, 0x000FFFFD)},
            {"Supplementary Private Use Area-B", new Tuple<int, int>(0x00100000, 0x0010FFFD)}
        };

        /// <summary>
        /// Built once on first read and never cleared, so assigning Typeface later does not rebuild
        /// it.
        /// </summary>
        private List<KeyValuePair<string, List<FontGlyph>>> glyphDictionary;

        public List<KeyValuePair<string, List<FontGlyph>>> GlyphDictionary
        {
            get
            {
                if (glyphDictionary == null)
                {
                    try
                    {
                        // The list is assigned before any work, so if a later step throws, the
                        // partly filled list stays cached and later reads do not retry.
                        glyphDictionary = new List<KeyValuePair<string, List<FontGlyph>>>();
                        // Reading Typeface may trigger its lazy load; when even the Arial fallback
                        // yields no glyph typeface, the cached list stays empty.
                        if (Typeface != null)
                        {
                            var characterToGlyphMap = Typeface.CharacterToGlyphMap;
                            // Each group scans the whole character map, so the cost is the group
                            // count times the number of mapped characters.
                            foreach (var glyphGroup in GlyphGroups)
                            {
                                var glyphs = new List<FontGlyph>();
                                foreach (var item in characterToGlyphMap)
                                {
                                    // Both bounds are inclusive: character 0x41 lands in Basic
                                    // Latin because 0x0000 <= 0x41 <= 0x007F, and 0x007F itself
                                    // lands there too.
                                    if ((item.Key >= glyphGroup.Value.Item1) &&
                                        (item.Key <= glyphGroup.Value.Item2))
                                    {
                                        // Each entry stores the typeface URI and the glyph index
                                        // as text, not the character code.
                                        glyphs.Add(new FontGlyph()
                                        {
                                            FontUri = this.Typeface.FontUri,
                                            Index = item.Value.ToString()
                                        });
                                    }
                                }

                                // Groups with no glyphs are skipped, and each label carries its
                                // count, so 95 matches give "Basic Latin (ASCII and Controls) -
                                // 95".
                                if (glyphs.Any())
                                    glyphDictionary.Add(new KeyValuePair<string, List<FontGlyph>>(glyphGroup.Key + " - " + glyphs.Count, glyphs));
                            }

                            // The combined entry is added only when at least one group matched,
                            // and it is inserted at index 0 so it comes first.
                            if (glyphDictionary.Any())
                            {
                                var allGlyphCount = 0;
                                var allGlyphs = new List<FontGlyph>();
                                foreach (var glyphGroup in glyphDictionary)
                                {
                                    // The total sums the group counts, so characters outside every
                                    // named range are left out; groups of 95 and 96 glyphs give
                                    // "All - 191".
                                    allGlyphCount += glyphGroup.Value.Count;
                                    allGlyphs.AddRange(glyphGroup.Value);
                                }

                                this.glyphDictionary.Insert(0, new KeyValuePair<string, List<FontGlyph>>($"All - {allGlyphCount}", allGlyphs));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and swallowed; the caller gets whatever was built
                        // before the failure.
                        Logger.Error(ex);
                    }
                }

                return glyphDictionary;
            }
        }

        /// <summary>
        /// Labels in GlyphDictionary order, with "All - n" first when any glyphs were found;
        /// reading this builds the glyph cache on first use.
        /// </summary>
        public List<string> GlyphCategories
        {
            get
            {
                return GlyphDictionary.Select(g => g.Key).ToList();
            }
        }

        /// <summary>
        /// Maps short format codes to display names; FontFormatText covers the same codes with its
        /// own switch.
        /// </summary>
        public static Dictionary<string, string> FontTypes = new Dictionary<string, string>()
        {
            {"TTF", "TrueType"},
            {"OTF", "OpenType"},
            {"OTPS", "OpenType with PostScript outline"},
            {"OTTT", "OpenType with TrueType outline"},
            {"PFB", "Postscript Type 1"},
        };

        /// <summary>
        /// Turns an integer format code into the short code that FontFormatText expands; 7 gives
        /// "OTPS", which FontFormatText shows as "OpenType with PostScript outline". Any value not
        /// listed, such as 12, gives an empty string, and "T1Outline", "T3Outline" and "notSure"
        /// reach FontFormatText's "Unknown Type" branch.
        /// </summary>
        public static string ConvertFontFormat(int intValue)
        {
            var retVal = string.Empty;
            switch (intValue)
            {
                case 0:
                    retVal = "T1";
                    break;

                case 1:
                    retVal = "TT";
                    break;

                case 2:
                    retVal = "Bi";
                    break;

                case 3:
                    retVal = "T3";
                    break;

                case 4:
                    retVal = "DF";
                    break;

                case 5:
                    retVal = "TTF";
                    break;

                case 6:
                    retVal = "TTC";
                    break;

                case 7:
                    retVal = "OTPS";
                    break;

                case 8:
                    retVal = "OTTT";
                    break;

                case 9:
                    retVal = "PFB";
                    break;

                case 10:
                    retVal = "T1Outline";
                    break;

                case 11:
                    retVal = "T3Outline";
                    break;

                case 20:
                    retVal = "notSure";
                    break;
            }
            return retVal;

        }

        /// <summary>
        /// Read-only alias of FontName.
        /// </summary>
        public string Name
        {
            get
            {
                return FontName;
            }
        }

        public string Url
        {
            get
            {
                // Touching Typeface loads it on first access; when that load fell back to Arial,
                // the values returned here come from the Arial typeface.
                if (Typeface != null)
                {
                    // The designer URL for the current culture, empty if the font has no entry for it.
                    string url;
                    return Typeface.DesignerUrls.TryGetValue(CultureInfo.CurrentCulture, out url) ? url : string.Empty;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Looked up only under CultureInfo.CurrentCulture; gives an empty string when no typeface
        /// loaded or no entry exists for that culture.
        /// </summary>
        public string Designer
        {
            get
            {
                if (Typeface != null)
                {
                    string designer;
                    return Typeface.DesignerNames.TryGetValue(CultureInfo.CurrentCulture, out designer) ? designer : string.Empty;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup pattern as Designer, over the typeface's description strings.
        /// </summary>
        public string Description
        {
            get
            {
                if (Typeface != null)
                {
                    string description;
                    return Typeface.Descriptions.TryGetValue(CultureInfo.CurrentCulture, out description) ? description : string.Empty;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Used only while Typeface is null; once a typeface loads, the getter returns the
        /// typeface's weight and a value set here is not read back.
        /// </summary>
        private System.Windows.FontWeight weight = FontWeights.Normal;
        public System.Windows.FontWeight Weight
        {
            get
            {
                if (Typeface != null)
                {
                    return Typeface.Weight;
                }
                else
                {
                    return weight;
                }
            }
            set
            {
                weight = value;
                this.OnPropertyChanged(() => this.Weight);
            }
        }

        /// <summary>
        /// Set by the Typeface loader when it used the Arial fallback; DisplayFontFamily loads
        /// Typeface first so this flag is current when it is tested.
        /// </summary>
        public bool IsArial { get; set; }
        public bool IsActive
        {
            get { return Active; }
            set
            {
                Active = value;
                // Only fonts kept in the local database are written back; for system, Typekit and
                // Sky fonts the change stays in memory.
                if (!(IsSystemFont || IsTypekitFont || IsSkyFont))
                {
                    using (var entities = new EldalorEntityFactory().GetEntities())
                    {
                        // Single throws when no row, or more than one row, has this FontId; that
                        // happens before the notification below, so Active is already changed when
                        // the exception leaves the setter.
                        var font = entities.FaFonts.Single(f => f.FontId == FontId);
                        font.Active = value;
                        entities.SaveChanges();
                    }
                }
                this.OnPropertyChanged(() => this.IsActive);
            }
        }

        /// <summary>
        /// Unlike IsActive, this setter changes only the in-memory value and raises the
        /// notification, with no database write.
        /// </summary>
        public bool IsShared
        {
            get
            {
                return Shared;
            }
            set
            {
                Shared = value;
                this.OnPropertyChanged(() => this.IsShared);
            }
        }

        public bool IsSystemFont
        {
            get { return SystemFont; }
            set
            {
                SystemFont = value;
                this.OnPropertyChanged(() => this.IsSystemFont);
            }
        }
        /// <summary>
        /// Along with IsSkyFont, this keeps IsActive from writing to the database; for Typekit
        /// fonts DisplayFontFamily also treats the first file name as a complete URI.
        /// </summary>
        public bool IsTypekitFont { get; set; }
        public bool IsSkyFont { get; set; }

        /// <summary>
        /// Created empty with the instance; the getter hands out this same list, so callers fill it
        /// in place.
        /// </summary>
        List<FaFontFile> typekitFontFiles = new List<FaFontFile>();

        public List<FaFontFile> TypekitFontFiles
        {
            get
            {
                return typekitFontFiles;
            }
        }

        /// <summary>
        /// In-memory flag only; it is separate from the persisted AutoActivatedBy column.
        /// </summary>
        bool isAutoActivated;

        public bool IsAutoActivated
        {
            get
            {
                return isAutoActivated;
            }
            set
            {
                isAutoActivated = value;
                this.OnPropertyChanged(() => this.IsAutoActivated);
            }
        }

        /// <summary>
        /// Compares in lower case, so "Error" and "ERROR" both count; other error types do not, and
        /// an empty FaErrors set gives true.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !FaErrors.Any(f => f.ErrorType.ToLower() == "error");
            }
        }

        public string Type1DisplayText
        {
            get
            {
                return "Preview unavailable for Postscript Type 1 font";
            }
        }

        public string FontComments
        {
            get
            {
                return this.Comments;
            }
            // Writes Comments to the stored row matching FontId through a new repository; unlike
            // the other persisting setters it raises no change notification.
            set
            {
                this.Comments = value;
                using (var dataRepository = new DataRepository<FaFont>())
                {
                    var font = dataRepository.Get(f => f.FontId == this.FontId);
                    font.Comments = Comments;
                    dataRepository.Update(font);
                }
            }
        }

        public long FontRating
        {

            // A null Rating reads as 0.
            get
            {
                return Rating ?? 0;
            }
            set
            {
                Rating = value;
                // The stored row is updated only when the repository finds one; either way the
                // in-memory Rating keeps the new value and the notification is raised.
                using (var dataRepository = new DataRepository<FaFont>())
                {
                    var font = dataRepository.Get(f => f.FontId == this.FontId);
                    if (font != null)
                    {
                        font.Rating = Rating;
                        dataRepository.Update(font);
                    }
                }
                this.OnPropertyChanged(() => this.FontRating);
            }
        }

        /// <summary>
        /// Uses decimal units of 1000 and current-culture number formatting: 532,000 bytes gives
        /// "532 KB", and 2,460,000 bytes gives kB = 2460, then "2.5 MB".
        /// </summary>
        public string FormatedFileSize
        {
            get
            {
                var kB = (double)this.FileSize / 1000;
                // The test runs before rounding, so 999,600 bytes gives kB = 999.6, which passes
                // and then formats with N0 as "1,000 KB".
                if (kB < 1000)
                {
                    return String.Format("{0} KB", kB.ToString("N0"));
                }
                else
                {
                    return String.Format("{0} MB", (kB / 1000).ToString("N1"));
                }
            }
        }

        public string FontFormatText
        {
            get
            {
                // This initial value is always replaced, because every path through the switch
                // assigns retValue, including default for null or unlisted codes.
                var retValue = FontFormat;
                switch (FontFormat)
                {
                    case "T1":
                        retValue = "Type 1";
                        break;

                    case "TT":
                        retValue = "True Type";
                        break;

                    // PFM and PFB both show as "Postscript Type 1".
                    case "PFM":
                        retValue = "Postscript Type 1";
                        break;

                    case "PFB":
                        retValue = "Postscript Type 1";
                        break;

                    case "Bi":
                        retValue = "TrueType and Type 1";
                        break;

                    case "T3":
                        retValue = "Type 1 - FONT resource";
                        break;

                    case "DF":
                        retValue = "Apple dfont";
                        break;

                    case "OTF":
                        retValue = "OpenType";
                        break;

                    case "TTF":
                        retValue = "TrueType";
                        break;

                    case "TTC":
                        retValue = "TrueType Collection";
                        break;

                    case "OTPS":
                        retValue = "OpenType with PostScript outline";
                        break;

                    case "OTTT":
                        retValue = "OpenType with TrueType outline";
                        break;

                    default:
                        retValue = "Unknown Type";
                        break;
                }
                return retValue;
            }
        }

        /// <summary>
        /// Cached once it is non-null; when resolution leaves it null, for example because the font
        /// file is missing, each read tries again.
        /// </summary>
        System.Windows.Media.FontFamily displayFontFamily;

        public System.Windows.Media.FontFamily DisplayFontFamily
        {
            get
            {
                if (displayFontFamily == null)
                {
                    try
                    {
                        //Make sure typface is loaded
                        var typeface = this.Typeface;

                        // System fonts are resolved by family name through the installed fonts
                        // rather than from a file.
                        if (SystemFont)
                        {
                            displayFontFamily = new System.Windows.Media.FontFamily(FamilyName);
                        }
                        else if (IsArial)
                        {
                            var currentCulture = CultureInfo.CurrentCulture;
                            string family;
                            // Uses the typeface's family name for the current culture, and the
                            // literal "Arial" when there is none.
                            if (!Typeface.FamilyNames.TryGetValue(currentCulture, out family)) family = "Arial";
                            displayFontFamily = new System.Windows.Media.FontFamily(family);
                        }
                        else if (IsTypekitFont)
                        {
                            // The stored file name is taken as a complete URI here, not combined
                            // with FontsFolder; the last family found wins, and null results when
                            // there are none.
                            var families = System.Windows.Media.Fonts.GetFontFamilies(new Uri(FaFontFiles.First().FileName));
                            displayFontFamily = families.LastOrDefault();
                        }
                        else
                        {
                            // When the file under FontsFolder is missing, nothing is assigned and
                            // null is returned.
                            var fontFile = Path.Combine(settings.FontsFolder, FaFontFiles.First().FileName);
                            if (File.Exists(fontFile))
                            {
                                var families = System.Windows.Media.Fonts.GetFontFamilies(new Uri(fontFile));
                                displayFontFamily = families.LastOrDefault();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged and swallowed; the getter returns the cached field, which may
                        // still be null.
                        Logger.Error(ex);
                    }

                }
                return displayFontFamily;
            }
        }

        /// <summary>
        /// Fallback used only while Typeface is null, in the same way as the weight field.
        /// </summary>
        System.Windows.FontStyle fontStyle = FontStyles.Normal;

        public System.Windows.FontStyle FontStyle
        {
            get
            {
                if (Typeface != null)
                {
                    return Typeface.Style;
                }
                else
                {
                    return fontStyle;
                }
            }
            set
            {
                fontStyle = value;
                this.OnPropertyChanged(() => this.FontStyle);
            }
        }

        /// <summary>
        /// Fallback used only while Typeface is null, in the same way as the weight field.
        /// </summary>
        System.Windows.FontStretch fontStretch = FontStretches.Normal;

        public System.Windows.FontStretch FontStretch
        {
            get
            {
                if (Typeface != null)
                {
                    return Typeface.Stretch;
                }
                else
                {
                    return fontStretch;
                }

            }
            set
            {
                fontStretch = value;
                this.OnPropertyChanged(() => this.FontStretch);
            }
        }

        /// <summary>
        /// Preview image beside the font file: a file name of "a/b/Font.otf" gives FontsFolder
        /// combined with "a/b/Font.png", since only the last extension is replaced.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return Path.ChangeExtension(Path.Combine(settings.FontsFolder, FaFontFiles.First().FileName), ".png");
            }
        }

        /// <summary>
        /// Cached glyph typeface; a null value makes the getter try to load it again.
        /// </summary>
        GlyphTypeface typeface;
        /// <summary>
        /// Resolution order: the first file under FontsFolder; if that file is missing, installed
        /// Arial; if any step throws, the installed family named FamilyName, and then Arial when
        /// that family yields no glyph typeface or also throws. Every Arial path sets IsArial.
        /// </summary>
        public GlyphTypeface Typeface
        {

            get
            {
                if (typeface == null)
                {
                    try
                    {
                        // Reset at the start of each load attempt so IsArial describes only the
                        // latest attempt.
                        IsArial = false;
                        var fontFile = Path.Combine(settings.FontsFolder, FaFontFiles.First().FileName);
                        // An existing file that GlyphTypeface cannot read throws, which moves
                        // control to the FamilyName fallback below.
                        if (File.Exists(fontFile))
                        {
                            var uri = new Uri(fontFile);
                            if (uri != null)
                            {
                                typeface = new System.Windows.Media.GlyphTypeface(uri);
                            }
                        }
                        else
                        {
                            Logger.Error("File does not exist:  " + fontFile);
                            this.IsArial = true;
                            var arialType = new Typeface(new System.Windows.Media.FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                            // TryGetGlyphTypeface leaves typeface null when Arial has no matching
                            // glyph typeface, so the next read tries the whole load again.
                            arialType.TryGetGlyphTypeface(out typeface);
                        }
                    }
                    catch
                    {
                        // Reached on any exception above, including First() on an empty
                        // FaFontFiles set.
                        var fontFamily = new System.Windows.Media.FontFamily(FamilyName);
                        var tempType = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                        try
                        {
                            tempType.TryGetGlyphTypeface(out typeface);
                            // A family name that matches no installed font yields no glyph
                            // typeface, so the Arial fallback follows.
                            if (typeface == null)
                            {
                                this.IsArial = true;
                                var newFontFamily = new System.Windows.Media.FontFamily("Arial");
                                tempType = new Typeface(newFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                                tempType.TryGetGlyphTypeface(out typeface);
                            }
                        }
                        catch
                        {
                            // Same Arial fallback as above, taken when the FamilyName attempt
                            // itself throws.
                            this.IsArial = true;
                            var newFontFamily = new System.Windows.Media.FontFamily("Arial");
                            tempType = new Typeface(newFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                            tempType.TryGetGlyphTypeface(out typeface);
                        }
                    }
                }
                return typeface;
            }
            set
            {
                // Replaces the cache directly; IsArial is left as it was, and the cached glyph
                // list and display family are not rebuilt.
                typeface = value;
                this.OnPropertyChanged(() => this.Typeface);
            }
        }

        List<object> glyphs;
        /// <summary>
        /// Holds only what callers assign; nothing in this class fills it.
        /// </summary>
        public List<object> Glyphs
        {
            get
            {
                return this.glyphs;
            }
            set
            {
                this.glyphs = value;
                this.OnPropertyChanged(() => this.Glyphs);
            }
        }

        /// <summary>
        /// Works in a fresh context on a copy of this font loaded with its tags, and mirrors each
        /// change onto the in-memory FaTags so bound views update without reloading.
        /// </summary>
        public void AddTag(FaTag tag)
        {

            using (var entities = new EldalorEntityFactory().GetEntities())
            {
                var font = entities.FaFonts.Include("FaTags").Single(f => f.FontId == FontId);
                // An existing tag with the same Name is reused instead of the passed instance;
                // SingleOrDefault throws when two stored tags share that name.
                var currentTag = entities.FaTags.SingleOrDefault(t => t.Name == tag.Name);
                if (currentTag == null)
                {
                    // The passed tag joins the context through the relationship, so SaveChanges
                    // inserts it as a new tag along with the link.
                    font.FaTags.Add(tag);
                    FaTags.Add(tag);
                }
                else
                {
                    font.FaTags.Add(currentTag);
                    FaTags.Add(currentTag);
                }
                // One SaveChanges stores the new tag, when there is one, together with the link to
                // the font.
                entities.SaveChanges();
                this.OnPropertyChanged(() => this.FaTags);
            }
        }

        /// <summary>
        /// The tag is matched by TagId among the freshly loaded font's tags, so an instance from
        /// another context is removed too.
        /// </summary>
        public void RemoveTag(FaTag tag)
        {
            using (var entities = new EldalorEntityFactory().GetEntities())
            {
                var font = entities.FaFonts.Include("FaTags").Single(f => f.FontId == FontId);
                font.FaTags.Remove(font.FaTags.SingleOrDefault(t => t.TagId == tag.TagId));
                // The in-memory set removes the passed instance itself, while the database side
                // was matched by TagId.
                FaTags.Remove(tag);
                entities.SaveChanges();
                this.OnPropertyChanged(() => this.FaTags);
            }
        }

        /// <summary>
        /// Strips every invalid file-name and path character from FamilyName, then builds first
        /// character, Gid and cleaned name; with FamilyName "My:Font" and Gid "g1" it gives
        /// "M\g1\MyFont" on Windows.
        /// </summary>
        public string RelativePath
        {
            get
            {
                var result = FamilyName;
                // Characters found in both lists appear twice, which does no harm because Replace
                // removes every occurrence.
                var invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());

                for (var i = 0; i < invalidChars.Length; i++)
                {
                    var c = invalidChars[i];
                    result = result.Replace(c.ToString(), "");
                }

                return Path.Combine(result.Substring(0, 1), this.Gid, result);
            }
        }

        public string FontPath
        {
            get
            {
                // System fonts keep the stored file name as it is; other fonts are placed under
                // FontsFolder.
                var fontFile = !this.SystemFont ? Path.Combine(settings.FontsFolder, FaFontFiles.First().FileName) : FaFontFiles.First().FileName;
                // Forward slashes become the platform separator, so "a/b.ttf" under FontsFolder
                // becomes "...\a\b.ttf" on Windows.
                fontFile = fontFile.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                return fontFile;
            }
        }

        /// <summary>
        /// Two fonts are equal when their Gid strings match, so records with different FontId
        /// values but the same Gid count as the same font.
        /// </summary>
        public bool Equals(FaFont other)
        {
            if (other.Gid == this.Gid) return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            // A null argument or any other type gives false.
            if (!(obj is FaFont)) return false;
            return Equals((FaFont)obj);
        }

        /// <summary>
        /// Derived from Gid to stay consistent with Equals, so Gid must not change while the
        /// instance sits in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Gid.GetHashCode();
        }

        /// <summary>
        /// Selection state for the UI only; it is never written to the database.
        /// </summary>
        bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                this.OnPropertyChanged(() => this.IsChecked);
            }
        }        

        #endregion
    }

    #endregion
}
