using Eldalor.UI;
using System.Windows;

using FontModule.ViewModels;
using Telerik.Windows;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace FontModule.Views
{
    public partial class ManageTagsView : RadWindow
    {
        /// <summary>
        /// A window rather than a pane, so it has no Position and is not docked.
        /// </summary>
        public ManageTagsView(ManageTagsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // OK sets the view model's DialogResult; handing it to the window closes the dialog.
            DialogResultBinding.CloseWith(this, viewModel, () => viewModel.DialogResult);
        }
    }
}
