namespace Eldalor.Core.Events
{
    using Prism.Events;

    /// <summary>
    /// Carries how far an import has got, in percent.
    /// </summary>
    public class ImportProgressEvent : PubSubEvent<int>
    {
    }
}
