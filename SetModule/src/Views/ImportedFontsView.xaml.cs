/*
 * Shows the imported fonts view, binding its XAML to the view model that the container injects
 * through the constructor.
 */
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.DragDrop;
using SetModule.ViewModels;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for ImportedFontsView.xaml
    /// </summary>
    public partial class ImportedFontsView : UserControl
    {
        public ImportedFontsView(ImportedFontsViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
