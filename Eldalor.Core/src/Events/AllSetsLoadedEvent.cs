namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries every font set once they are loaded.
    /// </summary>
    public class AllSetsLoadedEvent : PubSubEvent<List<FaFontSet>>
    {
    }
}
