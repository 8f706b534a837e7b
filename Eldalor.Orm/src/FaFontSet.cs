using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using CommonServiceLocator;
using Telerik.Windows.Controls;

namespace Eldalor.Orm
{
    #region FaFontSet

    /// <summary>
    /// Font set entity that also serves as a WPF view model. Name and IsStartupSet write to the
    /// database when set; Sets, IsActive and Count are kept in memory only.
    /// </summary>
    public class FaFontSet : ViewModelBase
    {
        /// <summary>
        /// The collections start empty, so code can add to them or enumerate them before Entity
        /// Framework or LoadSubSets fills them.
        /// </summary>
        public FaFontSet()
        {
            FaFonts = new HashSet<FaFont>();
            Sets = new ObservableCollection<FaFontSet>();
        }

        #region Properites

        public long SetId { get; set; }
        public string Gid { get; set; }
        public string ParentGuid { get; set; }
        public long ServerId { get; set; }
        public long SetType { get; set; }
        public string Comments { get; set; }
        public DateTime Created { get; set; }
        public long FileSize { get; set; }
        public long RowVersion { get; set; }
        public string PredicateData { get; set; }
        public DateTime? LastModified { get; set; }
        public string SetName { get; set; }
        public bool StartupSet { get; set; }
        public bool Shared { get; set; }
        public bool SharedPullPending { get; set; }
        public bool Owner { get; set; }
        public virtual ICollection<FaFont> FaFonts { get; set; }

        #endregion

        #region Extensions

        /// <summary>
        /// The child sets, whose ParentGuid is this set's Gid. Filled by LoadSubSets.
        /// </summary>
        public ObservableCollection<FaFontSet> Sets { get; set; }

        /// <summary>
        /// Setting this renames the set in the database right away. Single throws if no row
        /// matches SetId.
        /// </summary>
        public string Name
        {
            get { return SetName; }
            set
            {
                SetName = value;
                using (var entities = new EldalorEntityFactory().GetEntities())
                {
                    var set = entities.FaFontSets.Single(s => s.SetId == SetId);
                    set.SetName = value;
                    entities.SaveChanges();
                }
                this.OnPropertyChanged(() => this.Name);
            }
        }

        /// <summary>
        /// Reads and writes the StartupSet column. Setting this saves it to the database right
        /// away.
        /// </summary>
        public bool IsStartupSet
        {
            get { return StartupSet; }
            set
            {
                StartupSet = value;
                using (var entities = new EldalorEntityFactory().GetEntities())
                {
                    var set = entities.FaFontSets.Single(s => s.SetId == SetId);
                    set.StartupSet = value;
                    entities.SaveChanges();
                }
                this.OnPropertyChanged(() => this.IsStartupSet);
            }
        }

        public bool IsShared
        {
            get { return Shared; }
            set
            {
                Shared = value;
                this.OnPropertyChanged(() => this.IsShared);
            }
        }

        bool? isActive = false;

