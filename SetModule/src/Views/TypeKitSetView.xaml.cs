/*
 * Code-behind that builds the XAML content and binds it to the injected TypeKit set view model.
 */
using SetModule.ViewModels;
using System.Windows.Controls;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for TypeKitSetView.xaml
    /// </summary>
    public partial class TypeKitSetView : UserControl
    {
        public TypeKitSetView(TypeKitSetViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
