/*
 * Wires Telerik drag and drop onto a RadTreeView of font sets through an attached IsEnabled
 * property, keeping one behavior instance per tree view in a static map. Enabling it registers
 * drag-initialize, feedback, drop and completion handlers on the tree, plus a drag-over handler on
 * each item container as it is prepared. OnDragInitialize packs the dragged item and a shared
 * DropIndicationDetails into the payload and records where the drag came from. OnItemDragOver
 * picks the allowed effect from the pointer's vertical zone over an item, and OnDrop publishes a
 * DragDropEvent through the Prism event aggregator instead of changing any collection itself.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Eldalor.UI.Behaviors;
using CommonServiceLocator;
using Prism.Events;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using DragEventHandler = Telerik.Windows.DragDrop.DragEventHandler;
using GiveFeedbackEventArgs = Telerik.Windows.DragDrop.GiveFeedbackEventArgs;
using GiveFeedbackEventHandler = Telerik.Windows.DragDrop.GiveFeedbackEventHandler;

namespace SetModule.Behaviors
{
    public class MySetsDragDropBehavior
    {
        #region Constructor

        static MySetsDragDropBehavior()
        {
            instances = new Dictionary<RadTreeView, MySetsDragDropBehavior>();    
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fixed row height in device-independent units that GetPosition uses to split an item into
        /// Before, Inside and After zones; the real container height is never measured.
        /// </summary>
        public double TreeViewItemHeight
        {
            get
            {
                return 24;
            }
        }

        public RadTreeView AssociatedObject
        {
            get
            {
                return this._associatedObject;
            }

            set
            {
                this._associatedObject = value;
            }
        }

        private RadTreeView _associatedObject;
        private static Dictionary<RadTreeView, MySetsDragDropBehavior> instances;
        #endregion Properties

        #region Dependency Props

        /// <summary>
        /// Attached to a RadTreeView in XAML; its change callback is the entry point that turns the
        /// behavior on or off.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(MySetsDragDropBehavior), new PropertyMetadata(OnIsEnabledPropertyChanged));

        #endregion Dependency Props

        #region Methods

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Looks up or creates the tree's behavior, wires or unwires its handlers, then stores the
        /// value. Storing a changed value raises OnIsEnabledPropertyChanged, which calls back here
        /// once more with the same value; that inner SetValue changes nothing, so the recursion
        /// stops after one extra pass.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            MySetsDragDropBehavior attached = MySetsDragDropBehavior.GetAttachedBehavior(obj as RadTreeView);
            attached.AssociatedObject = obj as RadTreeView;
            if (value)
            {                
                attached.Initialize();
            }
            else
            {
                attached.CleanUp();
            }

            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Runs whenever the stored value changes, including when XAML sets it, and routes through
        /// SetIsEnabled so that path also attaches or detaches the handlers.
        /// </summary>
        public static void OnIsEnabledPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            MySetsDragDropBehavior.SetIsEnabled(dependencyObject, (bool)e.NewValue);
        }

        /// <summary>
        /// Lazily creates one behavior per tree view and keeps it in the static map, so every later
        /// enable or disable acts on the same instance that registered the handlers.
        /// </summary>
        private static MySetsDragDropBehavior GetAttachedBehavior(RadTreeView treeView)
        {

            if (!instances.ContainsKey(treeView))
            {
                instances[treeView] = new MySetsDragDropBehavior();
                instances[treeView].AssociatedObject = treeView;
            }
           return instances[treeView];
        }

        protected virtual void Initialize()
        {
            // Removing first keeps a second call, such as the one from the change callback, from
            // attaching the handlers twice.
            this.CleanUp();
            DragDropManager.AddDragInitializeHandler(
                this.AssociatedObject,
                new DragInitializeEventHandler(this.OnDragInitialize));

            DragDropManager.AddGiveFeedbackHandler(
                this.AssociatedObject,
                new GiveFeedbackEventHandler(this.OnGiveFeedback));

            DragDropManager.AddDragDropCompletedHandler(
                this.AssociatedObject,
                new DragDropCompletedEventHandler(this.OnDragDropCompleted));
            DragDropManager.AddDropHandler(
                this.AssociatedObject,
                new DragEventHandler(this.OnDrop));

            // Item containers are hooked as they are prepared, because drag-over is judged per
            // item rather than on the tree as a whole.
            this.AssociatedObject.ItemPrepared += AssociatedObject_ItemPrepared;
        }

        protected virtual void CleanUp()
        {
            // Each removal builds a new delegate, which still matches the registered one because
            // delegates compare equal on target and method, and GetAttachedBehavior hands back the
            // same instance as target.
            DragDropManager.RemoveDragInitializeHandler(this.AssociatedObject, new DragInitializeEventHandler(this.OnDragInitialize));
            DragDropManager.RemoveGiveFeedbackHandler(this.AssociatedObject, new GiveFeedbackEventHandler(this.OnGiveFeedback));
            DragDropManager.RemoveDragDropCompletedHandler(this.AssociatedObject, new DragDropCompletedEventHandler(this.OnDragDropCompleted));
            DragDropManager.RemoveDropHandler(this.AssociatedObject, new DragEventHandler(this.OnDrop));
            this.AssociatedObject.ItemPrepared -= AssociatedObject_ItemPrepared;
        }

        private void AssociatedObject_ItemPrepared(object sender, RadTreeViewItemPreparedEventArgs e)
        {
            // If the same container is prepared again, removing first keeps it at one drag-over
            // handler.
            DragDropManager.RemoveDragOverHandler(e.PreparedItem, new DragEventHandler(this.OnItemDragOver));
            DragDropManager.AddDragOverHandler(
                e.PreparedItem,
                new DragEventHandler(this.OnItemDragOver));
        }

        //Set as "source items" for quick drop operation
        IList sourceItems = null;
        //Set as "destination items" for quick drop operation
        IList destinationItems = null;
        /// <summary>
        /// Drag state shared across handlers and set in OnDragInitialize: sourceItems is the list
        /// the dragged item sits in, sourceItem is its data context and is what IsChildOfSource
        /// looks for, and destinationItems starts as the root list and is replaced during drag-over
        /// by the hovered item's child list.
        /// </summary>
        private object sourceItem = null;

        private void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            // Takes the tree item under the pointer or its nearest item ancestor; when none is
            // found the tree's selected item is dragged instead, which the drag-over and drop code
            // treat either as a single FaFontSet or as a collection of fonts.
            RadTreeViewItem itemBeingDragged = e.OriginalSource as RadTreeViewItem ?? (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
            object draggedData = itemBeingDragged != null ? itemBeingDragged.Item : (sender as RadTreeView).SelectedItem;

            // we can set the payload here - any other information we need for the visual or any other stage of operation
            var data = DragDropPayloadManager.GeneratePayload(null);

            // we will put the item we are dragging to the event args - in order to display it in the "drag visual"
            var dropIndicationDetails = new DropIndicationDetails();
            // The same details instance goes into both the drag visual and the payload, so later
            // writes from drag-over are seen by whatever reads the payload.
            dropIndicationDetails.CurrentDraggedItem = draggedData;

            DragVisual visual = new DragVisual()
            {
                Content = dropIndicationDetails,
                ContentTemplate = this.AssociatedObject.Resources["SetDragTemplate"] as DataTemplate
            };

            // we set the data for further use(when drop is committed)
            data.SetData("DraggedData", draggedData);
            data.SetData("DropDetails", dropIndicationDetails);

            e.DragVisual = visual;
            // Offsetting the visual by the start point keeps it at the spot under the cursor where
            // the item was grabbed.
            e.DragVisualOffset = e.RelativeStartPoint;

            e.Data = data;
            // Every effect is offered here; drag-over narrows it per target.
            e.AllowedEffects = DragDropEffects.All;

            // Example: dragging a subset whose container has a parent set makes sourceItems that
            // parent's child list, while a top-level set, or a drag that starts off any item, uses
            // the tree's root ItemsSource.
            var nextParent = e.OriginalSource as RadTreeViewItem ?? (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
            if (nextParent == null)
            {
                sourceItems = (this.AssociatedObject.ItemsSource as IList);
            }
            else
            {
                if (nextParent.ParentItem != null)
                {
                    sourceItems = (nextParent.ParentItem.ItemsSource as IList);
                }
                else
                {
                    sourceItems = (this.AssociatedObject.ItemsSource as IList);
                }
            }
            // Remembered so drag-over can refuse drops inside the dragged set's own subtree; null
            // when the drag started off any item.
            sourceItem = nextParent != null ? nextParent.DataContext : null;

            destinationItems = this.AssociatedObject.ItemsSource as IList;   
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Forces the arrow cursor for every effect and marks the event handled so the default
            // drag cursor is not shown.
            e.SetCursor(System.Windows.Input.Cursors.Arrow);
            e.Handled = true;
        }

        private void OnDragDropCompleted(object sender, DragDropCompletedEventArgs e)
        {
            if (e.Effects != DragDropEffects.None)
            {
                var draggedData = DragDropPayloadManager.GetDataFromObject(e.Data, "DraggedData");
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Effects carries the last drag-over decision, so a target refused there never reaches
            // the publish below.
            if (e.Effects != DragDropEffects.None)
            {
                RadTreeViewItem targetItem = ((FrameworkElement)e.OriginalSource).ParentOfType<RadTreeViewItem>();
                //Get the dropIndication details from the payload
                var dropIndicationDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;
                // The position is recomputed from the drop point inside the target container, with
                // the same zones drag-over used.
                DropPosition dropPosition = targetItem == null ? DropPosition.Invalid : GetPosition(targetItem, e.GetPosition(targetItem));
                // A drop on empty tree space has no target set, so nothing is published.
                if (dropIndicationDetails != null && targetItem != null)
                {
                    var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                    var draggedData = DragDropPayloadManager.GetDataFromObject(e.Data, "DraggedData");

                    // A set is published together with sourceItems, the list it was dragged from;
                    // the font branch sends only the fonts, destination and position.
                    if (draggedData is FaFontSet)
                    {
                        eventAggregator.GetEvent<DragDropEvent>().Publish(new DragDropModel() { Source = draggedData, SourceItems = this.sourceItems, Destination = targetItem.Item, DropPosition = dropPosition });
                    }
                    else
                    {
                        // If more than 1 item is selected
                        var fonts = (draggedData as ObservableCollection<object>).ToList().Cast<FaFont>().ToList();

                        eventAggregator.GetEvent<DragDropEvent>().Publish(new DragDropModel() { Source = fonts, Destination = targetItem.Item, DropPosition = dropPosition });
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each item container under the pointer and sets the effect the drop will see; it
        /// also records the hovered item and zone on the shared details object.
        /// </summary>
        private void OnItemDragOver(object sender, DragEventArgs e)
        {
            DropIndicationDetails dropIndicationDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;
            RadTreeViewItem radTreeViewItem = (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
            // Rules: dropping a set inside itself or its own subsets gives None; a set inside
            // another set gives Copy; a set Before/After gives Move, unless the target's parent
            // lies in the dragged set's subtree. Fonts inside give Copy only when the target has a
            // child list and no sky, system or typekit font is dragged.
            DropPosition dropPosition = this.GetPosition(radTreeViewItem, e.GetPosition(radTreeViewItem));

            if (dropIndicationDetails != null)
            {
                if (dropPosition == DropPosition.Inside)
                {
                    if (dropIndicationDetails.CurrentDraggedItem is FaFontSet)
                    {
                        // Example: dragging set A onto A itself, or Inside any set below A, gives
                        // None because the walk up from that target reaches A.
                        if (dropIndicationDetails.CurrentDraggedItem == radTreeViewItem.Item || this.IsChildOfSource(radTreeViewItem))
                        {
                            e.Effects = DragDropEffects.None;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                    }
                    else
                    {
                        // If more than 1 item is selected. Sets dragged from the other set lists are
                        // not fonts and cannot be dropped here.
                        var fonts = (dropIndicationDetails.CurrentDraggedItem as ObservableCollection<object>).ToList().OfType<FaFont>().ToList();

                        destinationItems = radTreeViewItem.ItemsSource as IList;
                        if (destinationItems == null || !fonts.Any() || fonts.Any(f => f.IsSkyFont || f.IsSystemFont || f.IsTypekitFont))
                        {
                            // Cannot have a system, sky or typekit font in a set.
                            e.Effects = DragDropEffects.None;
                        }
                        else
                        {
                            // Copy is allowed, and the drop index is set to the start of the
                            // target's list.
                            e.Effects = DragDropEffects.Copy;
                            //They are dragging a font
                            dropIndicationDetails.DropIndex = 0;
                        }
                    }
                }
                else if (dropIndicationDetails.CurrentDraggedItem is FaFontSet && dropPosition != DropPosition.Invalid && !this.IsChildOfSource(radTreeViewItem.ParentItem))
                {
                    //They are dragging a set
                    e.Effects = DragDropEffects.Move;
                }
                else
                {
                    // Reached for fonts Before or After an item, for an Invalid position, and for
                    // a set whose target's parent lies inside the dragged subtree.
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                // Without drop details the drag did not start in this tree; only a payload
                // carrying a FileName entry is accepted, and only as a copy.
                object directoryPath = DragDropPayloadManager.GetDataFromObject(e.Data, "FileName");
                e.Effects = directoryPath != null ? DragDropEffects.Copy : DragDropEffects.None;
            }

            if (dropIndicationDetails == null)
            {
                // Gives the writes below an object for drags that carried no details.
                dropIndicationDetails = new DropIndicationDetails();
            }
            dropIndicationDetails.CurrentDraggedOverItem = radTreeViewItem.Item;
            dropIndicationDetails.CurrentDropPosition = dropPosition;
            // Handled keeps the routed event from reaching handlers further up the tree that do
            // not ask for handled events.
            e.Handled = true;
        }

        /// <summary>
        /// Walks from the given container up through its RadTreeViewItem ancestors and reports
        /// whether any of them holds sourceItem. A null start returns false, which is what a
        /// top-level target's ParentItem yields.
        /// </summary>
        private bool IsChildOfSource(FrameworkElement item)
        {
            FrameworkElement element = item;
            while (element != null)
            {
                if ((element as RadTreeViewItem).Item == sourceItem)
                {
                    return true;
                }

                element = element.ParentOfType<RadTreeViewItem>();
            }

            return false;
        }

        /// <summary>
        /// Only the Y offset inside the container matters. With the fixed height of 24, Y below 6
        /// gives Before, Y above 18 gives After, and 6 to 18 inclusive gives Inside; for example Y
        /// 4 is Before and Y 12 is Inside.
        /// </summary>
        private DropPosition GetPosition(RadTreeViewItem item, Point point)
        {
            if (point.Y < this.TreeViewItemHeight / 4.0)
                return DropPosition.Before;
            if (point.Y > this.TreeViewItemHeight * 3.0 / 4.0)
                return DropPosition.After;
            return DropPosition.Inside;
        }

        #endregion
  
    }
}
