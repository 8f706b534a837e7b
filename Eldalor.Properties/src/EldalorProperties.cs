/*
 * Holds shared application values in one lazily created instance; Caption raises change
 * notification for bindings, the two path properties do not.
 */
using System;
using Telerik.Windows.Controls;

namespace Eldalor.Properties
{
    public class EldalorProperties : ViewModelBase
    {
        /// <summary>
        /// Lazy defers construction to the first Instance read and guards it across threads.
        /// </summary>
        private static readonly Lazy<EldalorProperties> instance = new Lazy<EldalorProperties>(() => new EldalorProperties());

        public static EldalorProperties Instance
        {
            get { return instance.Value; }
        }

        private string caption = String.Empty;
        public string Caption
        {
            get { return this.caption; }
            set
            {
                this.caption = value;
                this.OnPropertyChanged(() => this.Caption);
            }
        }

        public string DatabasePath { get; set; }

        public string FontsFolder { get; set; }
    }
}
