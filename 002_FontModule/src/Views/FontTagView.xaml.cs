using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;
using Telerik.Windows.Controls;
using Eldalor.Orm;

namespace FontModule.Views
{
    public partial class FontTagView : IPaneModel
    {
        /// <summary>
        /// The tag view model comes from the container. The pane docks at the bottom with the other
        /// tool panes.
        /// </summary>
        public FontTagView(FontTagViewModel viewModel)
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
