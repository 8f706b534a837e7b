/*
 * Shows a FontViewModel, received by constructor injection, in a pane whose Position requests
 * docking at the bottom.
 */
using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;

namespace FontModule.Views
{
    public partial class FontErrorListView : IPaneModel
    {
        public FontErrorListView(FontViewModel viewModel)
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
