namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for a new set of the given set type.
    /// </summary>
    public class NewSetEvent : PubSubEvent<uint>
    {
    }
}
