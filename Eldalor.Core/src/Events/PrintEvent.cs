namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the font player to be printed.
    /// </summary>
    public class PrintEvent : PubSubEvent
    {
    }
}
