/*
 * Backs the registration dialog by reading and writing the user, password and server through the
 * settings service, which keeps the password encrypted, and by exposing the commands the view
 * binds to. Registering uses the OIDC sign-in when the settings select Azure login. Otherwise it
 * calls the server context's Register with the typed user and password. On success it publishes
 * ServerChangedEvent and sets DialogResult to true so the view can close. IsBusy and BusyContent
 * surround each server call for a busy indicator, and the other commands open modal child dialogs
 * owned by the shell or pass a web address to Process.Start.
 */
using Authentication;
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Properties;
using MainToolbarModule.Properties;
using MainToolbarModule.Views;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ServerContext;
using System;
using System.Security;
using Telerik.Windows.Controls;

namespace MainToolbarModule.ViewModels
{
    public class RegisterViewModel : ViewModelBase
    {
        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly ISettingsService settingsService;
        private readonly IOidcService oidcService;
        /// <summary>
        /// Encrypts the password on its way into the settings service and decrypts it on its way
        /// out; one instance lives as long as the view model.
        /// </summary>
        private readonly Cipher cipher = new Cipher();
        /// <summary>
        /// Null until a command decides the outcome; set to true only after a successful
        /// registration and to false by Cancel.
        /// </summary>
        private bool? dialogResult;
        private bool isBusy;
        private string busyContent = string.Empty;

        public RegisterViewModel(IUnityContainer container, IEventAggregator eventAggregator,
            IRegionManager regionManager, ISettingsService settingsService, OidcService oidcService)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.settingsService = settingsService;
            this.oidcService = oidcService;

            // Each command maps to one handler; ForgotPasswordCommand runs OnResetPassword, which
            // asks the server for a reset.
            RegisterCommand = new DelegateCommand(OnRegister);
            CancelCommand = new DelegateCommand(OnCancel);
            AdvancedCommand = new DelegateCommand(OnAdvanced);
            LearnMoreCommand = new DelegateCommand(OnLearnMore);
            UpgradeCommand = new DelegateCommand(OnUpgrade);
            PurchaseCommand = new DelegateCommand(OnPurchase);
            ForgotAccountCommand = new DelegateCommand(OnForgotAccount);
            ForgotPasswordCommand = new DelegateCommand(OnResetPassword);
            RequestTrialCommand = new DelegateCommand(OnRequestTrial);
            IsBusy = false;
        }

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
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        /// <summary>
        /// No copy is kept here, so the value read is whatever the settings currently hold,
        /// including changes made outside this view model.
        /// </summary>
        public string User
        {
            get { return settingsService.User; }
            set
            {
                settingsService.User = value;
                OnPropertyChanged(() => User);
            }
        }

        /// <summary>
        /// The settings hold only cipher text: the getter decrypts it and returns an empty string
        /// when nothing is stored, and the setter encrypts what is typed, so OnRegister's empty
        /// check sees the decrypted value.
        /// </summary>
        public string Password
        {
            get
            {
                if (!string.IsNullOrEmpty(settingsService.Password))
                {
                    return cipher.DecryptString(settingsService.Password);
                }

                return string.Empty;
            }
            set
            {
                settingsService.Password = cipher.EncryptString(value);
                OnPropertyChanged(() => Password);
            }
        }

        public bool IsAzureLogin => settingsService.IsAzureLogin;

        /// <summary>
        /// The reveal button on the password box is shown always for Azure login and never
        /// otherwise.
        /// </summary>
        public ShowPasswordButtonVisibilityMode ShowPassword { get { return settingsService.IsAzureLogin ? ShowPasswordButtonVisibilityMode.Always : ShowPasswordButtonVisibilityMode.Never; } }

