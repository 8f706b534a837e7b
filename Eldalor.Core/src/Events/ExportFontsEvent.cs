namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the selected fonts to be exported.
    /// </summary>
    public class ExportFontsEvent : PubSubEvent
    {
    }
}
