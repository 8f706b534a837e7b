namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Carries what was dropped onto a set and where.
    /// </summary>
    public class DragDropEvent : PubSubEvent<DragDropModel>
    {
    }
}