        /// <summary>
        /// Read from settings on each get and never announced as changed, so the view shows the
        /// value current when it binds.
        /// </summary>
        public string Version => "Version:  " + settingsService.Version;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged(() => IsBusy);
            }
        }

        public string BusyContent
        {
            get { return busyContent; }
            set
            {
                busyContent = value;
                OnPropertyChanged(() => BusyContent);
            }
        }

        /// <summary>
        /// async void, so the command returns at the first await; anything thrown inside the try is
        /// shown as an alert with the exception message.
        /// </summary>
        private async void OnRegister()
        {
            // Stays false on every path except a successful sign-in or a registration whose reply
            // is the activation code, so the success alert and DialogResult follow only those.
            var success = false;

            BusyContent = Eldalor.UI.Properties.Resources.Registering;
            IsBusy = true;

            try
            {
                // Azure login skips the user and password checks; the sign-in result alone decides
                // success.
                if (settingsService.IsAzureLogin)
                {
                    success = await oidcService.SignIn();
                    // As after an e-mail sign-in, the usage service takes the new registration.
                    if (success)
                    {
                        eventAggregator.GetEvent<ServerChangedEvent>().Publish(settingsService.Server);
                    }
                }
                else if (string.IsNullOrEmpty(User))
                {
                    // A missing user or password only shows an alert; success stays false, so the
                    // dialog stays open and IsBusy is cleared below.
                    Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters
                    {
                        Header = Resources.FontAgentHeader,
                        DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                        Content = "User is required" ,
                             Owner = System.Windows.Application.Current.MainWindow as System.Windows.Controls.ContentControl
                    });
                }
                else if (string.IsNullOrEmpty(Password))
                {
                    Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters
                    {
                        Header = Resources.FontAgentHeader,
                        DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                        Content = "Password is required",
                        Owner = System.Windows.Application.Current.MainWindow as System.Windows.Controls.ContentControl
                    });
                }
                else
                {
                    var context = ServerDataContext.GetInstance(settingsService.Server);
                    // Only this exact reply string counts as success; any other reply leaves
                    // success false and shows no alert, since nothing was thrown.
                    success = (await context.Register(User, Password) == "RETURN_CODE_SOFTWARE_ACTIVATION");

                    // These run only on success: after a refusal the context still holds the
                    // previous registration, whose user and password would replace what was typed.
                    // The server, user and password come back from the context.
                    if (success)
                    {
                        // The values are copied from the context, not from the typed fields, and
                        // are written to the settings directly, not through the User and Password
                        // setters.
                        settingsService.Server = context.ServerNameOrIP;
                        settingsService.User = context.SoftwareRegistration.EmailAddress;
                        settingsService.Password = context.SoftwareRegistration.Password;
                        settingsService.SoftwareRegistration = context.SoftwareRegistration;

                        // Publishing the context's server name tells subscribers which server
                        // accepted the registration.
                        eventAggregator.GetEvent<ServerChangedEvent>().Publish(context.ServerNameOrIP);
                    }
                }
            }
            catch (Exception ex)
            {
                Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters
                {
                    Header = Resources.FontAgentHeader,
                    DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                    Content = ex.Message,
                         Owner = System.Windows.Application.Current.MainWindow as System.Windows.Controls.ContentControl
                });
            }

            // Checked after the catch, so an exception keeps whatever success was before the
            // throw: a throw while publishing after a successful sign-in shows the error alert and
            // then the success alert.
            if (success)
            {
                Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters
                {
                    Header = Resources.FontAgentHeader,
                    Content = Eldalor.UI.Properties.Resources.RegisterSuccess,
                    DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                        Owner = System.Windows.Application.Current.MainWindow as System.Windows.Controls.ContentControl
                });

                DialogResult = success;
            }

            // Cleared on every path that reaches here, including validation failures and caught
            // exceptions.
            IsBusy = false;
        }

        /// <summary>
        /// Asks the server to reset the password of the current User, then opens the reset dialog
        /// with a message naming that user.
        /// </summary>
        private async void OnResetPassword()
        {
            BusyContent = Eldalor.UI.Properties.Resources.PasswordReset;
            IsBusy = true;

            try
            {
                var context = ServerDataContext.GetInstance(settingsService.Server);

                await context.ResetPassword(User);

                // Cleared before the modal ShowDialog, which blocks until the dialog closes, so
                // the busy indicator is not left up behind it.
                IsBusy = false;

                var view = container.Resolve<ResetPasswordView>();
                // The view's DataContext is expected to be a ResetPasswordViewModel; the warning
                // text is set before ShowDialog so it is in place when the dialog opens.
                var viewModel = view.DataContext as ResetPasswordViewModel;
                viewModel.WarningText = "An email from cloud.service.example has been sent to " + User + " ";
                view.Owner = container.Resolve<IShell>() as System.Windows.Controls.ContentControl;
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                // Each branch clears the busy flag on its own because the success branch has to do
                // it before its modal dialog.
                IsBusy = false;
                RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters
                {
                    Header = Resources.FontAgentHeader,
                    DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                    Content = ex.Message,
                    Owner = System.Windows.Application.Current.MainWindow as System.Windows.Controls.ContentControl
                });
            }
        }

        /// <summary>
        /// False tells the view to close without a registration.
        /// </summary>
        public void OnCancel()
        {
            DialogResult = false;
        }

        /// <summary>
        /// Opens AdvancedRegisterView modally with the shell as owner and blocks until it closes.
        /// </summary>
        private void OnAdvanced()
        {
            var view = container.Resolve<AdvancedRegisterView>();
            view.Owner = container.Resolve<IShell>() as System.Windows.Controls.ContentControl;
            view.ShowDialog();
        }

        /// <summary>
        /// Each link handler passes a fixed address to Process.Start and returns without waiting.
        /// </summary>
        private void OnLearnMore()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/v8win/learnmore");
        }

        private void OnUpgrade()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/v8win/upgrade");
        }

        private void OnPurchase()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/v8win/purchase");
        }

        private void OnForgotAccount()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/v8win/forgotaccount");
        }

        private void OnForgotPassword()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/v8win/forgotpassword");
        }

        /// <summary>
        /// Opens RequestTrialView modally with the shell as owner; the trial form runs inside that
        /// dialog.
        /// </summary>
        private void OnRequestTrial()
        {
            var view = container.Resolve<RequestTrialView>();
            view.Owner = container.Resolve<IShell>() as System.Windows.Controls.ContentControl;
            view.ShowDialog();
        }
    }
}
