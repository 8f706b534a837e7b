/*
 * Left-docked pane for the set list that swaps in a blank icon template before binding the view
 * model.
 */
using Eldalor.UI;
using SetModule.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Docking;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for SetListView.xaml
    /// </summary>
    public partial class SetListView : RadPane, IPaneModel
    {
        public SetListView(SetListViewModel viewModel)
        {
            // InitializeComponent loads the Resources that BlankTemplate is read from below.
            InitializeComponent();

            //衰减按钮的显示与无按钮的显示位置不同，清除按钮的默认值，保持位置一致
            viewModel.IconTemplate = Resources["BlankTemplate"] as System.Windows.DataTemplate;

            this.DataContext = viewModel;
        }

        #region Implementation of IPaneModel

        /// <summary>
        /// The IPaneModel consumer reads this value to place the pane.
        /// </summary>
        public DockState Position
        {
            get
            {
                return DockState.DockedLeft;
            }
        }

        #endregion
    }
}
