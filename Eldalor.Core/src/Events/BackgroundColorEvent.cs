namespace Eldalor.Core.Events
{
    using System.Windows.Media;
    using Prism.Events;

    /// <summary>
    /// Carries the background colour chosen for font previews.
    /// </summary>
    public class BackgroundColorEvent : PubSubEvent<Color>
    {
    }
}
