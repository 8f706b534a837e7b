using Telerik.Windows.Controls.Docking;

namespace Eldalor.UI
{
    /// <summary>
    /// A view shown as a docked pane; Position is the side of the docking it goes to.
    /// </summary>
    public interface IPaneModel
    {
        DockState Position { get; }
    }
}
