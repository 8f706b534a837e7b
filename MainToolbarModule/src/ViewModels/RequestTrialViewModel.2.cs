/*
 * Backs the trial request dialog and validates its fields in two layers. The FirstName, LastName
 * and Email setters run their DataAnnotations rules through Validator.ValidateProperty, which
 * throws on an invalid value before anything is stored. The IDataErrorInfo members report only
 * missing values, and only for fields flagged as changed. These flags keep an untouched form free
 * of error messages until the user edits a field or the request command sets all three and
 * re-raises PropertyChanged. When Error then finds no missing field, the details go to the server
 * data context for the configured server, and its result decides which alert is shown.
 */
using System;
using System.ComponentModel; 
using Microsoft.Practices.Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

using System.Linq.Expressions;
using System.Windows;
using Telerik.Windows.Controls;
using MainToolbarModule.Views;
using Eldalor.Properties;

namespace MainToolbarModule.ViewModels
{
    using System.ComponentModel.DataAnnotations;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using ServerContext;

    public class RequestTrialViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Private fields
        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager; 
        private readonly ISettingsService service;
        private bool isBusy;
        private string busyContent=string.Empty;
        private bool? dialogResult;
        private string company;
        /// <summary>
        /// Set by the FirstName setter after validation passes and by OnRequestTrial;
        /// ValidateFirstName reports nothing while it is false, so a blank form starts without
        /// errors. lastNameChanged and emailChanged work the same way for their fields.
        /// </summary>
        private bool firstNameChanged;
        private string firstName;
        private string middleName;
        private bool lastNameChanged;
        private string lastName;
        private bool emailChanged;
        private string email;

        #endregion

