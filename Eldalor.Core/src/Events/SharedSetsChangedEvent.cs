namespace Eldalor.Core.Events
{
    using System;
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the shared sets added, updated and removed by a sync with the server.
    /// </summary>
    public class SharedSetsChangedEvent : PubSubEvent<Tuple<List<FaFontSet>, List<FaFontSet>, List<FaFontSet>>>
    {
    }
}
