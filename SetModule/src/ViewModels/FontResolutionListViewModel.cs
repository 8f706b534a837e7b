/*
 * Backs the dialog that lets the user choose among several fonts found for one requested name. The
 * caller assigns DuplicateFonts. The choices live on each FaFont's own IsChecked flag, not in this
 * class. OkCommand and CancelCommand set DialogResult to true or false, raising a change
 * notification the view can react to.
 */
using Eldalor.Orm;
using Prism.Commands;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace SetModule.ViewModels
{
    public class FontResolutionListViewModel : ViewModelBase
    {
        ObservableCollection<DuplicateFont> duplicatedFonts = new ObservableCollection<DuplicateFont>();

        ObservableCollection<FaFont> selectedFonts = new ObservableCollection<FaFont>();

        public DelegateCommand OkCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Stays null until one of the commands runs.
        /// </summary>
        private bool? dialogResult;

        protected readonly IEventAggregator eventAggregator;

        public bool? DialogResult
        {
            get
            {
                return this.dialogResult;
            }
            set
            {
                this.dialogResult = value;
                // The lambda form of OnPropertyChanged takes the property name from the
                // expression, so the notified name stays in step with the property.
                this.OnPropertyChanged(() => this.DialogResult);
            }
        }

        public ObservableCollection<DuplicateFont> DuplicateFonts
        {
            get
            {
                return this.duplicatedFonts;
            }
            set
            {
                this.duplicatedFonts = value;
                this.OnPropertyChanged(() => this.DuplicateFonts);
            }
        }

        public ObservableCollection<FaFont> SelectedFonts
        {
            get
            {
                return this.selectedFonts;
            }
            set
            {
                this.selectedFonts = value;
            }
        }


        public FontResolutionListViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.OkCommand = new DelegateCommand(OnOk);
            this.CancelCommand = new DelegateCommand(OnCancel);
        }

        void OnCancel()
        {
            this.DialogResult = false;
        }

        void OnOk()
        {
            this.DialogResult = true;
        }
    }
}
