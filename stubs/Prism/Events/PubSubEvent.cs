// Stand-in for Prism: the payload-less event, written from its callers in this tree.
using System;

namespace Prism.Events
{
    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action)
        {
            InternalSubscribe(action, ThreadOption.PublisherThread, null);
        }

        public void Publish()
        {
            InternalPublish((action, filter) => (Action)action);
        }
    }
}
