namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries fonts whose sharing has just changed.
    /// </summary>
    public class FontsSharedEvent : PubSubEvent<IList<FaFont>>
    {
    }
}
