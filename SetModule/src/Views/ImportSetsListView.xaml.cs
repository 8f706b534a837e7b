/*
 * Code-behind that builds the XAML content and sets the injected import set list view model as its
 * data context.
 */
using SetModule.ViewModels;
using System.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for ImportSetsListView.xaml
    /// </summary>
    public partial class ImportSetsListView : UserControl
    {
        public ImportSetsListView(ImportSetListViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
