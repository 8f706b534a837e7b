// Stand-in for Prism: the subscription list shared by PubSubEvent and PubSubEvent<T>, written from
// the callers in this tree. A subscription holds its action and filter weakly (every caller passes
// keepSubscriberReferenceAlive false) and is dropped once the subscriber has been collected.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Prism.Events
{
    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        internal SynchronizationContext SynchronizationContext { get; set; }

        internal void InternalSubscribe(Delegate action, ThreadOption threadOption, Delegate filter)
        {
            var subscription = new Subscription
            {
                Action = new DelegateReference(action),
                Filter = filter == null ? null : new DelegateReference(filter),
                ThreadOption = threadOption
            };
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }
        }

        internal void InternalUnsubscribe(Delegate action)
        {
            lock (subscriptions)
            {
                // Every subscription whose action matches is removed, where Prism's
                // PubSubEvent<T>.Unsubscribe removes only the first matching subscription.
                subscriptions.RemoveAll(s => Equals(s.Action.Target, action));
            }
        }

        /// <summary>
        /// bind turns a live subscription's action and filter into the call to make, or null when
        /// the filter rejects the payload. Filters run on the publisher's thread.
        /// </summary>
        internal void InternalPublish(Func<Delegate, Delegate, Action> bind)
        {
            var live = new List<Tuple<Delegate, Delegate, ThreadOption>>();
            lock (subscriptions)
            {
                for (int i = subscriptions.Count - 1; i >= 0; i--)
                {
                    Delegate action = subscriptions[i].Action.Target;
                    Delegate filter = subscriptions[i].Filter?.Target;
                    if (action == null || (subscriptions[i].Filter != null && filter == null))
                    {
                        subscriptions.RemoveAt(i);
                        continue;
                    }
                    live.Insert(0, Tuple.Create(action, filter, subscriptions[i].ThreadOption));
                }
            }

            foreach (var subscription in live)
            {
                Action call = bind(subscription.Item1, subscription.Item2);
                if (call == null)
                {
                    continue;
                }

                switch (subscription.Item3)
                {
                    // When the aggregator was made on a thread without a synchronization context,
                    // a UIThread subscriber is simply called on the publisher's thread here,
                    // whereas Prism refuses such a subscription and throws
                    // InvalidOperationException at Subscribe time.
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => call(), null);
                        break;
                    default:
                        call();
                        break;
                }
            }
        }

        private class Subscription
        {
            public DelegateReference Action;
            public DelegateReference Filter;
            public ThreadOption ThreadOption;
        }

        private class DelegateReference
        {
            private readonly Delegate strong;
            private readonly WeakReference target;
            private readonly MethodInfo method;
            private readonly Type delegateType;

            public DelegateReference(Delegate @delegate)
            {
                // A static method has no subscriber to hold weakly.
                if (@delegate.Target == null)
                {
                    strong = @delegate;
                }
                else
                {
                    target = new WeakReference(@delegate.Target);
                    method = @delegate.Method;
                    delegateType = @delegate.GetType();
                }
            }

            public Delegate Target
            {
                get
                {
                    if (strong != null)
                    {
                        return strong;
                    }
                    object instance = target.Target;
                    return instance == null ? null : Delegate.CreateDelegate(delegateType, instance, method);
                }
            }
        }
    }
}
