/*
 * Holds the set shown in the set properties pane and whether that pane is selected. It follows
 * event traffic: a set selection or a ShowSetInfoEvent replaces Set, and ShowSetInfoEvent also
 * selects the pane. A SelectPaneEvent selects the pane only when its payload matches PaneType.
 * Nothing here sets IsPaneSelected back to false.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using log4net;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Reflection;
using Telerik.Windows.Controls;
using static Eldalor.Core.Enums;
using Eldalor.Orm;

namespace SetModule.ViewModels
{
    public class SetViewModel : ViewModelBase
    {
        private readonly IEventAggregator eventAggregator;
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Fields
        private FaFontSet set;
        private bool isPaneSelected;
        #endregion

        #region Properties
        public FaFontSet Set
        {
            get { return set; }
            // Notification fires only when the reference changes, so re-selecting the same set
            // instance raises nothing.
            set { if (set != value) { set = value; OnPropertyChanged(()=> Set); } }
        }

        public bool IsPaneSelected
        {
            get { return isPaneSelected; }
            set { if (isPaneSelected != value) { isPaneSelected = value; OnPropertyChanged(() => IsPaneSelected); } }
        }

        protected PaneType PaneType { get; set; }
        #endregion

        #region Constructors
        public SetViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.eventAggregator.GetEvent<SetSelectionChangedEvent>().Subscribe( OnSetSelectionChanged );
            eventAggregator.GetEvent<ShowSetInfoEvent>().Subscribe(OnShowSetInfo);
            eventAggregator.GetEvent<FontActivatedEvent>().Subscribe(OnFontActivation);

            // The filter reads PaneType each time an event is published, not when subscribing.
            // Because of that, assigning PaneType after this line, or in a derived class, still
            // takes effect. The handler runs on the UI thread, and passing false means the
            // subscription keeps no strong reference to this view model.
            eventAggregator.GetEvent<SelectPaneEvent>().Subscribe(OnSelectPane,
                ThreadOption.UIThread, false, (PaneType e) => { return e == PaneType; });
            PaneType = PaneType.SetProperties;
        }
        #endregion

        #region Methods
        protected virtual void OnFontActivation(IList<FaFont> fonts)
        {
            // The count is refreshed on every activation event, whichever fonts it carries, once a
            // collection has been selected.
            Set?.RefreshCount();
        }

        private void OnSetSelectionChanged(FaFontSet set)
        {
            Set = set;
        }

        private void OnShowSetInfo(FaFontSet set)
        {
            Set = set;
            IsPaneSelected = true;
        }

        private void OnSelectPane(PaneType type)
        {
            IsPaneSelected = true;
        }
        #endregion
    }
}
