namespace Eldalor.Core.Events
{
    using static Eldalor.Core.Enums;
    using Prism.Events;

    /// <summary>
    /// Carries the pane to bring forward.
    /// </summary>
    public class SelectPaneEvent : PubSubEvent<PaneType>
    {
    }
}
