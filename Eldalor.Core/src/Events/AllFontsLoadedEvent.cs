namespace Eldalor.Core.Events
{
    using System.Collections.ObjectModel;
    using Eldalor.Orm;
    using Prism.Events;

    /// <summary>
    /// Carries every font once the shell has loaded them at startup.
    /// </summary>
    public class AllFontsLoadedEvent : PubSubEvent<ObservableCollection<FaFont>>
    {
    }
}
