/*
 * Declares a Prism event that passes one string to its subscribers each time it is published.
 */
namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Adds no members, so publishing and subscribing come entirely from PubSubEvent.
    /// </summary>
    public class SearchSetsEvent : PubSubEvent<string>
    {
    }
}
