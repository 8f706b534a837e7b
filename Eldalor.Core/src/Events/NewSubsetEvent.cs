namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for a new subset, of the given set type, under the selected set.
    /// </summary>
    public class NewSubsetEvent : PubSubEvent<uint>
    {
    }
}
