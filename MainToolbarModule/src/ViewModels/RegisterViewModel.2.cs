/*
 * Backs the registration dialog: the user name and password it binds to are read from and written
 * straight into the settings service, with the password kept encrypted there by a Cipher and
 * decrypted only when read. The Register command sends the decrypted credentials to the server
 * data context for the configured server. On success it copies the server address, e-mail,
 * password and registration from the context into settings, publishes ServerChangedEvent and sets
 * DialogResult to true; any exception is shown in an alert and leaves DialogResult unchanged. The
 * other commands open a child dialog resolved from the Unity container or open a fixed web page.
 */
using Eldalor.Core.Events;
using Eldalor.Properties;
using MainToolbarModule.Views;
using Microsoft.Practices.Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MainToolbarModule.ViewModels
{
    using Eldalor.Core;
    using Eldalor.UI.Properties;

    public class RegisterViewModel : ViewModelBase
    {
        #region Private fields
        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly ISettingsService service;
        /// <summary>
        /// Shared by the Password getter and setter, so the same instance encrypts what is stored
        /// and decrypts what is read back.
        /// </summary>
        private readonly Cipher cipher = new Cipher();
        /// <summary>
        /// Null until a command sets it; true after a successful registration and false on cancel,
        /// announced through PropertyChanged so the bound view can react.
        /// </summary>
        private bool? dialogResult;
        private bool isBusy;
        private string busyContent = string.Empty;
  
        #endregion      

        #region Public Properties
        public DelegateCommand RegisterCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand AdvancedCommand { get; set; }
        public DelegateCommand LearnMoreCommand { get; set; }
        public DelegateCommand UpgradeCommand { get; set; }
        public DelegateCommand PurchaseCommand { get; set; }
        public DelegateCommand RequestTrialCommand { get; set; }
        public DelegateCommand ForgotAccountCommand { get; set; }
        public DelegateCommand ForgotPasswordCommand { get; set; }
        public bool? DialogResult
        {
            get { return this.dialogResult; }
            set
            {
                this.dialogResult = value;
                this.OnPropertyChanged(()=> this.DialogResult);
            }
        }
        /// <summary>
        /// No backing field: reads and writes go straight to the settings service, so the value
        /// lives in settings rather than in this view model.
        /// </summary>
        public string User
        {
            get { return this.service.User;  }
            set
            {
                this.service.User = value;
                this.OnPropertyChanged(()=>this.User);
            }
        }
        public string Password
        {
            // A null or empty stored value short-circuits to string.Empty, so DecryptString is
            // never called on it; otherwise the stored ciphertext is decrypted on every read.
            get { return string.IsNullOrEmpty(this.service.Password) == false? this.cipher.DecryptString(this.service.Password): string.Empty; }
            set
            {
                // Only the encrypted form is stored; the getter reverses it, so setting a value
                // and reading it back yields the original text.
                this.service.Password = this.cipher.EncryptString(value);
                this.OnPropertyChanged(()=>this.Password);
            }
        }

        public string Version
        {
            // Computed on each read from the service with a fixed label prefix; it has no setter
            // and raises no change notification.
            get { return "Version:  " + service.Version; }
        }

        public bool IsBusy
        {
            get { return this.isBusy; }
            set
            {
                this.isBusy = value;
                this.OnPropertyChanged(() => this.IsBusy);
            }
        }

        public string BusyContent
        {
            get { return this.busyContent; }
            set
            {
                this.busyContent = value;
                OnPropertyChanged(()=>this.BusyContent);
            }
        }
        #endregion

        #region Constructors
        public RegisterViewModel(IUnityContainer container, IEventAggregator eventAggregator, IRegionManager regionManager, ISettingsService service)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.service = service;
            // Each command is bound to its handler with no CanExecute predicate, so none of them
            // is ever disabled by the view model.
            this.RegisterCommand = new DelegateCommand(this.OnRegister);
            this.CancelCommand = new DelegateCommand(this.OnCancel);
            this.AdvancedCommand = new DelegateCommand(this.OnAdvanced);
            this.LearnMoreCommand = new DelegateCommand(this.OnLearnMore);
            this.UpgradeCommand = new DelegateCommand(this.OnUpgrade);
            this.PurchaseCommand = new DelegateCommand(this.OnPurchase);
            this.ForgotAccountCommand = new DelegateCommand(this.OnForgotAccount);
            this.ForgotPasswordCommand = new DelegateCommand(this.OnForgotPassword);
            this.RequestTrialCommand = new DelegateCommand(this.OnRequestTrial);
            this.IsBusy = false;
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// async void so it can serve as a DelegateCommand handler; BusyContent is set before
        /// IsBusy so the busy indicator shows the registering text from the moment it appears.
        /// </summary>
        private async void OnRegister()
        {
            this.BusyContent = Resources.Registering;
            this.IsBusy = true;
            ServerContext.ServerDataContext context = ServerContext.ServerDataContext.GetInstance(this.service.Server);
            try
            {
                // Passes the decrypted password, because it goes through the Password getter
                // rather than the stored value.
                await context.Register(this.User,this.Password);
                // Settings change only after Register completes without throwing, so a failed
                // attempt leaves the saved server, user and password as they were.
                this.service.Server = context.ServerNameOrIP;
                this.service.User = context.SoftwareRegistration.EmailAddress;
                this.service.Password = context.SoftwareRegistration.Password;
                this.service.SoftwareRegistration = context.SoftwareRegistration;
                // Subscribers to ServerChangedEvent receive the server name the context reports,
                // which is the value just written to settings.
                eventAggregator.GetEvent<ServerChangedEvent>().Publish(context.ServerNameOrIP);
                RadWindow.Alert(new DialogParameters()
                {
                    Header = Properties.Resources.FontAgentHeader,
                    Content = Resources.RegisterSuccess,
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow as ContentControl
                });
                this.DialogResult = true;
            }
            catch (Exception e)
            {
                // The exception message is shown to the user as-is; failures of any exception type
                // end here.
                RadWindow.Alert(new DialogParameters()
                {
                    Header = Properties.Resources.FontAgentHeader,
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = e.Message,
                    Owner = Application.Current.MainWindow as ContentControl
                });
            }
            // Follows the try/catch, so it runs on both the success and failure paths.
            this.IsBusy = false;
        }

        public void OnCancel()
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// ShowDialog blocks this handler until the advanced view closes; the owner is the shell if
        /// it is a ContentControl, otherwise null from the as cast.
        /// </summary>
        private void OnAdvanced()
        {
            AdvancedRegisterView view = this.container.Resolve<AdvancedRegisterView>();
            view.Owner = this.container.Resolve<IShell>() as ContentControl;
            view.ShowDialog();
        }

        /// <summary>
        /// Process.Start hands the fixed address to the system shell, which opens it with the
        /// default handler; the next four handlers do the same with other pages.
        /// </summary>
        private void OnLearnMore()
        {
            Process.Start("http://www.vendor.example/v8win/learnmore");
        }

        private void OnUpgrade()
        {
            Process.Start("http://www.vendor.example/v8win/upgrade");
        }

        private void OnPurchase()
        {
            Process.Start("http://www.vendor.example/v8win/purchase");
        }

        private void OnForgotAccount()
        {
            Process.Start("http://www.vendor.example/v8win/forgotaccount");
        }

        private void OnForgotPassword()
        {
            Process.Start("http://www.vendor.example/v8win/forgotpassword");
        }

        /// <summary>
        /// Same pattern as OnAdvanced: the trial view comes from the container and is shown modally
        /// over the shell.
        /// </summary>
        private void OnRequestTrial()
        {
            RequestTrialView view = this.container.Resolve<RequestTrialView>();
            view.Owner = this.container.Resolve<IShell>() as ContentControl;
            view.ShowDialog();
        }
        #endregion
    }
}
