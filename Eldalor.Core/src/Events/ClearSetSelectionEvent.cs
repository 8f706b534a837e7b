namespace Eldalor.Core.Events
{
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the set about to be selected, so that the lists that do not hold it clear their selection.
    /// </summary>
    public class ClearSetSelectionEvent : PubSubEvent<FaFontSet>
    {
    }
}
