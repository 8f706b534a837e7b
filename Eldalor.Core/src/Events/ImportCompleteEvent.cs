namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the fonts an import has brought in, once it is complete.
    /// </summary>
    public class ImportCompleteEvent : PubSubEvent<List<FaFont>>
    {
    }
}
