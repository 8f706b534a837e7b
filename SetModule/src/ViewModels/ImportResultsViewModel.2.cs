/*
 * Holds the text and the result for the import results dialog. OK sets DialogResult to true and
 * Cancel sets it to false. ImportProgressDialogModel.ShowResults fills ImportResultsText before
 * showing the view and offers to save the report only when the view's own result comes back true.
 */
using System.Dynamic;
using System.Reflection;
using log4net;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls;

namespace SetModule.ViewModels
{
    public class ImportResultsViewModel : ViewModelBase
    {
        private readonly IEventAggregator eventAggregator;

        private readonly IRegionManager regionManager;

        private bool? dialogResult;

        /// <summary>
        /// Starts as an empty string, so bindings never see null before the text is set.
        /// </summary>
        private string importResultsText = string.Empty;

        /// <summary>
        /// Shared by all instances and named after the declaring type.
        /// </summary>
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool? DialogResult
        {
            get => dialogResult;
            set
            {
                dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        public string ImportResultsText
        {
            get => importResultsText;
            set
            {
                importResultsText = value;
                OnPropertyChanged(() => ImportResultsText);
            }
        }

        public DelegateCommand OkCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        public ImportResultsViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;

            OkCommand = new DelegateCommand(OnOk);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        private void OnOk()
        {
            DialogResult = true;
        }

        private void OnCancel()
        {
            DialogResult = false;
        }
    }
}
