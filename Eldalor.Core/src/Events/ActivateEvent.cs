namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Activates (true) or deactivates (false) the fonts selected in the font pane that is shown.
    /// </summary>
    public class ActivateEvent : PubSubEvent<bool>
    {
    }
}
