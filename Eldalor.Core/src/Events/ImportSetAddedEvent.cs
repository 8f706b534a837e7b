namespace Eldalor.Core.Events
{
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the set an import has made.
    /// </summary>
    public class ImportSetAddedEvent : PubSubEvent<FaFontSet>
    {
    }
}
