using System.Windows;
using Eldalor.Properties;
using Telerik.Windows.Controls;

namespace MainToolbarModule.Views
{
    /// <summary>
    /// The user's preferences. There is no view model: the controls bind to the settings service,
    /// which saves every change at once, so OK only closes the dialog.
    /// </summary>
    public partial class PreferencesView : RadWindow
    {
        public PreferencesView(ISettingsService settingsService)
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
