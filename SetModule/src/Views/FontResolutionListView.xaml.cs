using Eldalor.UI;
using System.Windows.Controls;
using SetModule.ViewModels;
using Telerik.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for FontResolutionListView.xaml
    /// </summary>
    public partial class FontResolutionListView : RadWindow
    {
        /// <summary>
        /// This window's view model is injected by the container and becomes the DataContext once
        /// the XAML has loaded.
        /// </summary>
        public FontResolutionListView(FontResolutionListViewModel viewModel)
        {
            this.InitializeComponent();

            this.DataContext = viewModel;
            // OK and Cancel answer through the model; the window closes with that answer.
            DialogResultBinding.CloseWith(this, viewModel, () => viewModel.DialogResult);
        }
    }
}
