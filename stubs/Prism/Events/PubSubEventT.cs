// Stand-in for Prism: the event with a payload, written from its callers in this tree.
// Subscribe(action) holds the subscriber weakly and calls it on the publisher's thread.
using System;

namespace Prism.Events
{
    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            InternalSubscribe(action, threadOption, filter);
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public void Publish(TPayload payload)
        {
            InternalPublish((action, filter) =>
                filter == null || ((Predicate<TPayload>)filter)(payload)
                    ? () => ((Action<TPayload>)action)(payload)
                    : (Action)null);
        }
    }
}
