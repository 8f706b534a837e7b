using Eldalor.UI;
using Eldalor.Orm;
using SetModule.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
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
            // The fonts picked in the grid are the ones Deactivate acts on; either command closes
            // the window.
            Fonts.SelectionChanged += (s, e) => viewModel.SelectedFonts = new ObservableCollection<FaFont>(Fonts.SelectedItems.Cast<FaFont>());
            DialogResultBinding.CloseWith(this, viewModel, () => viewModel.DialogResult);
        }
    }
}
