namespace Eldalor.Core.Events
{
    using System.Windows.Media;
    using Prism.Events;

    /// <summary>
    /// Carries the text colour chosen for font previews.
    /// </summary>
    public class ForegroundColorEvent : PubSubEvent<Color>
    {
    }
}
