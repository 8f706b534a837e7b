// Stand-in for Telerik UI for WPF: docking (RadDocking, RadSplitContainer, RadPaneGroup, RadPane,
// RadDocumentPane, DockState), written from their callers in this tree and built from plain WPF parts.
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls.Docking
{
    public enum DockState
    {
        DockedLeft,
        DockedRight,
        DockedBottom
    }
}

namespace Telerik.Windows.Controls
{
    public class RadPane : ContentControl
    {
        /// <summary>
        /// Whether the pane is the one its group shows. Setting it brings the pane forward.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(RadPane),
                new PropertyMetadata(false, (d, e) =>
                {
                    var pane = (RadPane)d;
                    if ((bool)e.NewValue && pane.Parent is RadPaneGroup group)
                        group.SelectedItem = pane;
                }));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

    }

    public class RadDocumentPane : RadPane
    {
    }

    /// <summary>
    /// Holds panes as tabs. A hidden pane's tab is collapsed; the group collapses while it shows
    /// no pane.
    /// </summary>
    public class RadPaneGroup : TabControl
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var tab = element as TabItem;
            var pane = item as RadPane;
            if (tab != null && pane != null)
            {
                tab.SetBinding(VisibilityProperty, new System.Windows.Data.Binding("Visibility") { Source = pane });
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            var selected = e.NewItems?.OfType<RadPane>().LastOrDefault(p => p.IsSelected);
            if (selected != null)
                SelectedItem = selected;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            foreach (var pane in e.RemovedItems.OfType<RadPane>())
                pane.SetCurrentValue(RadPane.IsSelectedProperty, false);
            foreach (var pane in e.AddedItems.OfType<RadPane>())
                pane.SetCurrentValue(RadPane.IsSelectedProperty, true);
        }

        public void HideAllPanes()
        {
            foreach (var pane in Items.OfType<RadPane>())
                pane.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Collapsed;
        }

        public void ShowAllPanes()
        {
            foreach (var pane in Items.OfType<RadPane>())
                pane.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
            if (SelectedIndex < 0 && Items.Count > 0)
                SelectedIndex = 0;
        }
    }

    /// <summary>
    /// A column (left, right) or row (bottom) of pane groups at the edge of the docking.
    /// </summary>
    public class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty InitialPositionProperty =
            DependencyProperty.Register("InitialPosition", typeof(DockState), typeof(RadSplitContainer),
                new PropertyMetadata(DockState.DockedLeft, (d, e) => ((RadSplitContainer)d).ItemsPanel = Panel((DockState)e.NewValue)));

        static RadSplitContainer()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(RadSplitContainer), new FrameworkPropertyMetadata(Panel(DockState.DockedLeft)));
        }

        /// <summary>
        /// Groups share the length of the edge: stacked at the sides, side by side at the bottom.
        /// Collapsed groups take no share.
        /// </summary>
        static ItemsPanelTemplate Panel(DockState position)
        {
            var grid = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.UniformGrid));
            grid.SetValue(position == DockState.DockedBottom
                ? System.Windows.Controls.Primitives.UniformGrid.RowsProperty
                : System.Windows.Controls.Primitives.UniformGrid.ColumnsProperty, 1);
            return new ItemsPanelTemplate(grid);
        }

        /// <summary>
        /// A group without a size of its own gets a starting width (sides) or height (bottom).
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var group = element as RadPaneGroup;
            if (group == null)
                return;
            if (InitialPosition == DockState.DockedBottom)
            {
                if (double.IsNaN(group.Height))
                    group.Height = 220;
            }
            else if (double.IsNaN(group.Width))
            {
                group.Width = 260;
            }
        }

        public DockState InitialPosition
        {
            get { return (DockState)GetValue(InitialPositionProperty); }
            set { SetValue(InitialPositionProperty, value); }
        }
    }

    /// <summary>
    /// Lays its split containers along the edges named by their InitialPosition and fills the
    /// middle with a document group. Panes that arrive through PanesSource and that nobody has
    /// put in a group by the time the dispatcher is idle go to the document group; panes removed
    /// from PanesSource leave their group.
    /// </summary>
    public class RadDocking : ItemsControl
    {
        static RadDocking()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(RadDocking),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(DockPanel)))));
        }

        readonly RadPaneGroup documentHost = new RadPaneGroup { Name = "DocumentHost" };
        IEnumerable panesSource;

        public IEnumerable PanesSource
        {
            get { return panesSource; }
            set
            {
                if (panesSource is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnPanesSourceChanged;
                panesSource = value;
                if (panesSource is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnPanesSourceChanged;
                if (panesSource != null)
                    PlaceLater(panesSource.OfType<RadPane>().ToList());
            }
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Added last, so the dock panel gives it the space the edges leave.
            Items.Add(documentHost);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as RadSplitContainer;
            if (container == null)
                return;
            DockPanel.SetDock(container, container.InitialPosition == DockState.DockedLeft ? Dock.Left
                : container.InitialPosition == DockState.DockedRight ? Dock.Right : Dock.Bottom);
        }

        void OnPanesSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var pane in e.OldItems.OfType<RadPane>())
                    (pane.Parent as RadPaneGroup)?.Items.Remove(pane);
            }
            if (e.NewItems != null)
                PlaceLater(e.NewItems.OfType<RadPane>().ToList());
        }

        void PlaceLater(System.Collections.Generic.List<RadPane> panes)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                foreach (var pane in panes.Where(p => p.Parent == null && panesSource != null && panesSource.OfType<RadPane>().Contains(p)))
                    documentHost.Items.Add(pane);
            }));
        }

        IEnumerable Groups()
        {
            return Items.OfType<RadSplitContainer>().SelectMany(c => c.Items.OfType<RadPaneGroup>())
                .Concat(new[] { documentHost })
                .Where(g => !string.IsNullOrEmpty(g.Name));
        }

        static string PaneKey(RadPane pane)
        {
            return string.IsNullOrEmpty(pane.Name) ? pane.GetType().FullName : pane.Name;
        }

        /// <summary>
        /// Writes, for each named group, whether it is shown and which panes it holds (by name, else
        /// by type), with their visibility and which one is selected. The stream is left open at
        /// its end.
        /// </summary>
        public void SaveLayout(Stream destination)
        {
            var root = new XElement("RadDocking",
                Groups().Cast<RadPaneGroup>().Select(g => new XElement("Group",
                    new XAttribute("Name", g.Name),
                    new XAttribute("Visible", g.Visibility == Visibility.Visible),
                    g.Items.OfType<RadPane>().Select(p => new XElement("Pane",
                        new XAttribute("Key", PaneKey(p)),
                        new XAttribute("Visible", p.Visibility == Visibility.Visible),
                        new XAttribute("Selected", ReferenceEquals(g.SelectedItem, p)))))));
            using (var writer = XmlWriter.Create(destination, new XmlWriterSettings { CloseOutput = false, Indent = true }))
            {
                root.WriteTo(writer);
            }
        }

        /// <summary>
        /// Puts the panes named in a layout written by SaveLayout back into their groups with the
        /// saved visibility and selection. Panes and groups the layout does not name stay as they are.
        /// </summary>
        public void LoadLayout(Stream source)
        {
            var layout = XDocument.Load(source);
            var groups = Groups().Cast<RadPaneGroup>().ToList();
            var panes = groups.SelectMany(g => g.Items.OfType<RadPane>()).ToList();
            foreach (var groupElement in layout.Root.Elements("Group"))
            {
                var group = groups.FirstOrDefault(g => g.Name == (string)groupElement.Attribute("Name"));
                if (group == null)
                    continue;
                foreach (var paneElement in groupElement.Elements("Pane"))
                {
                    var pane = panes.FirstOrDefault(p => PaneKey(p) == (string)paneElement.Attribute("Key"));
                    if (pane == null)
                        continue;
                    if (pane.Parent != group)
                    {
                        (pane.Parent as RadPaneGroup)?.Items.Remove(pane);
                        group.Items.Add(pane);
                    }
                    pane.Visibility = (bool)paneElement.Attribute("Visible") ? Visibility.Visible : Visibility.Collapsed;
                    if ((bool)paneElement.Attribute("Selected"))
                        group.SelectedItem = pane;
                }
                group.Visibility = (bool)groupElement.Attribute("Visible") ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
