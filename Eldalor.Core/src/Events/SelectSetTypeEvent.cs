namespace Eldalor.Core.Events
{
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries the type of the set list to select.
    /// </summary>
    public class SelectSetTypeEvent : PubSubEvent<EntityEnums.SetType>
    {
    }
}
