namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the fonts whose activation has just changed.
    /// </summary>
    public class FontActivatedEvent : PubSubEvent<IList<FaFont>>
    {
    }
}
