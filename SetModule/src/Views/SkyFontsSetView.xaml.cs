/*
 * Code-behind that builds the view's XAML and binds it to the SkyFontsSetViewModel passed to its
 * constructor.
 */
using SetModule.ViewModels;
using System.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for SkyFontsSetView.xaml
    /// </summary>
    public partial class SkyFontsSetView : UserControl
    {
        public SkyFontsSetView(SkyFontsSetViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
