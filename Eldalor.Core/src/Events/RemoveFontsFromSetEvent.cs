namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the selected fonts to be removed from the selected set.
    /// </summary>
    public class RemoveFontsFromSetEvent : PubSubEvent
    {
    }
}
