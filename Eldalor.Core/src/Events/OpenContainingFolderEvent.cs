namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the folder holding the selected font to be opened.
    /// </summary>
    public class OpenContainingFolderEvent : PubSubEvent
    {
    }
}
