namespace Eldalor.Core.Events
{
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries a font added to or removed from the player set.
    /// </summary>
    public class PlayerSetFontsChangedEvent : PubSubEvent<FaFont>
    {
    }
}
