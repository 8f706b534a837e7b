// Stand-in for Prism: the thread on which an event subscriber is called, written from its callers in this tree.
namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }
}
