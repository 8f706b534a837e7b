/*
 * Holds the state of the set list panel: four expand flags for the import-history, system, smart
 * and my-set groups, a hide-system-fonts flag, and commands to create sets. The flags start true
 * and change through property setters that raise notifications. ExpandSetsEvent drives all four
 * expand flags together, and HideSystemFontsEvent drives the hide flag. The add commands publish
 * NewSetEvent with the requested set type, so whichever subscriber handles that event creates the
 * set.
 */
using System;
using System.Reflection;
using Prism.Commands;
using Prism.Events;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Microsoft.Practices.Unity;
using Prism.Regions;
using Telerik.Windows.Controls;
using System.Windows;
using log4net;

namespace SetModule.ViewModels
{
    public class SetListViewModel : ViewModelBase
    {
        protected readonly IEventAggregator eventAggregator;
        protected readonly IRegionManager regionManager;
        protected readonly IUnityContainer container;
        /// <summary>
        /// Logger named after the declaring type, found through reflection so the declaration needs
        /// no type name.
        /// </summary>
        protected ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DelegateCommand ImportFontsCommand { get; private set; }
        public DelegateCommand AddSmartSetCommand { get; private set; }
        public DelegateCommand AddMySetCommand { get; private set; }

        /// <summary>
        /// Each group starts expanded until the user or an ExpandSetsEvent changes it.
        /// </summary>
        private bool isImportHistorySetsExpanded = true;
        public bool IsImportHistorySetsExpanded
        {
            get { return isImportHistorySetsExpanded; }
            set
            {
                isImportHistorySetsExpanded = value;
                OnPropertyChanged(() => IsImportHistorySetsExpanded);
            }
        }

        private bool isSystemSetsExpanded = true;
        public bool IsSystemSetsExpanded
        {
            get { return isSystemSetsExpanded; }
            set
            {
                isSystemSetsExpanded = value;
                OnPropertyChanged(() => IsSystemSetsExpanded);
            }
        }

        private bool isSmartSetsExpanded = true;
        public bool IsSmartSetsExpanded
        {
            get { return isSmartSetsExpanded; }
            set
            {
                isSmartSetsExpanded = value;
                OnPropertyChanged(() => IsSmartSetsExpanded);
            }
        }

        private bool isMySetsExpanded = true;
        public bool IsMySetsExpanded
        {
            get { return isMySetsExpanded; }
            set
            {
                isMySetsExpanded = value;
                OnPropertyChanged(() => IsMySetsExpanded);
            }
        }

        /// <summary>
        /// System fonts start hidden.
        /// </summary>
        private bool hideSystemFonts = true;
        public bool HideSystemFonts
        {
            get { return hideSystemFonts; }
            set
            {
                // Assigning the current value does nothing, so repeated HideSystemFontsEvent
                // publishes raise no extra notifications.
                if (hideSystemFonts != value)
                {
                    hideSystemFonts = value;
                    OnPropertyChanged(() => HideSystemFonts);
                }
            }
        }

        public DataTemplate IconTemplate { get; set; }

        public SetListViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.container = container;
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;

            ImportFontsCommand = new DelegateCommand(OnImportFonts);
            AddSmartSetCommand = new DelegateCommand(OnAddSmartSet);
            AddMySetCommand = new DelegateCommand(OnAddMySet);
            // Both subscriptions use the event aggregator's default options.
            this.eventAggregator.GetEvent<ExpandSetsEvent>().Subscribe(OnExpandAllSets);
            eventAggregator.GetEvent<HideSystemFontsEvent>().Subscribe(OnHideSystemFonts);
        }

        /// <summary>
        /// Routes the event through the property so the equality check and notification apply.
        /// </summary>
        private void OnHideSystemFonts(bool hide)
        {
            HideSystemFonts = hide;
        }

        protected void OnImportFonts()
        {
        }

        protected void OnAddMySet()
        {
            // The set type is passed as its numeric value cast to uint. A subscriber tells a plain
            // set from a smart one by this value.
            eventAggregator.GetEvent<NewSetEvent>().Publish((uint)EntityEnums.SetType.SetMy);
        }

        protected void OnAddSmartSet()
        {
            eventAggregator.GetEvent<NewSetEvent>().Publish((uint)EntityEnums.SetType.SetDynamic);
        }

        /// <summary>
        /// Sets all four group flags to the same value. Each assignment raises its own notification
        /// even when the value is unchanged.
        /// </summary>
        private void OnExpandAllSets(bool expand)
        {
            IsImportHistorySetsExpanded = expand;
            IsSystemSetsExpanded = expand;
            IsSmartSetsExpanded = expand;
            IsMySetsExpanded = expand;
        }
    }
}
