namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Activates (true) or deactivates (false) the fonts of the selected set.
    /// </summary>
    public class ActivateSetEvent : PubSubEvent<bool>
    {
    }
}
