namespace Eldalor.Core.Events
{
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the set now selected.
    /// </summary>
    public class SetSelectionChangedEvent : PubSubEvent<FaFontSet>
    {
    }
}
