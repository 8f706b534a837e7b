namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the selected fonts to be deleted.
    /// </summary>
    public class DeleteFontsEvent : PubSubEvent
    {
    }
}
