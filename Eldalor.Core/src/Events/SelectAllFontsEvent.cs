namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Selects (true) or unselects (false) every font in the pane that is shown.
    /// </summary>
    public class SelectAllFontsEvent : PubSubEvent<bool>
    {
    }
}
