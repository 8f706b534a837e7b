using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Eldalor.UI.Behaviors;
using FontModule.ViewModels;
using log4net;
using CommonServiceLocator;
using Prism.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;

namespace FontModule.Behaviors
{
    /// <summary>
    /// Attached behaviour for a RadListBox. It starts a drag of the selected fonts and accepts
    /// files dropped onto the list, handing them to the list's font set. There is one instance per
    /// list box.
    /// </summary>
    public class FontListBoxDragDropBehavior
    {
        #region LoggerProperty
        protected virtual ILog Logger
        {
            get { return LogManager.GetLogger(GetType()); }
        }
        #endregion
        #region AssociatedObject

        private RadListBox _associatedObject;

        public RadListBox AssociatedObject
        {
            get { return _associatedObject; }
            set { _associatedObject = value; }
        }

        #endregion

        /// <summary>
        /// Keyed by list box, so toggling IsEnabled on the same list box always reuses one
        /// instance. The table holds its list boxes weakly, so an entry goes when its closed list
        /// box is collected.
        /// </summary>
        static ConditionalWeakTable<RadListBox, FontListBoxDragDropBehavior> instances = new ConditionalWeakTable<RadListBox, FontListBoxDragDropBehavior>();

        /// <summary>
        /// IsEnabled DependencyProperty definition.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled",
                typeof(bool),
                typeof(FontListBoxDragDropBehavior),
                new PropertyMetadata(OnIsEnabledPropertyChanged));

        /// <summary>
        /// Gets the value of the IsEnabled dependency property for the specified UI element.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Sets the value of the IsEnabled dependency property for the specified UI element.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            // The instance is fetched or created before handlers are added or removed, so
            // AssociatedObject is set when Initialize or CleanUp runs.
            var instance = FontListBoxDragDropBehavior.GetAttachedBehavior(obj as RadListBox);
            instance.AssociatedObject = obj as RadListBox;

            if (value)
            {
                instance.Initialize();
            }
            else
            {
                instance.CleanUp();
            }
            // From the change callback the stored value already equals e.NewValue, so this write
            // raises no second notification. A direct call with a new value goes through the
            // callback again, and Initialize or CleanUp repeats.
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Called when the value of the IsEnabled property changes.
        /// </summary>
        public static void OnIsEnabledPropertyChanged(
            DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            SetIsEnabled(dependencyObject, (bool)e.NewValue);
        }

        /// <summary>
        /// Gets an instance of the behavior attached to a list box.
        /// </summary>
        /// <param name="listBox"></param>
        /// <returns></returns>
        static FontListBoxDragDropBehavior GetAttachedBehavior(RadListBox listBox)
        {
            return instances.GetValue(listBox, g => new FontListBoxDragDropBehavior() { AssociatedObject = g });
        }

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// Override the method to hook up your functionality.
        /// </summary>
        protected virtual void Initialize()
        {
            // Initialize can run more than once for one list box. Removing before adding keeps
            // exactly one copy of each handler.
            this.UnsubscribeFromDragDropEvents();
            this.SubscribeToDragDropEvents();
        }

        protected virtual void CleanUp()
        {
            this.UnsubscribeFromDragDropEvents();
        }

        void SubscribeToDragDropEvents()
        {
            DragDropManager.AddDragInitializeHandler(AssociatedObject, OnDragInitialize);
            DragDropManager.AddGiveFeedbackHandler(AssociatedObject, OnGiveFeedback);
            DragDropManager.AddDropHandler(AssociatedObject, OnDrop);
            DragDropManager.AddDragOverHandler(AssociatedObject, OnDragOver);
        }

        void UnsubscribeFromDragDropEvents()
        {
            DragDropManager.RemoveDragInitializeHandler(AssociatedObject, OnDragInitialize);
            DragDropManager.RemoveGiveFeedbackHandler(AssociatedObject, OnGiveFeedback);
            DragDropManager.RemoveDropHandler(AssociatedObject, OnDrop);
            DragDropManager.RemoveDragOverHandler(AssociatedObject, OnDragOver);
        }

        /// <summary>
        /// The payload carries the live SelectedItems collection under "DraggedData", plus one
        /// DropIndicationDetails under "DropDetails". OnDragOver updates those details, and the
        /// drag visual template shows them.
        /// </summary>
        void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            var dropDetails = new DropIndicationDetails();

