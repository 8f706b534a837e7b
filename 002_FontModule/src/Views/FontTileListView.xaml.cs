using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Prism.Services;
using Prism;

namespace FontModule.Views
{
    public partial class FontTileListView : IPaneModel
    {
        public FontTileListView(FontTileListViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Docks right, like the table and single tile panes. The view model comes from the
        /// container.
        /// </summary>
        public DockState Position
        {
            get { return DockState.DockedRight; }
        }

    }
}
