namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the fonts now selected.
    /// </summary>
    public class FontSelectionChangedEvent : PubSubEvent<List<FaFont>>
    {
    }
}
