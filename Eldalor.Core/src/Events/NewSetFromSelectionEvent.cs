namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for a new set made from the selected fonts.
    /// </summary>
    public class NewSetFromSelectionEvent : PubSubEvent
    {
    }
}
