using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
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

        /// <summary>
        /// A selection changed by the user goes to the view model; while the view model rebuilds
        /// the selection itself, the command cannot execute and the change is not written back.
        /// </summary>
        private void Tags_SelectionChanged(object sender, System.EventArgs e)
        {
            var viewModel = (FontTagViewModel)DataContext;
            var tags = new ObservableCollection<FaTag>(Tags.SelectedItems.OfType<FaTag>());
            if (viewModel.TagSelectionChangedCommand.CanExecute(tags))
            {
                viewModel.TagSelectionChangedCommand.Execute(tags);
            }
        }

        /// <summary>
        /// Enter adds the typed names, separated by commas, as tags of the selected fonts.
        /// </summary>
        private void Tags_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var viewModel = (FontTagViewModel)DataContext;
                viewModel.AddTagCommand.Execute(viewModel.SearchText);
            }
        }

        public DockState Position
        {
            get { return DockState.DockedBottom; }
        }

    }
}
