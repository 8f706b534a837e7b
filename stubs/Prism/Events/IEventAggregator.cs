// Stand-in for Prism: the event aggregator interface, written from its callers in this tree.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
