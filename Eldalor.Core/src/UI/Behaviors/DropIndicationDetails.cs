/*
 * Holds the drag state shown in the drag visual. Each setter raises PropertyChanged, so the bound
 * visual follows the drag as these values are updated.
 */
using Telerik.Windows.Controls;

namespace Eldalor.UI.Behaviors
{
    /// <summary>
    /// What is being dragged and where it would drop; shown as the drag visual's content.
    /// </summary>
    public class DropIndicationDetails : ViewModelBase
    {
        private object currentDraggedItem;
        public object CurrentDraggedItem
        {
            get { return this.currentDraggedItem; }
            set
            {
                this.currentDraggedItem = value;
                this.OnPropertyChanged(() => this.CurrentDraggedItem);
            }
        }

        private object currentDraggedOverItem;
        public object CurrentDraggedOverItem
        {
            get { return this.currentDraggedOverItem; }
            set
            {
                this.currentDraggedOverItem = value;
                this.OnPropertyChanged(() => this.CurrentDraggedOverItem);
            }
        }

        /// <summary>
        /// A Telerik DropPosition value that tells whether the drop lands before, inside or after
        /// the item dragged over.
        /// </summary>
        private DropPosition currentDropPosition;
        public DropPosition CurrentDropPosition
        {
            get { return this.currentDropPosition; }
            set
            {
                this.currentDropPosition = value;
                this.OnPropertyChanged(() => this.CurrentDropPosition);
            }
        }

        /// <summary>
        /// This defaults to 0 and is stored without any range check against the target list.
        /// </summary>
        private int dropIndex;
        public int DropIndex
        {
            get { return this.dropIndex; }
            set
            {
                this.dropIndex = value;
                this.OnPropertyChanged(() => this.DropIndex);
            }
        }
    }
}
