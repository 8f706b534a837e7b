/*
 * Hosts the comparison pane: the injected FontCompareViewModel becomes the binding source, and
 * Position asks the docking host for the bottom edge.
 */
using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;

namespace FontModule.Views
{
    public partial class FontCompareView : IPaneModel
    {
        public FontCompareView(FontCompareViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public DockState Position
        {
            get { return DockState.DockedBottom; }
        }

    }
}
