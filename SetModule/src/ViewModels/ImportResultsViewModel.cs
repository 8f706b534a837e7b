/*
 * Backs the import results window. It holds the report text that ShowResults assigns before
 * showing the window, and it records the user's choice in DialogResult: true for OK, false for
 * Cancel.
 */
using Eldalor.Core.Events;
using Eldalor.Orm;
using log4net;
using CommonServiceLocator;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Reflection;
using Telerik.Windows.Controls;

namespace SetModule.ViewModels
{
    public class ImportResultsViewModel : ViewModelBase
    {
        #region fields

        private readonly IEventAggregator eventAggregator;

        private readonly IRegionManager regionManager;

        private bool? dialogResult;
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        /// <summary>
        /// ShowResults assigns the text once, before ShowDialog. It starts as an empty string.
        /// </summary>
        public string ImportResultsText
        {
            get { return importResultsText; }
            set
            {
                importResultsText = value;
                OnPropertyChanged(() => ImportResultsText);
            }
        }

        public DelegateCommand OkCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        #endregion
        
        private string importResultsText = string.Empty;

        #region constructor

        public ImportResultsViewModel(
            IRegionManager regionManager,
            IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            OkCommand = new DelegateCommand(OnOk);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        #endregion

        /// <summary>
        /// OK records true. ShowResults offers saving the report only when the window closes with a
        /// true result.
        /// </summary>
        private void OnOk()
        {
            DialogResult = true;
        }

        private void OnCancel()
        {
            DialogResult = false;
        }

        /// <summary>
        /// A single static logger is shared by every instance and named after the declaring type.
        /// </summary>
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