        /// <summary>
        /// True when every font of the set is active, false when none is, and null when the set
        /// is mixed.
        /// </summary>
        public bool? IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                this.OnPropertyChanged(() => this.IsActive);
            }
        }

        public int Count
        {
            get { return FaFonts.Count; }
        }

        /// <summary>
        /// Takes the set's fonts again from the font service, so FaFonts and Count follow the
        /// library as it is now.
        /// </summary>
        public void RefreshCount()
        {
            FaFonts = SelectFonts(ServiceLocator.Current.GetInstance<IFontService>().Fonts);
            this.OnPropertyChanged(() => this.FaFonts);
            this.OnPropertyChanged(() => this.Count);
        }

        /// <summary>
        /// An empty set counts as inactive.
        /// </summary>
        public void RefreshIsActive()
        {
            RefreshCount();
            IsActive = (FaFonts.Any() && FaFonts.All(f => f.IsActive)) ? true : (FaFonts.Any(f => f.IsActive) ? null : (bool?)false);
        }

        /// <summary>
        /// Reads the child sets from the database, and theirs in turn, into Sets.
        /// </summary>
        public void LoadSubSets()
        {
            Sets.Clear();
            using (var entities = new EldalorEntityFactory().GetEntities())
            {
                foreach (var set in entities.FaFontSets.AsNoTracking().Where(s => s.ParentGuid == Gid).ToList())
                {
                    Sets.Add(set);
                }
            }

            foreach (var set in Sets)
            {
                set.LoadSubSets();
            }
        }

        /// <summary>
        /// The fonts of this set among the given ones. The built-in sets that no font is linked to
        /// (all, system, active, shared, imported, Typekit and SkyFonts) select fonts by their
        /// flags; every other set holds the fonts linked to it through FaFontSetFonts.
        /// </summary>
        internal List<FaFont> SelectFonts(IEnumerable<FaFont> fonts)
        {
            switch ((EntityEnums.SetType)SetType)
            {
                case EntityEnums.SetType.AllFontsSet:
                    return fonts.ToList();
                case EntityEnums.SetType.SystemFontsSet:
                    return fonts.Where(f => f.IsSystemFont).ToList();
                case EntityEnums.SetType.ActiveFontSet:
                    return fonts.Where(f => f.IsActive).ToList();
                case EntityEnums.SetType.SharedFontsSet:
                    return fonts.Where(f => f.IsShared).ToList();
                case EntityEnums.SetType.AllImportedFontsSet:
                    return fonts.Where(f => f.FaFontSets.Any(s => s.SetType == (long)EntityEnums.SetType.ImportFontsSet)).ToList();
                case EntityEnums.SetType.AdobeTypekitFontsSet:
                    return fonts.Where(f => f.IsTypekitFont).ToList();
                case EntityEnums.SetType.SkyFontsSet:
                    return fonts.Where(f => f.IsSkyFont).ToList();
                case EntityEnums.SetType.SmartSet:
                    return GenerateSmartSetFonts(PredicateData).ToList();
                default:
                    return fonts.Where(f => f.FaFontSets.Any(s => s.SetId == SetId)).ToList();
            }
        }

        /// <summary>
        /// The library's fonts that meet smart-set criteria, given as the XML that
        /// SmartSetsViewModel.GenerateXml writes: a SearchCriteria element whose Logical is "and"
        /// or "or", holding SearchCriterion elements with a font property (or Tags, Duplicates) as
        /// Member, a filter operator name as Operator, and a Value.
        /// </summary>
        public IEnumerable<FaFont> GenerateSmartSetFonts(string xml)
        {
            var criteria = XElement.Parse(xml);
            var all = criteria.Attribute("Logical").Value.ToLower() == "and";
            var fonts = ServiceLocator.Current.GetInstance<IFontService>().Fonts.ToList();
            return fonts.Where(font => all
                ? criteria.Elements("SearchCriterion").All(c => Matches(font, fonts, c))
                : criteria.Elements("SearchCriterion").Any(c => Matches(font, fonts, c))).ToList();
        }

        private static bool Matches(FaFont font, List<FaFont> fonts, XElement criterion)
        {
            var member = criterion.Attribute("Member").Value;
            var value = criterion.Attribute("Value").Value;
            object actual;
            switch (member)
            {
                case "Tags":
                    actual = string.Join(", ", font.FaTags.Select(t => t.Name));
                    break;
                case "Duplicates":
                    // The value names what a duplicate shares: "Font Name", "Font Name and Type" or
                    // "Font Name, Type and Version". A font that has one takes the value.
                    actual = fonts.Count(f => f.FontName == font.FontName && (value == "Font Name" || f.FontFormat == font.FontFormat) && (!value.EndsWith("Version") || f.Version == font.Version)) > 1 ? value : null;
                    break;
                default:
                    actual = typeof(FaFont).GetProperty(member).GetValue(font);
                    break;
            }

            var text = Convert.ToString(actual);
            var compare = double.TryParse(text, out var number) && double.TryParse(value, out var limit) ? number.CompareTo(limit) : string.Compare(text, value, StringComparison.OrdinalIgnoreCase);
            switch (criterion.Attribute("Operator").Value)
            {
                case "IsEqualTo": return compare == 0;
                case "IsNotEqualTo": return compare != 0;
                case "IsLessThan": return compare < 0;
                case "IsLessThanOrEqualTo": return compare <= 0;
                case "IsGreaterThan": return compare > 0;
                case "IsGreaterThanOrEqualTo": return compare >= 0;
                case "StartsWith": return text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
                case "EndsWith": return text.EndsWith(value, StringComparison.OrdinalIgnoreCase);
                case "Contains": return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                case "DoesNotContain": return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) < 0;
                case "IsContainedIn": return value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                case "IsNotContainedIn": return value.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0;
                case "IsEmpty": return text.Length == 0;
                case "IsNotEmpty": return text.Length > 0;
                case "IsNull": return actual == null;
                default: return actual != null;
            }
        }

        #endregion
    }

    #endregion
}
