namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Shares (true) or unshares (false) the selected set.
    /// </summary>
    public class ShareEvent : PubSubEvent<bool>
    {
    }
}
