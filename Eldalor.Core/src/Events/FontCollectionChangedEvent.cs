namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Tells that the font collection has changed.
    /// </summary>
    public class FontCollectionChangedEvent : PubSubEvent
    {
    }
}
