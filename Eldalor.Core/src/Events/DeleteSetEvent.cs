namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the selected set to be deleted.
    /// </summary>
    public class DeleteSetEvent : PubSubEvent
    {
    }
}
