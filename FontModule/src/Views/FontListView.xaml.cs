/*
 * Backs the table pane, a grid of fonts. The grid's selection goes to the view model through
 * SelectFonts. Its filters follow adds and removes in a separate descriptor collection. The
 * constructor gives the view model a reference to this view before binding it as DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Docking;
using Eldalor.Orm;
using Eldalor.UI;
using FontModule.ViewModels;
using System.Collections.Specialized;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Media;

namespace FontModule.Views
{
    public partial class FontListView : IPaneModel
    {
        public FontListView(FontTableViewModel viewModel)
        {
            InitializeComponent();

            // Gives the view model a reference back to this view.
            viewModel.View = this;
            DataContext = viewModel;
            // Names this pane "Table"; the tile view sets "Tile" on its own view model.
            viewModel.Name = "Table";

        }



        /// <summary>
        /// Hands the grid's selection to the view model, which publishes it to the other panes.
        /// </summary>
        private void Fonts_SelectionChanged(object sender, EventArgs e)
        {
            ((FontListViewModel)DataContext).SelectFonts(Fonts.SelectedItems.OfType<FaFont>().ToList());
        }

        /// <summary>
        /// Only Add and Remove are mirrored; other actions such as Reset, Replace or Move leave the
        /// grid's filters unchanged.
        /// </summary>
        private void FilterDescriptors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Appends all added descriptors in one call.
                Fonts.FilterDescriptors.AddRange(e.NewItems.OfType<IFilterDescriptor>());
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var d in e.OldItems.OfType<IFilterDescriptor>())
                {
                    // Each removed descriptor is taken out of the grid by reference.
                    Fonts.FilterDescriptors.Remove(d);
                }
            }
        }

        public DockState Position
        {
            // Table, tile list and tile panes all dock on the right.
            get { return DockState.DockedRight; }
        }

    }
}
