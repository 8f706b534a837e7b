namespace Eldalor.Core.Events
{
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the set whose properties are to be shown.
    /// </summary>
    public class ShowSetInfoEvent : PubSubEvent<FaFontSet>
    {
    }
}
