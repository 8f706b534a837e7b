namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the software registration to be checked.
    /// </summary>
    public class CheckRegistrationEvent : PubSubEvent
    {
    }
}
