/*
 * Drives the set list panel: the expanded state of four groups of sets, whether system fonts are
 * hidden, and a search box. Searching and creating sets are not handled here. The commands publish
 * events, SearchSetsEvent with the filter text and NewSetEvent with a set type, for other code to
 * act on. The view model also listens for ExpandSetsEvent, which opens or closes all four groups
 * together, and for HideSystemFontsEvent.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using log4net;
using Prism.Commands;
using Prism.Events;
using System;
using System.Reflection;
using System.Windows;
using CommonServiceLocator;
using Unity;
using Prism.Regions;
using Telerik.Windows.Controls;
using Utilities;

namespace SetModule.ViewModels
{
    public class SetListViewModel : ViewModelBase
    {
        #region Fields
        protected readonly IEventAggregator eventAggregator;
        protected readonly IRegionManager regionManager;
        protected readonly IUnityContainer container;

        /// <summary>
        /// GetCurrentMethod runs inside this class's constructor, so the logger is named after
        /// SetListViewModel even when a derived class is created.
        /// </summary>
        protected ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// All four groups start expanded.
        /// </summary>
        private bool isImportHistorySetsExpanded = true;
        private bool isSystemSetsExpanded = true;
        private bool isSmartSetsExpanded = true;
        private bool isMySetsExpanded = true;
        /// <summary>
        /// System fonts start hidden.
        /// </summary>
        private bool hideSystemFonts = true;
        private string filterText = string.Empty;
        protected bool hasSearchText;
        protected bool isSearching;
        #endregion

        #region Commands
        public DelegateCommand ImportFontsCommand { get; private set; }
        public DelegateCommand AddSmartSetCommand { get; private set; }
        public DelegateCommand AddMySetCommand { get; private set; }
        public DelegateCommand DoSearchCommand { get; private set; }
        public DelegateCommand CancelSearchCommand { get; private set; }
        #endregion

        #region Properties
        public bool IsImportHistorySetsExpanded
        {
            get { return isImportHistorySetsExpanded; }
            set { isImportHistorySetsExpanded = value; OnPropertyChanged(() => IsImportHistorySetsExpanded); }
        }

        public bool IsSystemSetsExpanded
        {
            get { return isSystemSetsExpanded; }
            set { isSystemSetsExpanded = value; OnPropertyChanged(() => IsSystemSetsExpanded); }
        }

        public bool IsSmartSetsExpanded
        {
            get { return isSmartSetsExpanded; }
            set { isSmartSetsExpanded = value; OnPropertyChanged(() => IsSmartSetsExpanded); }
        }

        public bool IsMySetsExpanded
        {
            get { return isMySetsExpanded; }
            set { isMySetsExpanded = value; OnPropertyChanged(() => IsMySetsExpanded); }
        }

        public bool HideSystemFonts
        {
            get { return hideSystemFonts; }
            // Change notification is raised only when the value actually changes, so repeated
            // HideSystemFontsEvent payloads cause no extra updates.
            set { if (hideSystemFonts != value) { hideSystemFonts = value; OnPropertyChanged(() => HideSystemFonts); } }
        }

        public string FilterText
        {
            get { return filterText; }
            // HasSearchText is derived on every assignment. For example, "ab" gives true, while ""
            // or null give false.
            set
            {
                filterText = value;
                HasSearchText = !string.IsNullOrEmpty(filterText);
                OnPropertyChanged(() => FilterText);
            }
        }

        public bool HasSearchText
        {
            get { return hasSearchText; }
            set { hasSearchText = value; OnPropertyChanged(() => HasSearchText); }
        }

        public bool IsSearching
        {
            get { return isSearching; }
            set { isSearching = value; OnPropertyChanged(() => IsSearching); }
        }

        public DataTemplate IconTemplate { get; set; }
        #endregion

        #region Constructors
        public SetListViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            ImportFontsCommand = new DelegateCommand(OnImportFonts);
            AddSmartSetCommand = new DelegateCommand(OnAddSmartSet);
            AddMySetCommand = new DelegateCommand(OnAddMySet);
            DoSearchCommand = new DelegateCommand(OnDoSearch);
            CancelSearchCommand = new DelegateCommand(OnCancelSearch);

            this.eventAggregator.GetEvent<ExpandSetsEvent>().Subscribe(OnExpandAllSets);
            eventAggregator.GetEvent<HideSystemFontsEvent>().Subscribe(OnHideSystemFonts);
        }
        #endregion

        #region Methods
        /// <summary>
        /// A search runs only when the box holds text. Pressing search on an empty box does
        /// nothing, and IsSearching stays as it was.
        /// </summary>
        private void OnDoSearch()
        {
            if (HasSearchText)
            {
                IsSearching = true;
                eventAggregator.GetEvent<SearchSetsEvent>().Publish(FilterText);
            }
        }

        /// <summary>
        /// Clearing FilterText also sets HasSearchText to false through its setter. The empty
        /// string is then published so that subscribers can drop their filter.
        /// </summary>
        protected void OnCancelSearch()
        {
            FilterText = string.Empty;

            IsSearching = false;
            eventAggregator.GetEvent<SearchSetsEvent>().Publish(FilterText);
        }

        private void OnHideSystemFonts(bool hide)
        {
            HideSystemFonts = hide;
        }


        protected void OnImportFonts()
        {
        }

        protected void OnAddMySet()
        {
            // The set type is sent as a uint. Subscribers read it to decide whether to create a
            // regular set or a smart set.
            eventAggregator.GetEvent<NewSetEvent>().Publish((uint)Eldalor.Orm.EntityEnums.SetType.MyFontSet);
        }

        protected void OnAddSmartSet()
        {
            eventAggregator.GetEvent<NewSetEvent>().Publish((uint)Eldalor.Orm.EntityEnums.SetType.SmartSet);
        }

        /// <summary>
        /// One event sets all four groups to the same value. Any group the user opened or closed by
        /// hand is overwritten.
        /// </summary>
        private void OnExpandAllSets(bool expand)
        {
            IsImportHistorySetsExpanded = expand;
            IsSystemSetsExpanded = expand;
            IsSmartSetsExpanded = expand;
            IsMySetsExpanded = expand;
        }
        #endregion
    }
}
