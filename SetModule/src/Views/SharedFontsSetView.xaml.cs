/*
 * Code-behind that builds the XAML content and sets the injected shared fonts set view model as
 * its data context.
 */
using SetModule.ViewModels;
using System.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for SharedFontsSetView.xaml
    /// </summary>
    public partial class SharedFontsSetView : UserControl
    {
        public SharedFontsSetView(SharedFontsSetViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
