using SetModule.ViewModels;
using Telerik.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for PluginDeactivateDialog.xaml
    /// </summary>
    public partial class PluginDeactivateDialog
    {
        public PluginDeactivateDialog(PluginDeactivateViewModel viewModel)
        {
            InitializeComponent();

            // Set after InitializeComponent so the font grid binds to this model.
            DataContext = viewModel;
        }
    }
}
