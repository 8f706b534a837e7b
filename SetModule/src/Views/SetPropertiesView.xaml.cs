/*
 * Right-docked pane that builds its XAML content and binds the injected set view model.
 */
using System.Windows.Controls;
using Eldalor.UI;
using SetModule.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for SetPropertiesView.xaml
    /// </summary>
    public partial class SetPropertiesView : RadPane , IPaneModel
    {
        public SetPropertiesView(SetViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

        #region Implementation of IPaneModel

        /// <summary>
        /// Returns a constant, so the IPaneModel consumer always docks this pane on the right.
        /// </summary>
        public DockState Position
        {
            get
            {
                return DockState.DockedRight;
            }
        }

        #endregion
    }
}
