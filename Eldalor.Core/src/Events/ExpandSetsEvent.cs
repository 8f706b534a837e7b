namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Expands (true) or collapses (false) every set list.
    /// </summary>
    public class ExpandSetsEvent : PubSubEvent<bool>
    {
    }
}
