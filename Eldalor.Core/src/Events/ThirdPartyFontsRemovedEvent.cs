namespace Eldalor.Core.Events
{
    using System.Collections.Generic;
    using Prism.Events;

    /// <summary>
    /// Carries the paths of font files another program has removed.
    /// </summary>
    public class ThirdPartyFontsRemovedEvent : PubSubEvent<List<string>>
    {
    }
}
