namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries fonts just deleted from the library.
    /// </summary>
    public class FontsDeletedEvent : PubSubEvent<List<FaFont>>
    {
    }
}
