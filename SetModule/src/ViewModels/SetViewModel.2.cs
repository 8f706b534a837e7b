/*
 * Holds the set shown in one pane and whether that pane is selected, driven entirely by aggregator
 * events. A set selection change only replaces Set. A request to show set info replaces Set and
 * also selects the pane. A font activation change refreshes the current set's count. A pane
 * selection request selects the pane only when its PaneType matches this view model's own.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Reflection;
using Telerik.Windows.Controls;
using Eldalor.Core.Extensions;
using log4net;
using Eldalor.Core.Enums;

namespace SetModule.ViewModels
{
    public class SetViewModel : ViewModelBase
    {
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// One static logger shared by every instance, named after the declaring type.
        /// </summary>
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private FaFontSet set;

        public FaFontSet Set
        {
            get { return set; }
            set
            {
                // Reference comparison, so assigning the same set instance raises no notification.
                if (set != value)
                {
                    set = value;
                    OnPropertyChanged(() => Set);
                }
            }
        }

        private bool isPaneSelected;

        public bool IsPaneSelected
        {
            get { return isPaneSelected; }
            set
            {
                if(isPaneSelected != value)
                {
                    isPaneSelected = value;
                    OnPropertyChanged(() => IsPaneSelected);
                }
            }
        }

        /// <summary>
        /// Compared against each SelectPaneEvent payload to decide whether this view model reacts.
        /// Subclasses can change it.
        /// </summary>
        protected PaneType PaneType { get; set; }

        public SetViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;

            eventAggregator.GetEvent<SetSelectionChangedEvent>().Subscribe(OnSetSelectionChanged);
            eventAggregator.GetEvent<ShowSetInfoEvent>().Subscribe(OnShowSetInfo);
            eventAggregator.GetEvent<FontActivatedEvent>().Subscribe(OnFontActivation);
            // Delivered on the UI thread and held by a weak reference, since
            // keepSubscriberReferenceAlive is false. The filter lambda reads PaneType when each
            // event is published, not at subscription.
            eventAggregator.GetEvent<SelectPaneEvent>().Subscribe(OnSelectPane,
                ThreadOption.UIThread, false, e => e == PaneType);
            // Set after subscribing, which works because the filter reads the property lazily.
            // With this default, only SelectPaneEvent payloads equal to PaneType.System select the
            // pane.
            PaneType = PaneType.System;
        }

        /// <summary>
        /// Any activation change refreshes the count of the shown set, once one has been assigned.
        /// </summary>
        protected virtual void OnFontActivation(IList<FaFont> fonts)
        {
            Set?.RefreshCount();
        }

        private void OnSetSelectionChanged(FaFontSet set)
        {
            Set = set;
        }

        /// <summary>
        /// Unlike a plain selection change, showing set info also brings this pane forward.
        /// </summary>
        private void OnShowSetInfo(FaFontSet set)
        {
            Set = set;
            IsPaneSelected = true;
        }

        /// <summary>
        /// The payload already passed the PaneType filter, so it is not checked again here.
        /// </summary>
        private void OnSelectPane(PaneType type)
        {
            IsPaneSelected = true;
        }
    }
}
