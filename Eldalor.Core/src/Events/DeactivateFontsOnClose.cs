namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Asks for fonts to be deactivated as the program closes.
    /// </summary>
    public class DeactivateFontsOnClose : PubSubEvent
    {
    }
}
