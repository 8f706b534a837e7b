using System.Windows.Controls;

namespace MainToolbarModule.Views
{
    /// <summary>
    /// The ribbon in the Shell's toolbar region. Its bindings resolve against the DataContext it
    /// inherits from the Shell, so it sets none of its own; a second RibbonViewModel would
    /// subscribe to the ribbon's events a second time.
    /// </summary>
    public partial class RibbonView : UserControl
    {
        public RibbonView()
        {
            InitializeComponent();
        }
    }
}
