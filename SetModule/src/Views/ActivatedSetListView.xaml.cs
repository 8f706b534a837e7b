/*
 * Shows the activated sets list, binding the XAML to the view model that the container passes into
 * the constructor.
 */
using System.Windows.Controls;
using SetModule.ViewModels;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for ActivatedSetListView.xaml
    /// </summary>
    public partial class ActivatedSetListView : UserControl
    {
        public ActivatedSetListView(ActivatedSetListViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
