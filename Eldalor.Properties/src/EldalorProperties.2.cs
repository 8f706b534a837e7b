/*
 * Holds application-wide properties in a lazily created shared instance. Only Caption raises a
 * change notification, through the Telerik ViewModelBase, so bindings to DatabasePath or
 * FontsFolder won't refresh when those are set.
 */
using System;
using Telerik.Windows.Controls;

namespace Eldalor.Properties
{
    public class EldalorProperties : ViewModelBase
    {
        /// <summary>
        /// Lazy uses thread-safe creation by default, so concurrent first reads of Instance all
        /// receive the same object.
        /// </summary>
        private static readonly System.Lazy<EldalorProperties> instance = new System.Lazy<EldalorProperties>(
            () =>
            {

                var z = new EldalorProperties();
                return z;
            });
        public static EldalorProperties Instance
        {
            get
            {
                return instance.Value;
            }
        }
        public string DatabasePath { get; set; }
        public EldalorProperties()
        {
        }

        public string FontsFolder { get; set; }
        private string caption = string.Empty;
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
                base.OnPropertyChanged(() => Caption);
            }
        }
    }
}
