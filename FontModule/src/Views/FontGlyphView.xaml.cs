/*
 * Hosts the glyph pane, binds it to the injected FontGlyphViewModel and forwards glyph category
 * choices to it; the pane asks to dock at the bottom.
 */
using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;

namespace FontModule.Views
{
    public partial class FontGlyphView : IPaneModel
    {
        public FontGlyphView(FontGlyphViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// The as cast passes null to the command when the selected item is not a string.
        /// </summary>
        private void cbxGlyphCategory_SelectionChanged(object sender, System.EventArgs e)
        {
            ((FontGlyphViewModel)DataContext).SelectionGlyphCategoryChangedCommand.Execute(cbxGlyphCategory.SelectedItem as string);
        }

        public DockState Position
        {
            get { return DockState.DockedBottom; }
        }

    }
}
