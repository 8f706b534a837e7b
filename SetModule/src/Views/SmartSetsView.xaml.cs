/*
 * Code-behind that builds the XAML content and binds it to the injected smart sets view model.
 */
using SetModule.ViewModels;
using System.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for SmartSetsView.xaml
    /// </summary>
    public partial class SmartSetsView : UserControl
    {
        public SmartSetsView(SmartSetsViewModel viewModel)
        {
            InitializeComponent();
            
            this.DataContext = viewModel;
        }
    }
}
