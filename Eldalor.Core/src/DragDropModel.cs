using System.Collections;
using Telerik.Windows.Controls;

namespace Eldalor.Core
{
    /// <summary>
    /// A drop onto a set: what was dropped (sets, fonts or file paths), onto what, and where.
    /// </summary>
    public class DragDropModel
    {
        public object Source { get; set; }
        public IList SourceItems { get; set; }
        public object Destination { get; set; }
        public DropPosition DropPosition { get; set; }

        /// <summary>
        /// The name of the set made for a drop that is not inside an existing set.
        /// </summary>
        public string SetName { get; set; }
    }
}
