// Stand-in for Telerik UI for WPF: drag and drop (Telerik.Windows.DragDrop), written from its callers
// in this tree on top of WPF's own drag and drop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Maps the drag and drop calls used in this tree onto WPF's own drag and drop. Drop-target
    /// handlers are wrapped per element and routed event, so the same handler can be removed again.
    /// The first DragInitialize handler gives an element a DragSource. That DragSource watches the
    /// left button, raises DragInitialize once the pointer passes the system drag distance, and
    /// runs DoDragDrop with the Data a handler supplied. It then raises DragDropCompleted on the
    /// source with the resulting effect.
    /// </summary>
    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public delegate void GiveFeedbackEventHandler(object sender, GiveFeedbackEventArgs e);

    public delegate void DragDropCompletedEventHandler(object sender, DragDropCompletedEventArgs e);

    /// <summary>
    /// Raised (bubbling from the element under the mouse) when the mouse moves far enough with the
    /// left button held down. A handler that sets Data starts the drag.
    /// </summary>
    public class DragInitializeEventArgs : RoutedEventArgs
    {
        internal DragInitializeEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public object Data { get; set; }

        public object DragVisual { get; set; }

        public Point DragVisualOffset { get; set; }

        public Point RelativeStartPoint { get; internal set; }

        public DragDropEffects AllowedEffects { get; set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((DragInitializeEventHandler)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// Raised on the drag source once the drop is done or abandoned, with the resulting effect.
    /// </summary>
    public class DragDropCompletedEventArgs : RoutedEventArgs
    {
        internal DragDropCompletedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public object Data { get; internal set; }

        public DragDropEffects Effects { get; internal set; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((DragDropCompletedEventHandler)genericHandler)(genericTarget, this);
        }
    }

    /// <summary>
    /// The WPF drag event of a drop target, as the handlers see it.
    /// </summary>
    public class DragEventArgs : EventArgs
    {
        readonly System.Windows.DragEventArgs inner;

        internal DragEventArgs(System.Windows.DragEventArgs inner)
        {
            this.inner = inner;
        }

        public object Data
        {
            get { return inner.Data; }
        }

        public object OriginalSource
        {
            get { return inner.OriginalSource; }
        }

        public DragDropEffects Effects
        {
            get { return inner.Effects; }
            set { inner.Effects = value; }
        }

        public bool Handled
        {
            get { return inner.Handled; }
            set { inner.Handled = value; }
        }

        public Point GetPosition(IInputElement relativeTo)
        {
            return inner.GetPosition(relativeTo);
        }
    }

    public class GiveFeedbackEventArgs : EventArgs
    {
        readonly System.Windows.GiveFeedbackEventArgs inner;

        internal GiveFeedbackEventArgs(System.Windows.GiveFeedbackEventArgs inner)
        {
            this.inner = inner;
        }

        public bool Handled
        {
            get { return inner.Handled; }
            set { inner.Handled = value; }
        }

        public void SetCursor(Cursor cursor)
        {
            inner.UseDefaultCursors = false;
            Mouse.SetCursor(cursor);
        }
    }

    /// <summary>
    /// Shown beside the mouse pointer while a drag is under way.
    /// </summary>
    public class DragVisual : ContentControl
    {
        public DragVisual()
        {
            IsHitTestVisible = false;
        }
    }

    public interface IDragPayload : IDataObject
    {
    }

    public static class DragDropPayloadManager
    {
        /// <summary>
        /// A new, empty payload. The converter argument is not used.
        /// </summary>
        public static IDragPayload GeneratePayload(object dataConverter)
        {
            return new DragPayload();
        }

        /// <summary>
        /// The data stored in the drag data under the format, or null when there is none.
        /// </summary>
        public static object GetDataFromObject(object data, string format)
        {
            var dataObject = data as IDataObject;
            return dataObject != null && dataObject.GetDataPresent(format) ? dataObject.GetData(format) : null;
        }

        class DragPayload : IDragPayload
        {
            readonly DataObject inner = new DataObject();

            public object GetData(string format) { return inner.GetData(format); }
            public object GetData(Type format) { return inner.GetData(format); }
            public object GetData(string format, bool autoConvert) { return inner.GetData(format, autoConvert); }
            public bool GetDataPresent(string format) { return inner.GetDataPresent(format); }
            public bool GetDataPresent(Type format) { return inner.GetDataPresent(format); }
            public bool GetDataPresent(string format, bool autoConvert) { return inner.GetDataPresent(format, autoConvert); }
            public string[] GetFormats() { return inner.GetFormats(); }
            public string[] GetFormats(bool autoConvert) { return inner.GetFormats(autoConvert); }
            public void SetData(object data) { inner.SetData(data); }
            public void SetData(string format, object data) { inner.SetData(format, data); }
            public void SetData(Type format, object data) { inner.SetData(format, data); }
            public void SetData(string format, object data, bool autoConvert) { inner.SetData(format, data, autoConvert); }
        }
    }

    /// <summary>
    /// Adds and removes drag and drop handlers on elements. Drop and DragOver handlers also make the
    /// element accept drops. The first DragInitialize handler on an element makes it a drag source:
    /// pressing the left button and moving past the system drag distance raises DragInitialize,
    /// and a handler that sets Data starts a WPF drag with it.
    /// </summary>
    public static class DragDropManager
    {
        static readonly RoutedEvent DragInitializeEvent = EventManager.RegisterRoutedEvent(
            "DragInitialize", RoutingStrategy.Bubble, typeof(DragInitializeEventHandler), typeof(DragDropManager));

        static readonly RoutedEvent DragDropCompletedEvent = EventManager.RegisterRoutedEvent(
            "DragDropCompleted", RoutingStrategy.Bubble, typeof(DragDropCompletedEventHandler), typeof(DragDropManager));

        static readonly ConditionalWeakTable<DependencyObject, Dictionary<Tuple<RoutedEvent, Delegate>, Delegate>> wrappers =
            new ConditionalWeakTable<DependencyObject, Dictionary<Tuple<RoutedEvent, Delegate>, Delegate>>();

        static readonly ConditionalWeakTable<UIElement, DragSource> sources = new ConditionalWeakTable<UIElement, DragSource>();

        /// <summary>
        /// Any element that gets a DragInitialize handler becomes a drag source here, unlike
        /// Telerik, where the element also needs the DragDropManager.AllowDrag attached property
        /// set to true before a drag starts.
        /// </summary>
        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            var uiElement = (UIElement)element;
            sources.GetValue(uiElement, e => new DragSource(e));
            uiElement.AddHandler(DragInitializeEvent, handler);
        }

        public static void RemoveDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(DragInitializeEvent, handler);
        }

        public static void AddDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler)
        {
            ((UIElement)element).AddHandler(DragDropCompletedEvent, handler);
        }

        public static void RemoveDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(DragDropCompletedEvent, handler);
        }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDragHandler(element, UIElement.DropEvent, handler);
        }

        public static void RemoveDropHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, UIElement.DropEvent, handler);
        }

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDragHandler(element, UIElement.DragOverEvent, handler);
        }

        public static void RemoveDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, UIElement.DragOverEvent, handler);
        }

        public static void AddDragLeaveHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDragHandler(element, UIElement.DragLeaveEvent, handler);
        }

        public static void RemoveDragLeaveHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, UIElement.DragLeaveEvent, handler);
        }

        public static void AddGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            System.Windows.GiveFeedbackEventHandler wrapper = (s, e) => handler(s, new GiveFeedbackEventArgs(e));
            AddWrapped(element, UIElement.GiveFeedbackEvent, handler, wrapper);
        }

        public static void RemoveGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            RemoveWrapped(element, UIElement.GiveFeedbackEvent, handler);
        }

        /// <summary>
        /// Adding a Drop, DragOver or DragLeave handler sets AllowDrop on the element in this stub,
        /// whereas with Telerik the target must set AllowDrop itself.
        /// </summary>
        static void AddDragHandler(DependencyObject element, RoutedEvent routedEvent, DragEventHandler handler)
        {
            ((UIElement)element).AllowDrop = true;
            System.Windows.DragEventHandler wrapper = (s, e) => handler(s, new DragEventArgs(e));
            AddWrapped(element, routedEvent, handler, wrapper);
        }

        static void AddWrapped(DependencyObject element, RoutedEvent routedEvent, Delegate handler, Delegate wrapper)
        {
            var table = wrappers.GetOrCreateValue(element);
            var key = Tuple.Create(routedEvent, handler);
            if (table.ContainsKey(key))
                return;
            table[key] = wrapper;
            ((UIElement)element).AddHandler(routedEvent, wrapper);
        }

        static void RemoveWrapped(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            Dictionary<Tuple<RoutedEvent, Delegate>, Delegate> table;
            Delegate wrapper;
            var key = Tuple.Create(routedEvent, handler);
            if (wrappers.TryGetValue(element, out table) && table.TryGetValue(key, out wrapper))
            {
                table.Remove(key);
                ((UIElement)element).RemoveHandler(routedEvent, wrapper);
            }
        }

        /// <summary>
        /// Watches the mouse on one drag source element and runs the drag.
        /// </summary>
        class DragSource
        {
            readonly UIElement element;
            Point? start;
            object pressedSource;

            public DragSource(UIElement element)
            {
                this.element = element;
                element.PreviewMouseLeftButtonDown += (s, e) =>
                {
                    start = e.GetPosition(element);
                    pressedSource = e.OriginalSource;
                };
                element.PreviewMouseLeftButtonUp += (s, e) => start = null;
                element.PreviewMouseMove += OnMouseMove;
            }

            void OnMouseMove(object sender, MouseEventArgs e)
            {
                if (start == null || e.LeftButton != MouseButtonState.Pressed)
                {
                    start = null;
                    return;
                }
                var moved = e.GetPosition(element) - start.Value;
                if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                    return;

                var startPoint = start.Value;
                start = null;
                var origin = pressedSource as UIElement ?? element;
                var args = new DragInitializeEventArgs(DragInitializeEvent, origin)
                {
                    RelativeStartPoint = startPoint,
                    AllowedEffects = DragDropEffects.All
                };
                origin.RaiseEvent(args);
                if (args.Data == null)
                    return;

                var popup = ShowVisual(args);
                DragDropEffects effects;
                try
                {
                    effects = System.Windows.DragDrop.DoDragDrop(element, args.Data, args.AllowedEffects);
                }
                finally
                {
                    if (popup != null)
                        popup.Item1.IsOpen = false;
                    popup?.Item2();
                }
                element.RaiseEvent(new DragDropCompletedEventArgs(DragDropCompletedEvent, element) { Data = args.Data, Effects = effects });
            }

            /// <summary>
            /// Opens the drag visual in a popup over the source's window that follows the pointer
            /// while it is over that window. Returns the popup and the call that unhooks it.
            /// </summary>
            Tuple<Popup, Action> ShowVisual(DragInitializeEventArgs args)
            {
                var visual = args.DragVisual as UIElement;
                var window = Window.GetWindow(element);
                if (visual == null || window == null)
                    return null;
                var popup = new Popup
                {
                    Child = visual,
                    AllowsTransparency = true,
                    IsHitTestVisible = false,
                    Placement = PlacementMode.Relative,
                    PlacementTarget = window
                };
                var offset = args.DragVisualOffset;
                System.Windows.DragEventHandler follow = (s, e) =>
                {
                    var at = e.GetPosition(window);
                    popup.HorizontalOffset = at.X - offset.X;
                    popup.VerticalOffset = at.Y - offset.Y;
                };
                window.AddHandler(UIElement.PreviewDragOverEvent, follow, true);
                popup.IsOpen = true;
                return Tuple.Create<Popup, Action>(popup, () => window.RemoveHandler(UIElement.PreviewDragOverEvent, follow));
            }
        }
    }
}
