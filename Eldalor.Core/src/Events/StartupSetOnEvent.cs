namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Makes the selected set a startup set (true) or not (false).
    /// </summary>
    public class StartupSetOnEvent : PubSubEvent<bool>
    {
    }
}
