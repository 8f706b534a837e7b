// Stand-in for Telerik UI for WPF: list controls (RadGridView, RadListBox, RadTreeView, RadComboBox,
// RadContextMenu and their items), DropPosition and the ParentOfType extension, written from their
// callers in this tree on top of the WPF controls of the same kind.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public enum DropPosition
    {
        Before,
        Inside,
        After,
        None,
        Invalid
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T (the element itself excluded), following the visual tree
        /// and, where there is none, the logical tree.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var current = element == null ? null : Parent(element);
            while (current != null && !(current is T))
                current = Parent(current);
            return current as T;
        }

        static DependencyObject Parent(DependencyObject element)
        {
            var visualParent = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return visualParent ?? LogicalTreeHelper.GetParent(element);
        }
    }

    /// <summary>
    /// Keeps a collection that follows the control's selection, in selection order.
    /// </summary>
    static class SelectionMirror
    {
        public static void Apply(ObservableCollection<object> mirror, SelectionChangedEventArgs e)
        {
            foreach (var item in e.RemovedItems)
                mirror.Remove(item);
            foreach (var item in e.AddedItems)
                if (!mirror.Contains(item))
                    mirror.Add(item);
        }
    }

    public class RadGridView : GridViewDataControl
    {
    }

    public class RadListBox : ListBox
    {
        readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        public new ObservableCollection<object> SelectedItems
        {
            get { return selectedItems; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionMirror.Apply(selectedItems, e);
            base.OnSelectionChanged(e);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadListBoxItem;
        }
    }

    public class RadListBoxItem : ListBoxItem
    {
    }

    public class RadTreeViewItemPreparedEventArgs : EventArgs
    {
        public RadTreeViewItemPreparedEventArgs(RadTreeViewItem preparedItem)
        {
            PreparedItem = preparedItem;
        }

        public RadTreeViewItem PreparedItem { get; private set; }
    }

    /// <summary>
    /// Raises ItemPrepared for every item container it or its items make, at any depth.
    /// </summary>
    public class RadTreeView : TreeView
    {
        /// <summary>
        /// The selected data item; setting it selects that item's container when it exists, and
        /// setting null deselects the selected one.
        /// </summary>
        public static new readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((RadTreeView)d).Select(e.NewValue)));

        public new object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            SetCurrentValue(SelectedItemProperty, base.SelectedItem);
        }

        void Select(object item)
        {
            if (ReferenceEquals(item, base.SelectedItem))
                return;
            var container = FindContainer(this, item ?? base.SelectedItem);
            if (container != null)
                container.IsSelected = item != null;
        }

        static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem found)
                return found;
            foreach (var child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childContainer
                    && FindContainer(childContainer, item) is TreeViewItem deeper)
                    return deeper;
            }
            return null;
        }

        public event EventHandler<RadTreeViewItemPreparedEventArgs> ItemPrepared;

        internal void OnItemPrepared(RadTreeViewItem item)
        {
            ItemPrepared?.Invoke(this, new RadTreeViewItemPreparedEventArgs(item));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is RadTreeViewItem treeItem)
                OnItemPrepared(treeItem);
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// The data item this container shows.
        /// </summary>
        public object Item
        {
            get
            {
                var owner = ItemsControl.ItemsControlFromItemContainer(this);
                var item = owner?.ItemContainerGenerator.ItemFromContainer(this);
                return item == null || item == DependencyProperty.UnsetValue ? DataContext : item;
            }
        }

        /// <summary>
        /// The container of the parent item, or null for a top-level item.
        /// </summary>
        public RadTreeViewItem ParentItem
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as RadTreeViewItem; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var treeItem = element as RadTreeViewItem;
            ItemsControl owner = this;
            while (owner is RadTreeViewItem)
                owner = ItemsControl.ItemsControlFromItemContainer(owner);
            if (treeItem != null)
                (owner as RadTreeView)?.OnItemPrepared(treeItem);
        }
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadMenuItem : MenuItem
    {
        static readonly ControlTemplate SeparatorTemplate =
            new ControlTemplate(typeof(RadMenuItem)) { VisualTree = new FrameworkElementFactory(typeof(Separator)) };

        bool isSeparator;

        /// <summary>
        /// A separator item draws a line and cannot be chosen.
        /// </summary>
        public bool IsSeparator
        {
            get { return isSeparator; }
            set
            {
                isSeparator = value;
                if (value)
                {
                    Template = SeparatorTemplate;
                    IsEnabled = false;
                    Focusable = false;
                }
                else
                {
                    ClearValue(TemplateProperty);
                    ClearValue(IsEnabledProperty);
                    ClearValue(FocusableProperty);
                }
            }
        }
    }

    /// <summary>
    /// A context menu set on an element through the ContextMenu attached property. It remembers the
    /// element the user right-clicked, which GetClickedElement reads.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static new readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
                new PropertyMetadata(OnContextMenuChanged));

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null)
                return;
            element.ContextMenuOpening -= OnTargetContextMenuOpening;
            element.ContextMenu = e.NewValue as RadContextMenu;
            if (e.NewValue != null)
                element.ContextMenuOpening += OnTargetContextMenuOpening;
        }

        static void OnTargetContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var menu = GetContextMenu((DependencyObject)sender);
            if (menu != null)
                menu.clickedSource = e.OriginalSource as DependencyObject;
        }

        DependencyObject clickedSource;

        /// <summary>
        /// The clicked element itself or its nearest ancestor of type T; null when there is none.
        /// </summary>
        public T GetClickedElement<T>() where T : DependencyObject
        {
            return clickedSource as T ?? clickedSource.ParentOfType<T>();
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A data grid whose rows are GridViewRows and whose FilterDescriptors filter the rows shown
    /// (all descriptors must match).
    /// </summary>
    public class GridViewDataControl : DataGrid
    {
        readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        readonly FilterDescriptorCollection filterDescriptors = new FilterDescriptorCollection();

        public GridViewDataControl()
        {
            filterDescriptors.Changed += (s, e) => ApplyFilter();
        }

        public FilterDescriptorCollection FilterDescriptors
        {
            get { return filterDescriptors; }
        }

        public new ObservableCollection<object> SelectedItems
        {
            get { return selectedItems; }
        }

        void ApplyFilter()
        {
            if (filterDescriptors.Count == 0)
                Items.Filter = null;
            else
                Items.Filter = item => filterDescriptors.All(d => d.Matches(item));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionMirror.Apply(selectedItems, e);
            base.OnSelectionChanged(e);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }
    }

    public class GridViewRow : DataGridRow
    {
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A column showing each row through its CellTemplate.
    /// </summary>
    public class GridViewColumn : DataGridTemplateColumn
    {
    }

    /// <summary>
    /// A text column showing the member that DataMemberBinding names.
    /// </summary>
    public class GridViewDataColumn : DataGridTextColumn
    {
        public System.Windows.Data.Binding DataMemberBinding
        {
            get { return Binding as System.Windows.Data.Binding; }
            set { Binding = value; }
        }
    }
}
