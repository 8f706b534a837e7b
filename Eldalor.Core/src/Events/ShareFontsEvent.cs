namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Shares (true) or unshares (false) the selected fonts.
    /// </summary>
    public class ShareFontsEvent : PubSubEvent<bool>
    {
    }
}
