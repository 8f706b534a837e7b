/*
 * Holds the criteria of a font search and runs it. Assigning Set parses the set's stored predicate
 * XML into LogicalOperator and a list of typed FilterDescriptors, then searches at once; with no
 * set, it seeds one blank font-name criterion instead. A search turns the current operator and
 * descriptors back into XML through SmartSetsViewModel.GenerateXml. It then replaces Fonts with
 * the fonts that FaFontSet returns for that XML. FontSearchView keeps FilterDescriptors and
 * LogicalOperator in step with its filter control, so the XML follows the rows on screen.
 */
using Eldalor.Orm;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SetModule.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace SourceModule.ViewModels
{
    public class FontSearchViewModel : ViewModelBase
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;

        private FilterCompositionLogicalOperator logicalOperator;

        private string logicalOperatorText;
        private string setName = string.Empty;

        private FaFontSet set;
        private ObservableCollection<FaFont> fonts;
        private ObservableCollection<FilterDescriptor> filterDescriptors = new ObservableCollection<FilterDescriptor>();
        
        public FontSearchViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;

            this.SearchCommand = new DelegateCommand(OnSearch);
        }

        public FilterCompositionLogicalOperator LogicalOperator
        {
            get { return this.logicalOperator; }
            set
            {
                this.logicalOperator = value;
                // The getter below also derives its text from logicalOperator, so this assignment
                // mainly raises the change notification for the label.
                LogicalOperatorText = logicalOperator == FilterCompositionLogicalOperator.Or ? "Match Any" : "Match All";
                this.OnPropertyChanged(() => this.LogicalOperator);
            }
        }

        public string LogicalOperatorText
        {
            get
            {
                return this.logicalOperator == FilterCompositionLogicalOperator.And ? "Match All" : "Match Any";
            }
            set
            {
                this.logicalOperatorText = value;
                this.OnPropertyChanged(() => this.LogicalOperatorText);
            }
        }

        #region Properties

        public string SetName
        {
            get
            {
                return setName;
            }
            set
            {
                if (value != setName)
                {
                    setName = value;
                    this.OnPropertyChanged(() => this.SetName);
                }
            }
        }


        public FaFontSet Set
        {
            get { return this.set; }
            set
            {
                // Load runs before the change notification, so the criteria and Fonts are already
                // filled when listeners learn that Set changed.
                this.set = value;
                Load();
                this.OnPropertyChanged(() => this.Set);
            }
        }

        public ObservableCollection<FaFont> Fonts
        {
            get { return this.fonts; }
            set
            {
                this.fonts = value;
                this.OnPropertyChanged(() => this.Fonts);
            }
        }

        public ObservableCollection<FilterDescriptor> FilterDescriptors
        {
            get { return this.filterDescriptors; }
            set
            {
                this.filterDescriptors = value;
                this.OnPropertyChanged(() => this.FilterDescriptors);
            }
        }
        #endregion
        #region Commands

        public DelegateCommand SearchCommand { get; private set; }
        #endregion

        #region Methods
        private void OnSearch()
        {
            // The search XML is rebuilt from the current rows on every call, so edits made in the
            // view since the last search are included.
            var xml = SetModule.ViewModels.SmartSetsViewModel.GenerateXml(this.LogicalOperator, this.FilterDescriptors);
            Fonts = new ObservableCollection<FaFont>(new FaFontSet().GenerateSmartSetFonts(xml));
        }

        void Load()
        {
            if (Set != null)
            {
                // PredicateData must hold a SearchCriteria element with a Logical attribute, and
                // SearchCriterion elements carrying Member, Operator and Value. First throws
                // InvalidOperationException when SearchCriteria is absent, and .Value on a missing
                // attribute throws NullReferenceException.
                var doc = XDocument.Parse(this.set.PredicateData);
                var criteria = doc.Descendants("SearchCriterion").Select(
                 s =>
                 {

                     return s;
                 });

                var searchCriteria = doc.Descendants("SearchCriteria").First();
                var operatorText = searchCriteria.Attribute("Logical").Value;

                // Only "and", in any letter case, yields And; every other text, for example "OR"
                // or "any", yields Or.
                this.LogicalOperator = operatorText.ToString().ToLower() == "and" ? FilterCompositionLogicalOperator.And : FilterCompositionLogicalOperator.Or;

                foreach (var item in criteria)
                {
                    var member = item.Attribute("Member").Value;
                    var operatorValue = item.Attribute("Operator").Value;
                    var value = item.Attribute("Value").Value;

                    // Fix: EF is not able to convert the FontType enum type.
                    if (member == "FontFormat")
                    {
                        // The value is swapped for its display text from FaFont.FontTypes, the
                        // same texts FontSearchView offers in its font type combo box.
                        member = "FontFormatText";

                        // Sets should contain Display name instead of Enum names e.g. Font Name and Font Name and Type
                        value = FaFont.FontTypes[value];
                    }

                    // The stored operator is an enum member name, so "Contains" becomes
                    // FilterOperator.Contains. Enum.Parse is case-sensitive here and throws
                    // ArgumentException on an unknown name.
                    var op = (FilterOperator)Enum.Parse(typeof(FilterOperator), operatorValue);
                    // An Active criterion saved with an empty value means false, which also keeps
                    // bool.Parse below from throwing FormatException.
                    if (member.ToLower() == "active" && string.IsNullOrEmpty(value))
                    {
                        value = "false";
                    }
                    // Values are typed to suit their property: Rating becomes a double (Value "4"
                    // gives 4.0), Active becomes a bool, and every other member stays a string.
                    if (member.ToLower() == "rating")
                    {
                        FilterDescriptors.Add(new FilterDescriptor() { Member = member, Operator = op, Value = double.Parse(value) });
                    }
                    else if (member.ToLower() == "active")
                    {
                        FilterDescriptors.Add(new FilterDescriptor() { Member = member, Operator = op, Value = bool.Parse(value) });
                    }
                    else
                    {
                        FilterDescriptors.Add(new FilterDescriptor() { Member = member, Operator = op, Value = value });
                    }
                }

                // Searching right after loading fills Fonts with the set's matching fonts without
                // waiting for SearchCommand.
                OnSearch();
            }
            else
            {
                // With no set to edit, one FontName Contains row with an empty value gives the
                // user a criterion to fill in.
                FilterDescriptors.Add(new FilterDescriptor() { Member = "FontName", Operator = FilterOperator.Contains, Value = string.Empty });
            }
        }

        #endregion

        protected static log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
