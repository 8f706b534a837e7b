namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Prism.Events;

    /// <summary>
    /// Carries the paths of font files another program has added.
    /// </summary>
    public class ThirdPartyFontsAddedEvent : PubSubEvent<List<string>>
    {
    }
}
