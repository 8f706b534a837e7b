namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Hides (true) or shows (false) the system fonts.
    /// </summary>
    public class HideSystemFontsEvent : PubSubEvent<bool>
    {
    }
}
