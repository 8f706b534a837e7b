using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.Fixed.Model.Annotations;
using Telerik.Windows.Controls.GridView;
using Prism.Services;
using Prism;

namespace FontModule.Views
{
    public partial class FontTileView : IPaneModel
    {
        public FontTileView(FontTileViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // These run after DataContext is set and overwrite the view model's values each time
            // this view is constructed.
            viewModel.Name = "Tile";
            viewModel.PointSize = 36;

        }

        public DockState Position
        {
            get { return DockState.DockedRight; }
        }

    }
}
