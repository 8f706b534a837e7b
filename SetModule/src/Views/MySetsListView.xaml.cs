/*
 * Code-behind that builds the XAML content and binds it to the injected my-sets list view model.
 */
using SetModule.ViewModels;
using System.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for MySetsListView.xaml
    /// </summary>
    public partial class MySetsListView : UserControl
    {
        public MySetsListView(MySetListViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
