namespace Eldalor.Core.Events
{
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the set to select in the list that holds it.
    /// </summary>
    public class SelectSetEvent : PubSubEvent<FaFontSet>
    {
    }
}
