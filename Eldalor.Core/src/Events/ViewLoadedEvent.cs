namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Carries the set type of a set list view that has loaded.
    /// </summary>
    public class ViewLoadedEvent : PubSubEvent<uint>
    {
    }
}
