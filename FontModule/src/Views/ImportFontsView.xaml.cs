/*
 * Hosts the font import pane: binds the injected ImportFontsViewModel as DataContext and asks to
 * dock on the right.
 */
using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;
using Eldalor.Orm;
using Telerik.Windows.Controls.GridView;

namespace FontModule.Views
{
    public partial class ImportFontsView : IPaneModel
    {
        public ImportFontsView(ImportFontsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public DockState Position
        {
            get { return DockState.DockedRight; }
        }

    }
}
