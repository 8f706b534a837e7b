/*
 * Holds the message shown by the password-reset dialog and closes it: the opener sets WarningText
 * before ShowDialog, and OK sets DialogResult to true.
 */
using Eldalor.Properties;
using MainToolbarModule.Properties;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ServerContext;
using System.Windows;
using Telerik.Windows.Controls;

namespace MainToolbarModule.ViewModels
{
    public class ResetPasswordViewModel : ViewModelBase
    {
        private readonly ISettingsService service;
        private bool? dialogResult;
        private string warningText;

        public ResetPasswordViewModel()
        {
            OkCommand = new DelegateCommand(OnOk);
        }

        public DelegateCommand OkCommand { get; set; }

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
        /// Raises a change notification, so text set after the dialog opens still reaches the view.
        /// </summary>
        public string WarningText
        {
            get { return warningText; }
            set
            {
                warningText = value;
                OnPropertyChanged(() => WarningText);
            }
        }

        /// <summary>
        /// True is the only result this view model produces; it has no cancel command.
        /// </summary>
        public void OnOk()
        {
            DialogResult = true;
        }
    }
}
