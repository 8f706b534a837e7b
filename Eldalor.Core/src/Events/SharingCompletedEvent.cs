namespace Eldalor.Core.Events
{
    using System;
    using Prism.Events;

    /// <summary>
    /// Carries whether sharing was switched on and the sets or fonts it applied to.
    /// </summary>
    public class SharingCompletedEvent : PubSubEvent<Tuple<bool, object>>
    {
    }
}
