namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for a sync with the server.
    /// </summary>
    public class SyncWithServerEvent : PubSubEvent
    {
    }
}
