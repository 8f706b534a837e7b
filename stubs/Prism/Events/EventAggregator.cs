// Stand-in for Prism: the event aggregator, written from its callers in this tree.
// It keeps one instance per event type and hands each the synchronization context of the
// thread that made the aggregator, which UIThread subscriptions are posted to.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { SynchronizationContext = synchronizationContext };
                    events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
