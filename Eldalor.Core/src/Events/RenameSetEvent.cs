namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the selected set to be renamed.
    /// </summary>
    public class RenameSetEvent : PubSubEvent
    {
    }
}
