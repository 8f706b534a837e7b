/*
 * Hosts the tile pane. It sets the view model's name and a 36-point tile size, then forwards the
 * tile selection through SelectFonts.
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
    public partial class FontTileView : IPaneModel
    {
        public FontTileView(FontTileViewModel viewModel)
        {
            InitializeComponent();
            viewModel.View = this;
            DataContext = viewModel;
            // Name and point size are set on the view model from the view; 36 is smaller than the
            // comparison pane's 48.
            viewModel.Name = "Tile";
            viewModel.PointSize = 36;

        }

        /// <summary>
        /// OfType keeps only FaFont items, so any other selected objects are dropped before
        /// SelectFonts.
        /// </summary>
        private void TileFonts_SelectionChanged(object sender, EventArgs e)
        {
            ((FontListViewModel)DataContext).SelectFonts(TileFonts.SelectedItems.OfType<FaFont>().ToList());
        }

        public DockState Position
        {
            get { return DockState.DockedRight; }
        }

    }
}
