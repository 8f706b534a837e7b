namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Prism.Events;

    /// <summary>
    /// Carries the paths the user chose to import fonts from.
    /// </summary>
    public class ImportEvent : PubSubEvent<IEnumerable<string>>
    {
    }
}
