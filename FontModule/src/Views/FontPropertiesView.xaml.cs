/*
 * Shows font properties in a pane docked on the left. The injecting constructor marks the
 * FontViewModel as the properties pane. The parameterless constructor sets no DataContext, so
 * bindings use any inherited one.
 */
using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Data;
using FontModule.ViewModels;
using static Eldalor.Core.Enums;
using Eldalor.Orm;

namespace FontModule.Views
{
    public partial class FontPropertiesView : IPaneModel
    {

        public FontPropertiesView()
        {
            InitializeComponent();
        }

        public FontPropertiesView(FontViewModel viewModel)
        {
            InitializeComponent();
            // Sets the pane type before binding, since FontViewModel also backs the error list
            // view.
            viewModel.PaneType = PaneType.FontProperties;
            DataContext = viewModel;
        }

        public DockState Position
        {
            get { return DockState.DockedLeft; }
        }

    }
}
