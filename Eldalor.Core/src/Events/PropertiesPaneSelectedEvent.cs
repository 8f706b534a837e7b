namespace Eldalor.Core.Events
{
    using static Eldalor.Core.Enums;
    using Prism.Events;

    /// <summary>
    /// Carries which properties pane has been selected.
    /// </summary>
    public class PropertiesPaneSelectedEvent : PubSubEvent<PaneType>
    {
    }
}
