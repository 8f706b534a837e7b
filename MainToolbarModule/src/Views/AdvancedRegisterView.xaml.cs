using System.Windows;
using Eldalor.Properties;
using Telerik.Windows.Controls;

namespace MainToolbarModule.Views
{
    /// <summary>
    /// The server the sign-in dialog registers with. There is no view model: the controls bind to
    /// the settings service, which saves every change at once, so OK only closes the dialog.
    /// </summary>
    public partial class AdvancedRegisterView : RadWindow
    {
        public AdvancedRegisterView(ISettingsService settingsService)
        {
            InitializeComponent();
            DataContext = settingsService;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