            RadListBox sourceListBox = sender as RadListBox;

            var fonts = sourceListBox.SelectedItems;
            // Every selected item must be a FaFont, or Cast throws while the drag is being set up.
            var fontCollection = fonts.Cast<FaFont>().ToList();

            dropDetails.CurrentDraggedItem = fonts;
            var dragData = DragDropPayloadManager.GeneratePayload(null);
            dragData.SetData("DraggedData", fonts);
            dragData.SetData("DropDetails", dropDetails);

            e.Data = dragData;
            //dragVisual is the object that will move in top of the application when dragging

            e.DragVisual = new DragVisual()
            {
                Content = dropDetails,
                ContentTemplate = AssociatedObject.Resources["DraggedItemTemplate"] as DataTemplate
            };
            //e.DragVisualOffset returns where you press in the grid item
            e.DragVisualOffset = e.RelativeStartPoint;
            // All effects are offered here. OnDragOver then narrows each target to None or Copy.
            e.AllowedEffects = DragDropEffects.All;
        }
        void OnGiveFeedback(object sender, Telerik.Windows.DragDrop.GiveFeedbackEventArgs e)
        {
            // The arrow cursor is shown whatever the current effect. Handled stops the default
            // feedback cursor from replacing it.
            e.SetCursor(System.Windows.Input.Cursors.Arrow);
            e.Handled = true;
        }
        /// <summary>
        /// Only Windows file drops are acted on. A font drag from a list carries no FileDrop data,
        /// so nothing is published for it. Any failure is logged, and the drop is always marked
        /// handled.
        /// </summary>
        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            try
            {
                var newData = DragDropPayloadManager.GetDataFromObject(e.Data, DataFormats.FileDrop);

                if (newData != null)
                {
                    var newFiles = newData as IEnumerable<string>;

                    if (newFiles != null)
                    {
                        // The target set belongs to the FontListViewModel of the list box that
                        // contains the drop point, not necessarily this behaviour's list box.
                        var target = ((e.OriginalSource as FrameworkElement).ParentOfType<RadListBox>().DataContext as FontListViewModel).Set;

                        // A My Set (SetType 1) is kept. A drop on any other set goes to a new import
                        // set (SetType 2); the set shown keeps its own type.
                        if (target.SetType != (long)EntityEnums.SetType.MyFontSet)
                            target = new FaFontSet { SetType = (long)EntityEnums.SetType.ImportFontsSet };

                        var notificationEvent = ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<DragDropEvent>();

                        // The import is delegated to whoever handles DragDropEvent. This class
                        // does no file work itself.
                        notificationEvent.Publish(new DragDropModel() { Source = newFiles, Destination = target, DropPosition = DropPosition.Inside });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                e.Handled = true;
            }


        }
        /// <summary>
        /// A payload under "DraggedData" means an in-app font drag. Anything else is treated as an
        /// external drop, gated by the registration's import permission.
        /// </summary>
        void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            var payload = DragDropPayloadManager.GetDataFromObject(e.Data, "DraggedData");
            if (payload != null)
            {
                // ItemsSource is expected to be a CollectionView. The checks below run only when
                // it has a current item.
                if ((AssociatedObject.ItemsSource as System.Windows.Data.CollectionView).CurrentItem != null)
                {

                    var type = (AssociatedObject.ItemsSource as System.Windows.Data.CollectionView).CurrentItem.GetType();


                    if (payload.GetType() != type)
                    {
                        e.Effects = DragDropEffects.None;
                    }


                    var dragDropDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;

                    // The shared details object makes the drag visual show this list box as the
                    // target, with an Inside position.
                    dragDropDetails.CurrentDraggedOverItem = AssociatedObject;
                    dragDropDetails.CurrentDropPosition = DropPosition.Inside;
                }
                // Handled is set only on the in-app path. External drags leave the event unhandled
                // here.
                e.Handled = true;
            }
            else
            {
                // External data gets Copy only when the registration allows importing fonts;
                // otherwise it gets None.
                if (ServiceLocator.Current.GetInstance<ISettingsService>().SoftwareRegistration.CanImportFonts == true)
                {
                    var fileNames = DragDropPayloadManager.GetDataFromObject(e.Data, "FileName");
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }


        }
    }



}
