/*
 * Backs a dialog where the user either deactivates fonts chosen from a set or leaves them active.
 * Both choices set DialogResult to true. Deactivating deactivates the selected fonts in the
 * settings' fonts folder and marks each one inactive. It also removes them from Set, refreshes the
 * set's count and publishes the list on FontActivatedEvent so other views can update.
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
        protected readonly IEventAggregator eventAggregator;
        protected readonly ISettingsService service;
        private bool? dialogResult = null;

        public DelegateCommand LeaveActiveCommand { get; private set; }
        public DelegateCommand DeactiveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand DonotShowCommand { get; private set; }
        public FaFontSet Set { get; set; }
        public NamedPipeServerStream Server { get; set; }

        /// <summary>
        /// Raises change notification on every assignment so a bound view can react when a command
        /// sets it.
        /// </summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        private ObservableCollection<FaFont> fonts = new ObservableCollection<FaFont>();
        public ObservableCollection<FaFont> Fonts
        {
            get { return fonts; }
            set { fonts = value; }
        }

        private ObservableCollection<FaFont> selectedFonts = new ObservableCollection<FaFont>();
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
            DeactiveCommand = new DelegateCommand(OnDeactivate);
        }

        private void OnLeaveActive()
        {
            DialogResult = true;
        }

        /// <summary>
        /// Set must be assigned before this runs, because the selected fonts are removed from it.
        /// </summary>
        private void OnDeactivate()
        {
            // Takes a snapshot of the selection so that the loop and the published list do not
            // depend on SelectedFonts changing afterwards.
            List<FaFont> fonts = SelectedFonts.ToList();
            // With no selection nothing is deactivated or published, but the dialog still closes
            // below.
            if (fonts.Any())
            {
                // The fonts are deactivated in the fonts folder first, and only then are the
                // entities flagged and detached from the set.
                FontUtilities.DeactivateFonts(fonts, service.FontsFolder);
                fonts.ForEach(f =>
                {
                    f.IsActive = false;
                    Set.FaFonts.Remove(f);
                });
                Set.RefreshCount();
                // Subscribers such as SetViewModel.OnFontActivation receive this list and refresh
                // their own set counts.
                eventAggregator.GetEvent<FontActivatedEvent>().Publish(fonts);
            }
            DialogResult = true;
        }
    }
}
