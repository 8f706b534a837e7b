/*
 * Hosts the tile list pane; its selection is sent through SelectFonts on the view model, which is
 * bound as DataContext.
 */
using System;
using System.Linq;
using Eldalor.Orm;
using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace FontModule.Views
{
    public partial class FontTileListView : IPaneModel
    {
        public FontTileListView(FontTileListViewModel viewModel)
        {
            InitializeComponent();
            // Gives the view model a reference back to this view.
            viewModel.View = this;
            DataContext = viewModel;
        }

        /// <summary>
        /// The cast requires the injected view model to be a FontListViewModel; OfType drops
        /// selected items that are not FaFont.
        /// </summary>
        private void TileListFonts_SelectionChanged(object sender, EventArgs e)
        {
            ((FontListViewModel)DataContext).SelectFonts(TileListFonts.SelectedItems.OfType<FaFont>().ToList());
        }

        public DockState Position
        {
            get { return DockState.DockedRight; }
        }

    }
}
