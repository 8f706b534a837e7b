/*
 * Holds one requested font name with the candidate fonts that matched it, for listing in the
 * resolution dialog. Activation sets only FontName and Fonts, and the choice is read from each
 * font's IsChecked.
 */
namespace SetModule.ViewModels
{
    using Eldalor.Orm;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using Telerik.Windows.Controls;

    public class DuplicateFont : ViewModelBase
    {
        ObservableCollection<FaFont> fonts = new ObservableCollection<FaFont>();

        public ObservableCollection<FaFont> Fonts
        {
            get
            {
                return this.fonts;
            }
            set
            {
                this.fonts = value;
            }
        }

        public string FontName { get; set; }

        public string FontFormat { get; set; }
    }
}
