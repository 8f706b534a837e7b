/*
 * Holds the state of the application's one busy overlay as a lazily created singleton, and each
 * property setter raises PropertyChanged so the bound overlay updates at once.
 */
using System;
using Telerik.Windows.Controls;

namespace Eldalor.Core
{
    /// <summary>
    /// The one busy indicator of the application; the Shell binds its overlay to the instance.
    /// </summary>
    public class EldalorProgressBar : ViewModelBase
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on first access to Instance, and its default mode lets
        /// only one thread run the factory, so every caller gets the same object.
        /// </summary>
        private static readonly Lazy<EldalorProgressBar> instance = new Lazy<EldalorProgressBar>(() => new EldalorProgressBar());

        public static EldalorProgressBar Instance
        {
            get { return instance.Value; }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get { return this.isBusy; }
            set
            {
                // The change is raised even when the value is the same as before.
                this.isBusy = value;
                this.OnPropertyChanged(() => this.IsBusy);
            }
        }

        private object busyContent;
        public object BusyContent
        {
            get { return this.busyContent; }
            set
            {
                this.busyContent = value;
                this.OnPropertyChanged(() => this.BusyContent);
            }
        }

        private bool isIndeterminate;
        public bool IsIndeterminate
        {
            get { return this.isIndeterminate; }
            set
            {
                this.isIndeterminate = value;
                this.OnPropertyChanged(() => this.IsIndeterminate);
            }
        }

        /// <summary>
        /// Content and mode are set before IsBusy so the overlay already carries its text and
        /// indeterminate style when it appears.
        /// </summary>
        public void ShowIndeterminateProgressBar(string content)
        {
            BusyContent = content;
            IsIndeterminate = true;
            IsBusy = true;
        }
    }
}
