using System.Windows.Controls;
using SetModule.ViewModels;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for AllFontsSetView.xaml
    /// </summary>
    public partial class AllFontsSetView : UserControl
    {
        /// <summary>
        /// The view model is injected and used as the DataContext for the XAML bindings.
        /// </summary>
        public AllFontsSetView(AllFontsSetViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
            // The first set view to load starts the Shell's font loading.
            this.Loaded += (s, e) => viewModel.ViewLoadedCommand.Execute(null);
        }
    }
}
