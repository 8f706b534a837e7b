namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Carries the server name or address now in use.
    /// </summary>
    public class ServerChangedEvent : PubSubEvent<string>
    {
    }
}
