namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the fonts that a new set is made with.
    /// </summary>
    public class CreateNewSetWithFontsEvent : PubSubEvent<List<FaFont>>
    {
    }
}
