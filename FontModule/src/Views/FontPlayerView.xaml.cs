/*
 * Hosts the preview pane. It gives the view model the document control created by the XAML,
 * forwards preview type choices, and prints the document when the button is clicked.
 */
using Eldalor.UI;
using Telerik.Windows.Controls.Docking;
using System.Windows;
using System.Windows.Controls;
using FontModule.ViewModels;
using Telerik.Windows.Documents.UI;

namespace FontModule.Views
{
    public partial class FontPlayerView : IPaneModel
    {

        public FontPlayerView(FontPlayerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            
            // Must follow InitializeComponent, which creates the named Player control; before it
            // Player is null.
            viewModel.Player = Player;
        }

        public DockState Position
        {
            get { return DockState.DockedBottom; }
        }

        /// <summary>
        /// A selected item that is not a string reaches the command as null.
        /// </summary>
        private void cbxPreviewType_SelectionChanged(object sender, System.EventArgs e)
        {
            ((FontPlayerViewModel)DataContext).PreviewSelectionChangedCommand.Execute(cbxPreviewType.SelectedItem as string);
        }

        private void RadButton_Click(object sender, RoutedEventArgs e)
        {
            // Prints with Telerik's native print mode under the title "My document".
            Player.Print("My document", PrintMode.Native);
        }

    }
}
