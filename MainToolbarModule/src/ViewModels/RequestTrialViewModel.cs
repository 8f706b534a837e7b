/*
 * Backs the trial-request form, where FirstName, LastName and Email are checked against their data
 * annotations each time they are set and the IDataErrorInfo members report missing values to the
 * view. Per-field changed flags keep the indexer silent until the user edits a field or presses
 * the request button, so an untouched form opens without errors. Submitting turns all flags on and
 * raises the three property changes again so bindings re-query the indexer. Only when Error is
 * null does it call the server context's RequestTrial, then it shows the outcome in an alert and
 * sets DialogResult to true.
 */
using Eldalor.Core.Events;
using Eldalor.Properties;
using MainToolbarModule.Properties;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ServerContext;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MainToolbarModule.ViewModels
{
    public class RequestTrialViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly ISettingsService service;
        private bool isBusy;
        private bool? dialogResult;
        private string busyContent = string.Empty;
        private string company;
        private string firstName;
        private string middleName;
        private string lastName;
        private string email;

        public RequestTrialViewModel(IUnityContainer container, IEventAggregator eventAggregator,
            IRegionManager regionManager, ISettingsService service)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.service = service;

            RequestTrialCommand = new DelegateCommand(OnRequestTrial);
            CancelCommand = new DelegateCommand(OnCancel);
            IsBusy = false;
        }

        public DelegateCommand RequestTrialCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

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

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        public string Company
        {
            get { return company; }
            set
            {
                company = value;
                OnPropertyChanged(() => Company);
            }
        }

        /// <summary>
        /// Set by the FirstName setter after a value passes validation, or by OnRequestTrial; until
        /// then ValidateFirstName reports nothing.
        /// </summary>
        bool firstNameChanged = false;

        /// <summary>
        /// Validator.ValidateProperty throws a ValidationException when a value fails these
        /// attributes, before the field or flag changes. The empty string fails Required. The
        /// pattern needs an upper-case first letter and a letter at the end, so "Mary-Jo" passes
        /// while "anne" and the single letter "A" do not.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"\b^[A-Z][a-zA-Z '&-]*[A-Za-z]$\b", ErrorMessage = "First Name is required!")]
        public string FirstName
        {
            get { return firstName; }
            set
            {
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "FirstName" });
                firstNameChanged = true;
                firstName = value;
                OnPropertyChanged(() => FirstName);
            }
        }

        public string MiddleName
        {
            get { return middleName; }
            set
            {
                middleName = value;
                OnPropertyChanged(() => MiddleName);
            }
        }

        bool lastNameChanged = false;

        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"\b^[A-Z][a-zA-Z '&-]*[A-Za-z]$\b", ErrorMessage = "Last Name is required!")]
        public string LastName
        {
            get { return lastName; }
            set
            {
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "LastName" });
                lastNameChanged = true;
                lastName = value;
                OnPropertyChanged(() => LastName);
            }
        }

        bool emailChanged = false;

        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$", ErrorMessage = "Invalid E-mail !")]
        public string Email
        {
            get { return email; }
            set
            {
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "Email" });
                emailChanged = true;
                email = value;
                OnPropertyChanged(() => Email);
            }
        }

        /// <summary>
        /// Checks the three required fields in order and returns the message for the first one that
        /// is empty, or null when all have values; OnRequestTrial gates on it regardless of the
        /// changed flags, and Company and MiddleName are never checked.
        /// </summary>
        public string Error
        {
            get
            {
                if (string.IsNullOrEmpty(firstName))
                {
                    return "First name is required!";
                }

                if (string.IsNullOrEmpty(lastName))
                {
                    return "Last name is required!";
                }

                if (string.IsNullOrEmpty(email))
                {
                    return "Email name is required!";
                }

                return null;
            }
        }

        /// <summary>
        /// Queried by name for each bound property; only the three validated properties can return
        /// a message, and only the required-value message, because pattern failures surface as the
        /// setter's exception instead.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "FirstName":
                        return ValidateFirstName();

                    case "LastName":
                        return ValidateLastName();

                    case "Email":
                        return ValidateEmail();

                    default:
                        return null;
                }

            }
        }

        /// <summary>
        /// Returns null before the first edit or submit, so empty fields on a fresh form show no
        /// error; after that, a null or empty value returns the message.
        /// </summary>
        private string ValidateFirstName()
        {
            if (firstNameChanged)
            {
                if (!string.IsNullOrEmpty(firstName))
                {
                    return null;
                }
                else
                {
                    return "First name is required!";
                }

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same rule as ValidateFirstName, keyed on lastNameChanged.
        /// </summary>
        private string ValidateLastName()
        {
            if (lastNameChanged)
            {
                if (!string.IsNullOrEmpty(lastName))
                {
                    return null;
                }
                else
                {
                    return "Last name is required!";
                }

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same rule again, keyed on emailChanged.
        /// </summary>
        private string ValidateEmail()
        {
            if (emailChanged)
            {
                if (!string.IsNullOrEmpty(email))
                {
                    return null;
                }
                else
                {
                    return "Email is required!";
                }

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Setting the flags and raising the three property changes makes a bound view re-read the
        /// indexer, so fields the user never touched now show their required message.
        /// </summary>
        public async void OnRequestTrial()
        {
            this.firstNameChanged = true;
            this.lastNameChanged = true;
            this.emailChanged = true;
            OnPropertyChanged(() => FirstName);
            OnPropertyChanged(() => LastName);
            OnPropertyChanged(() => Email);

            // Nothing is sent while any required field is empty; the method then ends with IsBusy
            // still false and DialogResult unchanged.
            if (string.IsNullOrEmpty(Error))
            {
                IsBusy = true;

                // The server's refusal is thrown by the web service (RequestTrial only returns one
                // it did not throw), so both reach the alert below.
                object result;
                try
                {
                    var context = ServerDataContext.GetInstance(service.Server);
                    result = await context.RequestTrial(Company, FirstName, MiddleName, LastName, Email);
                }
                catch (Exception ex)
                {
                    result = ex;
                }

                // Both a returned and a caught exception arrive here as the same object, so one
                // check chooses the error alert.
                if (result is Exception)
                {
                    RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters
                    {
                        Header = Resources.FontAgentHeader,
                        DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                        Content = (result as Exception).Message,
                                Owner = System.Windows.Application.Current.MainWindow as System.Windows.Controls.ContentControl
                    });
                }
                else
                {
                    // Email is the only format argument, index 0 in the resource text.
                    var message = string.Format(Properties.Resources.RequestTrialSuccess, Email);

                    // The alert gets a TextBlock with a fixed width of 250 and wrapping on as its
                    // content, so a long message breaks into lines instead of widening the alert.
                    TextBlock wrapped = new TextBlock()
                    {
                        Text = message,
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        Width = 250
                    };

                    RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters
                    {
                        Header = Resources.FontAgentHeader,
                        DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                        Content = wrapped,
                                Owner = System.Windows.Application.Current.MainWindow as System.Windows.Controls.ContentControl
                    });
                    DialogResult = true;
                }

                // Reached after either alert, so DialogResult becomes true whether the request
                // succeeded or failed.
                IsBusy = false;
                DialogResult = true;
            }
        }

        public void OnCancel()
        {
            // Cancel also sets true, so DialogResult alone does not tell a cancel from a request.
            DialogResult = true;
        }
    }
}
