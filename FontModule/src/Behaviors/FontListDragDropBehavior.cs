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
    /// Attached behaviour for a RadGridView. It starts a drag of the selected fonts and accepts
    /// files dropped onto the grid, handing them to the grid's font set. There is one instance per
    /// grid.
    /// </summary>
    public class FontListDragDropBehavior
    {
        #region LoggerProperty
        protected virtual ILog Logger
        {
            get { return LogManager.GetLogger(GetType()); }
        }
        #endregion
        #region AssociatedObject

        private RadGridView _associatedObject;

        public RadGridView AssociatedObject
        {
            get { return _associatedObject; }
            set { _associatedObject = value; }
        }

        #endregion

        /// <summary>
        /// Keyed by grid, so toggling IsEnabled on the same grid always reuses one instance. The
        /// table holds its grids weakly, so an entry goes when its closed grid is collected.
        /// </summary>
        static ConditionalWeakTable<RadGridView, FontListDragDropBehavior> instances = new ConditionalWeakTable<RadGridView, FontListDragDropBehavior>();

        /// <summary>
        /// IsEnabled DependencyProperty definition.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled",
                typeof(bool),
                typeof(FontListDragDropBehavior),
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
            // The instance is fetched or created before handlers change, so AssociatedObject is
            // set when Initialize or CleanUp runs.
            var instance = FontListDragDropBehavior.GetAttachedBehavior(obj as RadGridView);
            instance.AssociatedObject = obj as RadGridView;

            if (value)
            {
                instance.Initialize();
            }
            else
            {
                instance.CleanUp();
            }
            // From the change callback the value already matches e.NewValue, so no second
            // notification fires. A direct call with a new value re-enters the callback.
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
        /// Gets an instance of the behavior attached to a grid.
        /// </summary>
        /// <param name="gridview"></param>
        /// <returns></returns>
        static FontListDragDropBehavior GetAttachedBehavior(RadGridView gridview)
        {
            return instances.GetValue(gridview, g => new FontListDragDropBehavior() { AssociatedObject = g });
        }

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// Override the method to hook up your functionality.
        /// </summary>
        protected virtual void Initialize()
        {
            // Initialize can run repeatedly for one grid. Removing first keeps a single copy of
            // each handler.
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
        /// The live SelectedItems collection goes under "DraggedData". A DropIndicationDetails goes
        /// under "DropDetails" for the drag visual and OnDragOver.
        /// </summary>
        void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {

            RadGridView sourceGrid = sender as RadGridView;
            var fonts = sourceGrid.SelectedItems;
            // Every selected item must be a FaFont, or Cast throws during drag setup.
            var fontCollection = fonts.Cast<FaFont>().ToList();
            var dropDetails = new DropIndicationDetails();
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
            // All effects are offered here. OnDragOver narrows each target to None or Copy.
            e.AllowedEffects = DragDropEffects.All;
        }
        void OnGiveFeedback(object sender, Telerik.Windows.DragDrop.GiveFeedbackEventArgs e)
        {
            // The arrow cursor is forced for every effect. Handled keeps the default cursor from
            // overriding it.
            e.SetCursor(System.Windows.Input.Cursors.Arrow);
            e.Handled = true;
        }
        /// <summary>
        /// Only Windows file drops are acted on. An in-app font drag has no FileDrop data and
        /// publishes nothing. Failures are logged, and the drop is always marked handled.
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
                            // The target set comes from the FontListViewModel of the grid under
                            // the drop point.
                            var target = ((e.OriginalSource as FrameworkElement).ParentOfType<RadGridView>().DataContext as FontListViewModel).Set;

                            // A My Set (SetType 1) is kept. A drop on any other set goes to a new import
                            // set (SetType 2); the set shown keeps its own type.
                            if (target.SetType != (long)EntityEnums.SetType.MyFontSet)
                                target = new FaFontSet { SetType = (long)EntityEnums.SetType.ImportFontsSet };

                            var notificationEvent = ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<DragDropEvent>();

                            // The import is delegated to the DragDropEvent subscribers. This class
                            // touches no files.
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
        /// A "DraggedData" payload means an in-app font drag. Anything else is an external drop.
        /// </summary>
        void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            var payload = DragDropPayloadManager.GetDataFromObject(e.Data, "DraggedData");
            if (payload != null)
            {
                // The null-conditional chain yields null when ItemsSource is not a CollectionView
                // or has no current item. The comparison below then fails, and Effects become
                // None.
                Type type = (this.AssociatedObject.ItemsSource as System.Windows.Data.CollectionView)?.CurrentItem?.GetType();

                if (payload.GetType() != type)
                {
                    e.Effects = DragDropEffects.None;
                }


                var dragDropDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;

                // The shared details make the drag visual show this grid as the target, with an
                // Inside position.
                dragDropDetails.CurrentDraggedOverItem = AssociatedObject;
                dragDropDetails.CurrentDropPosition = DropPosition.Inside;
            }
            else
            {
                // External data gets Copy only when the registration allows importing fonts.
                if (ServiceLocator.Current.GetInstance<ISettingsService>().SoftwareRegistration.CanImportFonts)
                {
                    var fileNames = DragDropPayloadManager.GetDataFromObject(e.Data, "FileName");
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }


            }

            // Unlike the list box behaviour, both paths mark the event handled.
            e.Handled = true;
        }
    }
}
