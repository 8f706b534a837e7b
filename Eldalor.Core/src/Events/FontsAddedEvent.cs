namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries fonts just added to the library.
    /// </summary>
    public class FontsAddedEvent : PubSubEvent<List<FaFont>>
    {
    }
}
