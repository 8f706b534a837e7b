/*
 * Backs a dialog that asks whether to deactivate fonts from a set. The caller supplies Set and
 * fills Fonts and SelectedFonts before the dialog is shown. Leaving the fonts active and
 * deactivating both end by setting DialogResult to true. Deactivating removes the chosen fonts
 * from the folder, marks them inactive, and drops them from Set. It then publishes
 * FontActivatedEvent with those fonts, so other views can update their counts.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Prism.Commands;
using Prism.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Pipes;
using System.Linq;
using Telerik.Windows.Controls;

namespace SetModule.ViewModels
{
    public class PluginDeactivateViewModel : ViewModelBase
    {
        private ObservableCollection<FaFont> fonts = new ObservableCollection<FaFont>();
        private ObservableCollection<FaFont> selectedFonts = new ObservableCollection<FaFont>();
        private bool? dialogResult;

        protected readonly IEventAggregator eventAggregator;
        protected readonly ISettingsService service;

        public DelegateCommand LeaveActiveCommand { get; private set; }
        public DelegateCommand DeactivateCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand DonotShowCommand { get; private set; }

        public FaFontSet Set { get; set; }
        public NamedPipeServerStream Server { get; set; }

        /// <summary>
        /// DialogResult is the only property here that raises change notification. The view can
        /// watch it to close the dialog.
        /// </summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set { dialogResult = value; OnPropertyChanged(() => DialogResult); }
        }

        /// <summary>
        /// Unlike DialogResult, this setter and the one for SelectedFonts raise no change
        /// notification.
        /// </summary>
        public ObservableCollection<FaFont> Fonts
        {
            get { return fonts; }
            set { fonts = value; }
        }

        public ObservableCollection<FaFont> SelectedFonts
        {
            get { return selectedFonts; }
            set { selectedFonts = value; }
        }

        public PluginDeactivateViewModel(IEventAggregator eventAggregator, ISettingsService service)
        {
            this.eventAggregator = eventAggregator;
            this.service = service;

            LeaveActiveCommand = new DelegateCommand(OnLeaveActive);
            DeactivateCommand = new DelegateCommand(OnDeactivate);
        }

        private void OnLeaveActive()
        {
            DialogResult = true;
        }

        private void OnDeactivate()
        {
            // The selection is copied first, so the loop and the published event work on a fixed
            // list. Later changes to SelectedFonts do not affect them.
            var fontsToDeactivate = SelectedFonts.ToList();
            // With an empty selection, nothing is deactivated and no event is published, but the
            // dialog still closes with DialogResult true.
            if (fontsToDeactivate.Any())
            {
                // The files are deactivated in the configured fonts folder before the entities are
                // changed, and Set must already be assigned at this point.
                FontUtilities.DeactivateFonts(fontsToDeactivate, service.FontsFolder);
                fontsToDeactivate.ForEach(f =>
                {
                    f.IsActive = false;
                    Set.FaFonts.Remove(f);
                });
                Set.RefreshCount();
                // FontActivatedEvent carries deactivations as well, with each font's IsActive
                // already set to false.
                eventAggregator.GetEvent<FontActivatedEvent>().Publish(fontsToDeactivate);
            }

            DialogResult = true;
        }
    }
}
