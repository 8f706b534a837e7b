/*
 * Shows the auto-activated sets list, binding the XAML to the view model that the container passes
 * into the constructor.
 */
using SetModule.ViewModels;
using System.Windows.Controls;
namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for AutoActivatedSetListView.xaml
    /// </summary>
    public partial class AutoActivatedSetListView : UserControl
    {
        public AutoActivatedSetListView(AutoActivatedSetListViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }
    
    }
}
