// Stand-in for Telerik UI for WPF: the ribbon (RadRibbonView, its tabs, groups and buttons), written
// from its callers in this tree on top of WPF's tab control and buttons.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Telerik.Windows.Controls
{
    public class RadRibbonView : TabControl
    {
    }

    /// <summary>
    /// A ribbon tab: its groups stand side by side.
    /// </summary>
    [ContentProperty("Items")]
    public class RadRibbonTab : TabItem
    {
        readonly ItemsControl groups = new ItemsControl
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)) { })
        };

        public RadRibbonTab()
        {
            ((FrameworkElementFactory)groups.ItemsPanel.VisualTree).SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            Content = groups;
        }

        public ItemCollection Items
        {
            get { return groups.Items; }
        }
    }

    /// <summary>
    /// A row of ribbon buttons with its header underneath.
    /// </summary>
    public class RadRibbonGroup : HeaderedItemsControl
    {
        static RadRibbonGroup()
        {
            TemplateProperty.OverrideMetadata(typeof(RadRibbonGroup), new FrameworkPropertyMetadata(Templates.Parse(
                "<ControlTemplate TargetType='t:RadRibbonGroup'>" +
                "  <Border BorderBrush='{x:Static SystemColors.ActiveBorderBrush}' BorderThickness='0,0,1,0' Padding='4,2'>" +
                "    <DockPanel>" +
                "      <ContentPresenter DockPanel.Dock='Bottom' ContentSource='Header' HorizontalAlignment='Center'/>" +
                "      <ItemsPresenter/>" +
                "    </DockPanel>" +
                "  </Border>" +
                "</ControlTemplate>")));
            ItemsPanelProperty.OverrideMetadata(typeof(RadRibbonGroup), new FrameworkPropertyMetadata(
                new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)))));
        }
    }

    public class RadRibbonButton : Button
    {
    }

    public class RadRibbonToggleButton : ToggleButton
    {
    }

    public class RadRibbonRadioButton : RadioButton
    {
    }
}