        #region Public Properties
        public DelegateCommand RequestTrialCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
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
                this.OnPropertyChanged(()=>this.BusyContent);
            }
        }

        public bool? DialogResult
        {
            get { return this.dialogResult; }
            set
            {
                this.dialogResult = value;
                this.OnPropertyChanged(()=>DialogResult);
            }
        }

        public string Company
        {
            get { return this.company; }
            set
            {
                this.company = value;
                OnPropertyChanged(()=>this.Company);
            }
        }
        /// <summary>
        /// A value must be non-empty and match the pattern: an uppercase first letter, then
        /// letters, spaces, apostrophes, ampersands or hyphens, ending in a letter. For example
        /// "Ann" and "Mary-Jo" pass, while "ann" fails, and so does a single "A", because the
        /// pattern needs at least two characters.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"\b^[A-Z][a-zA-Z '&-]*[A-Za-z]$\b", ErrorMessage = @"Invalid First Name!")]
        public string FirstName
        {
            get { return this.firstName; }
            set
            {
                // Throws ValidationException for a null, empty or non-matching value, so the flag,
                // field and notification below are reached only for valid input and the previous
                // value stays otherwise.
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = nameof(FirstName) });
                this.firstNameChanged = true;
                this.firstName = value;
                this.OnPropertyChanged(()=>FirstName);
            }
        }

        /// <summary>
        /// Optional and unvalidated; it is sent to the server as set, which can be null.
        /// </summary>
        public string MiddleName
        {
            get { return this.middleName; }
            set
            {
                this.middleName = value;
                OnPropertyChanged(()=>MiddleName);
            }
        }

        /// <summary>
        /// Same rules as FirstName, with its own error message.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"\b^[A-Z][a-zA-Z '&-]*[A-Za-z]$\b", ErrorMessage = "Invalid Last Name!")]
        public string LastName
        {
            get { return this.lastName; }
            set
            {
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = nameof(LastName) });
                this.lastNameChanged = true;
                this.lastName = value;
                OnPropertyChanged(()=>this.LastName);
            }
        }

        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$", ErrorMessage = @"Invalid E-mail !")]
        public string Email
        {
            get { return this.email; }
            set
            {
                // As with the name setters, an invalid address throws here and the old value is
                // kept.
                Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = nameof(Email) });
                this.emailChanged = true;
                this.email = value;
                this.OnPropertyChanged(()=>Email);
            }
        }
        #endregion

        #region Constructors
        public RequestTrialViewModel(IUnityContainer container, IEventAggregator eventAggregator, IRegionManager regionManager, ISettingsService service)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.service = service;
            this.RequestTrialCommand = new DelegateCommand(this.OnRequestTrial);
            this.CancelCommand = new DelegateCommand(this.OnCancel);
            this.IsBusy = false;
        }
        #endregion

        #region IDataErrorInfo interface
        /// <summary>
        /// Checks the backing fields in order and returns the message for the first one that is
        /// missing, regardless of the changed flags; OnRequestTrial treats a null or empty result
        /// as ready to send.
        /// </summary>
        public string Error
        {
            get
            {
                if (string.IsNullOrEmpty(firstName))
                    return "First name is required!";
                if (string.IsNullOrEmpty(lastName))
                    return "Last name is required!";
                if (string.IsNullOrEmpty(email))
                    return "Email name is required!";
                return null;
            }
        }

        /// <summary>
        /// Queried per property name; any name other than the three validated fields, such as
        /// Company or MiddleName, gets null and so never shows an error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "FirstName":
                        return this.ValidateFirstName();
                    case "LastName":
                        return this.ValidateLastName();
                    case "Email":
                        return this.ValidateEmail();
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Only checks for a missing value; the pattern checks already ran in the setter, so any
        /// stored firstName has passed them. ValidateLastName and ValidateEmail have the same
        /// shape.
        /// </summary>
        private string ValidateFirstName()
        {
            if (this.firstNameChanged)
            {
                if (string.IsNullOrEmpty(this.firstName))
                    return "First name is required!";
            }

            return null;
        }

        private string ValidateLastName()
        {
            if (this.lastNameChanged)
            {
                if (string.IsNullOrEmpty(this.lastName))
                    return "Last name is required!";
            }

            return null;
        }

        private string ValidateEmail()
        {
            if (this.emailChanged)
            {
                if (string.IsNullOrEmpty(this.email))
                    return "Email is required!";
            }

            return null;
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Setting all three flags before raising PropertyChanged makes bound views query the
        /// indexer again, so fields the user never touched now show their required messages.
        /// </summary>
        public async void OnRequestTrial()
        {
            this.firstNameChanged = true;
            this.lastNameChanged = true;
            this.emailChanged = true;
            OnPropertyChanged(()=>FirstName);
            OnPropertyChanged(()=>LastName);
            OnPropertyChanged(()=>Email);
            // Nothing is sent while any required field is empty; the method then returns with
            // IsBusy still false.
            if (string.IsNullOrEmpty(this.Error))
            {
                this.IsBusy = true;
                // RequestTrial reports failure by returning an Exception object rather than
                // throwing it, so the result is inspected by type instead of caught.
                object result = await ServerDataContext.GetInstance(this.service.Server).RequestTrial(this.Company, this.FirstName, this.MiddleName, this.LastName, this.Email);
                if (result is Exception)
                {
                    RadWindow.Alert(new DialogParameters()
                    {
                        Header = Properties.Resources.FontAgentHeader,
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        Content = (result as Exception).Message,
                        Owner = Application.Current.MainWindow as ContentControl
                    });
                }
                else
                {
                    // The entered address is substituted into the resource's format placeholder.
                    var trialMessage = string.Format(Properties.Resources.RequestTrialSuccess, this.Email);
                    // Content is a wrapping TextBlock 250 units wide rather than a plain string,
                    // so a long message breaks onto several lines inside the alert.
                    RadWindow.Alert(new DialogParameters()
                    {
                        Header = Properties.Resources.FontAgentHeader,
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        Content = new TextBlock()
                        {
                            Text = trialMessage,
                            TextWrapping = TextWrapping.Wrap,
                            Width = 250,
                        },
                        Owner = Application.Current.MainWindow as ContentControl
                    });
                    this.DialogResult = true;
                }
                // Cleared on both result paths once the server has answered.
                this.IsBusy = false;
                this.DialogResult = true;
            }
        }

        public void OnCancel()
        {
            this.DialogResult = true;
        }

        #endregion

    }
}
