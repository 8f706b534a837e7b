/*
 * Code-behind that builds the XAML content and sets the injected system font list view model as
 * its data context.
 */
using SetModule.ViewModels;
using System.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for SystemFontListView.xaml
    /// </summary>
    public partial class SystemFontListView : UserControl
    {
        public SystemFontListView(SystemFontListViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
