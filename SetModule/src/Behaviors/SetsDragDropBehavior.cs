/*
 * Adds drag-and-drop handling to a Telerik RadListBox through the attached IsEnabled property,
 * keeping one behavior instance per list box in a static dictionary. Setting the property to true
 * removes and then re-adds the Telerik drag handlers, and setting it to false removes them. When a
 * drag starts, the selected items and a DropIndicationDetails object go into the payload under the
 * keys "DraggedData" and "DropDetails". During a drag, the pointer's height within an item picks
 * Before, Inside or After, and the target is highlighted. Only external file drags are allowed,
 * and only when the registration setting permits font import. On drop, a DragDropEvent carrying
 * the source, target item context and position is published through the Prism event aggregator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Eldalor.UI.Behaviors;
using log4net;
using CommonServiceLocator;
using Prism.Events;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using GiveFeedbackEventArgs = Telerik.Windows.DragDrop.GiveFeedbackEventArgs;

namespace SetModule.Behaviors
{
    public class SetsDragDropBehavior
    {
        #region attached properties
        /// <summary>
        /// Registered with a change callback, so a value set from XAML reaches
        /// OnIsEnabledPropertyChanged and from there SetIsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SetsDragDropBehavior), new PropertyMetadata(OnIsEnabledPropertyChanged));

        /// <summary>
        /// Maps each list box to its own behavior instance, so its handlers can be removed later
        /// from the same instance that added them.
        /// </summary>
        static private Dictionary<RadListBox, SetsDragDropBehavior> instances = new Dictionary<RadListBox, SetsDragDropBehavior>();

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            // Fetches or creates the cached instance and binds it to this list box before its
            // handlers are added or removed.
            var instance = GetAttachedBehavior(obj as RadListBox);
            instance.AssociatedObject = obj as RadListBox;
            if (value)
                instance.Initialize();
            else
                instance.CleanUp();

            // When called from the change callback, the property already holds this value, so WPF
            // raises no second change for this write.
            obj.SetValue(IsEnabledProperty, value);
        }

        public static void OnIsEnabledPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SetIsEnabled(dependencyObject, (bool)e.NewValue);
        }

        /// <summary>
        /// Creates the instance on first request for a list box, then returns the cached one on
        /// every later call.
        /// </summary>
        static SetsDragDropBehavior GetAttachedBehavior(RadListBox listBox)
        {
            if (!instances.ContainsKey(listBox))
            {
                instances[listBox] = new SetsDragDropBehavior();
                instances[listBox].AssociatedObject = listBox;
            }

            return instances[listBox];
        }
        #endregion
        #region logger property
        /// <summary>
        /// Resolved on each access and named after the runtime type, so a subclass logs under its
        /// own name.
        /// </summary>
        protected virtual ILog Logger => LogManager.GetLogger(GetType());
        #endregion

        /// <summary>
        /// Row height that GetPosition divides into quarters; Initialize sets it to 24.
        /// </summary>
        public double ListBoxItemHeight { get; set; }
        private RadListBox _associatedObject;

        public RadListBox AssociatedObject
        {
            get { return _associatedObject; }
            set
            {
                _associatedObject = value;
            }
        }
        protected virtual void Initialize()
        {
            ListBoxItemHeight = 24;
            // Removing first stops a repeated enable from registering every handler twice.
            UnsubscribeFromDragDropEvents();
            SubscribeToDragDropEvents();
        }
        protected virtual void CleanUp()
        {
            UnsubscribeFromDragDropEvents();
        }
        private void SubscribeToDragDropEvents()
        {
            DragDropManager.AddDragInitializeHandler(AssociatedObject, OnDragInitialize);
            DragDropManager.AddGiveFeedbackHandler(AssociatedObject, OnGiveFeedback);
            DragDropManager.AddDropHandler(AssociatedObject, OnDrop);
            DragDropManager.AddDragOverHandler(AssociatedObject, OnDragOver);
            DragDropManager.AddDragLeaveHandler(AssociatedObject, OnDragLeave);
        }

        private void UnsubscribeFromDragDropEvents()
        {
            DragDropManager.RemoveDragInitializeHandler(AssociatedObject, OnDragInitialize);
            DragDropManager.RemoveGiveFeedbackHandler(AssociatedObject, OnGiveFeedback);
            DragDropManager.RemoveDropHandler(AssociatedObject, OnDrop);
            DragDropManager.RemoveDragOverHandler(AssociatedObject, OnDragOver);
            DragDropManager.RemoveDragLeaveHandler(AssociatedObject, OnDragLeave);
        }

        private void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            // This one instance becomes both the drag visual's content and the payload's
            // "DropDetails" entry, which OnDragOver later reads back.
            var dragDropIndicationDetails = new DropIndicationDetails();
            var list = (sender as RadListBox).SelectedItems;

            dragDropIndicationDetails.CurrentDraggedItem = list;
            // The payload starts with no data; the keys set here are the ones OnDrop and
            // OnDragOver look up.
            IDragPayload payload = DragDropPayloadManager.GeneratePayload(null);
            payload.SetData("DraggedData", list);
            payload.SetData("DropDetails", dragDropIndicationDetails);
            e.Data = payload;

            e.DragVisual = new DragVisual
            {
                Content = dragDropIndicationDetails,
                ContentTemplate = AssociatedObject.Resources["DraggedItemTemplate"] as DataTemplate
            };
            // Using the start point as the offset keeps the visual where it was relative to the
            // pointer when the drag began.
            e.DragVisualOffset = e.RelativeStartPoint;
            e.AllowedEffects = DragDropEffects.All;
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Marking the event handled keeps the arrow cursor for every drag effect.
            e.SetCursor(Cursors.Arrow);
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // FileDrop data is present only when files are dragged in from outside; null means a
            // drag of list items.
            object dropped = DragDropPayloadManager.GetDataFromObject(e.Data, DataFormats.FileDrop);
            RadListBoxItem item = (e.OriginalSource as FrameworkElement).ParentOfType<RadListBoxItem>();
            DropPosition position = item == null ? DropPosition.None : GetPosition(item, e.GetPosition(item));
            // Clears the highlight or border line that OnDragOver put on the target item.
            var lch = (Color) ColorConverter.ConvertFromString("#F5F5F5");
            item.Background = new SolidColorBrush(lch);
            item.BorderThickness = new Thickness(0d);
            if (dropped == null)
            {
                // Requires a non-None effect and the details object that OnDragInitialize stored.
                if (e.Effects != DragDropEffects.None && DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") is DropIndicationDetails)
                {
                    List<FaFont> sts;
                    object dragged = DragDropPayloadManager.GetDataFromObject(e.Data, "DraggedData");
                    // The dragged SelectedItems are read as an ObservableCollection of objects,
                    // and each element is then cast to FaFont.
                    var dd = dragged as ObservableCollection<object>;
                    var srcFonts = dd.ToList();
                    sts = srcFonts.Cast<FaFont>().ToList();

                    var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                    // Destination is the data context of the item under the pointer; subscribers
                    // to DragDropEvent act on the move.
                    eventAggregator.GetEvent<DragDropEvent>().Publish(new DragDropModel { Source = sts, Destination = item.DataContext, DropPosition = position });
                }
            }
            else
            {
                var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                // File drops send the dropped paths as the source, read as strings.
                eventAggregator.GetEvent<DragDropEvent>().Publish(new DragDropModel { Source = dropped as IEnumerable<string>, Destination = item.DataContext, DropPosition = position });
            }
        }
        /// <summary>
        /// With height 24, Y below 6 gives Before, Y above 18 gives After, and Y from 6 to 18
        /// inclusive gives Inside.
        /// </summary>
        private DropPosition GetPosition(RadListBoxItem item, Point point)
        {
            if (point.Y < ListBoxItemHeight / 4)
                return DropPosition.Before;

            if (point.Y > ListBoxItemHeight * 3 / 4)
                return DropPosition.After;

            return DropPosition.Inside;
        }
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            // Removes the drag highlight from the item the pointer has just left.
            RadListBoxItem item = (e.OriginalSource as FrameworkElement).ParentOfType<RadListBoxItem>();
            if (item != null)
            {
                var lch = (Color)ColorConverter.ConvertFromString("#F5F5F5");
                item.Background = new SolidColorBrush(lch);
                item.BorderThickness = new Thickness(0d);
            }
        }
        private void OnDragOver(object sender, DragEventArgs e)
        {
            DropIndicationDetails details = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;

            RadListBoxItem item = (e.OriginalSource as FrameworkElement).ParentOfType<RadListBoxItem>();
            DropPosition position = item == null ? DropPosition.None : GetPosition(item, e.GetPosition(item));

            // Starts as None; only an external file drag over an item, with font import allowed,
            // raises it to Copy.
            e.Effects = DragDropEffects.None;
            if (details == null)
            {
                // The registration setting decides whether file drops are accepted at all.
                if (ServiceLocator.Current.GetInstance<ISettingsService>().SoftwareRegistration.CanImportFonts)
                {
                    object dragged = DragDropPayloadManager.GetDataFromObject(e.Data, DataFormats.FileDrop);
                    if (dragged != null && item != null)
                    {
                        // Inside fills the whole item; Before and After instead draw a 3-pixel
                        // line on the top or bottom edge and reset the background.
                        if (position == DropPosition.Inside)
                        {
                            var lch = (Color)ColorConverter.ConvertFromString("#FFC9DEF5");
                            item.Background = new SolidColorBrush(lch);
                            item.BorderThickness = new Thickness(0d);
                        }
                        else if (position == DropPosition.Before)
                        {
                            item.BorderThickness = new Thickness(0, 3, 0, 0);
                            var clch = (Color)ColorConverter.ConvertFromString("#FFC9DEF5");
                            item.BorderBrush = new SolidColorBrush(clch);
                            clch = (Color)ColorConverter.ConvertFromString("#F5F5F5");
                            item.Background = new SolidColorBrush(clch);
                        }
                        else if (position == DropPosition.After)
                        {
                            item.BorderThickness = new Thickness(0, 0, 0, 3);
                            var clch = (Color)ColorConverter.ConvertFromString("#FFC9DEF5");
                            item.BorderBrush = new SolidColorBrush(clch);
                            clch = (Color)ColorConverter.ConvertFromString("#F5F5F5");
                            item.Background = new SolidColorBrush(clch);
                        }

                        e.Effects = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                }
                else
                    e.Effects = DragDropEffects.None;
            }
            // Ensures an object exists to receive the position and target item assigned below.
            if (details == null)
                details = new DropIndicationDetails();

            if (e.Effects == DragDropEffects.Copy)
            {
                // The hovered item is recorded only when the drop would be accepted.
                details.CurrentDraggedOverItem = item;
            }
            details.CurrentDropPosition = position;
            e.Handled = true;
        }
    }
}
