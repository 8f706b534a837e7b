/*
 * Code-behind that builds the XAML content and binds it to the injected player set view model.
 */
using System.Windows.Controls;
using SetModule.ViewModels;

namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for PlayerSetView.xaml
    /// </summary>
    public partial class PlayerSetView : UserControl
    {
        public PlayerSetView(PlayerSetViewModel context)
        {
            InitializeComponent();

            this.DataContext=context;
        }
    }
}
