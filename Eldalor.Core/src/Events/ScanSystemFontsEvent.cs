namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for the system fonts to be scanned.
    /// </summary>
    public class ScanSystemFontsEvent : PubSubEvent
    {
    }
}
