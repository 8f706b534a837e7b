// Stand-in for Telerik UI for WPF: simple controls (buttons, sliders, pickers, the busy indicator, the
// password box, the rich text box), written from their callers in this tree on top of WPF controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Documents.UI;

namespace Telerik.Windows.Documents.UI
{
    /// <summary>
    /// Rebuilds the Telerik input controls used in this tree from WPF controls. Several are plain
    /// subclasses. The others assemble WPF parts in code, or in XAML templates read by
    /// Templates.Parse, which maps the t: prefix to this assembly's controls.
    /// </summary>
    public enum PrintMode
    {
        /// <summary>Through the system print dialog.</summary>
        Native
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadSlider : Slider
    {
    }

    public class RadProgressBar : ProgressBar
    {
    }

    /// <summary>
    /// Built on WPF's RichTextBox, so Document is a FlowDocument. Telerik's RadRichTextBox is not a
    /// RichTextBox and keeps its own RadDocument model.
    /// </summary>
    public class RadRichTextBox : RichTextBox
    {
        /// <summary>
        /// Prints a copy of the document through the system print dialog; nothing is printed when
        /// the user cancels.
        /// </summary>
        public void Print(string documentName, PrintMode printMode)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;
            var copy = (FlowDocument)XamlReader.Parse(XamlWriter.Save(Document));
            copy.PageWidth = dialog.PrintableAreaWidth;
            copy.PageHeight = dialog.PrintableAreaHeight;
            copy.ColumnWidth = double.PositiveInfinity;
            dialog.PrintDocument(((IDocumentPaginatorSource)copy).DocumentPaginator, documentName);
        }
    }

    /// <summary>
    /// Shows its content and, while IsBusy, covers it with BusyContent and a progress bar.
    /// </summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(RadBusyIndicator));

        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(true));

        /// <summary>
        /// The overlay shows as soon as IsBusy becomes true. Telerik's RadBusyIndicator first waits
        /// for the delay set by DisplayAfter, which is short but not zero by default.
        /// </summary>
        static RadBusyIndicator()
        {
            TemplateProperty.OverrideMetadata(typeof(RadBusyIndicator), new FrameworkPropertyMetadata(Templates.Parse(
                "<ControlTemplate TargetType='t:RadBusyIndicator'>" +
                "  <ControlTemplate.Resources><BooleanToVisibilityConverter x:Key='visible'/></ControlTemplate.Resources>" +
                "  <Grid>" +
                "    <ContentPresenter/>" +
                "    <Border Background='#A0FFFFFF' Visibility='{Binding IsBusy, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource visible}}'>" +
                "      <StackPanel HorizontalAlignment='Center' VerticalAlignment='Center'>" +
                "        <ContentPresenter Content='{TemplateBinding BusyContent}' HorizontalAlignment='Center'/>" +
                "        <ProgressBar Width='180' Height='12' Margin='0,6,0,0' IsIndeterminate='{TemplateBinding IsIndeterminate}'/>" +
                "      </StackPanel>" +
                "    </Border>" +
                "  </Grid>" +
                "</ControlTemplate>")));
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
    }

    public enum ShowPasswordButtonVisibilityMode
    {
        Always,
        Never
    }

    /// <summary>
    /// A password box with an optional button that shows the password as plain text while it is
    /// checked. PasswordChanged is raised whenever the password changes.
    /// </summary>
    public class RadPasswordBox : ContentControl
    {
        public static readonly RoutedEvent PasswordChangedEvent = EventManager.RegisterRoutedEvent(
            "PasswordChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadPasswordBox));

        public static readonly DependencyProperty ShowPasswordButtonVisibilityProperty =
            DependencyProperty.Register("ShowPasswordButtonVisibility", typeof(ShowPasswordButtonVisibilityMode), typeof(RadPasswordBox),
                new PropertyMetadata(ShowPasswordButtonVisibilityMode.Never, (d, e) => ((RadPasswordBox)d).UpdateButton()));

        readonly PasswordBox hidden = new PasswordBox();
        readonly TextBox plain = new TextBox { Visibility = Visibility.Collapsed };
        readonly ToggleButton reveal = new ToggleButton { Content = "Show", Padding = new Thickness(4, 0, 4, 0), Visibility = Visibility.Collapsed };

        public RadPasswordBox()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(hidden);
            grid.Children.Add(plain);
            Grid.SetColumn(reveal, 1);
            grid.Children.Add(reveal);
            Content = grid;

            hidden.PasswordChanged += (s, e) =>
            {
                if (plain.Text != hidden.Password)
                    plain.Text = hidden.Password;
                RaiseEvent(new RoutedEventArgs(PasswordChangedEvent, this));
            };
            plain.TextChanged += (s, e) =>
            {
                if (hidden.Password != plain.Text)
                    hidden.Password = plain.Text;
            };
            reveal.Checked += (s, e) => { plain.Visibility = Visibility.Visible; hidden.Visibility = Visibility.Collapsed; };
            reveal.Unchecked += (s, e) => { hidden.Visibility = Visibility.Visible; plain.Visibility = Visibility.Collapsed; };
        }

        public event RoutedEventHandler PasswordChanged
        {
            add { AddHandler(PasswordChangedEvent, value); }
            remove { RemoveHandler(PasswordChangedEvent, value); }
        }

        public string Password
        {
            get { return hidden.Password; }
            set { hidden.Password = value ?? string.Empty; }
        }

        public ShowPasswordButtonVisibilityMode ShowPasswordButtonVisibility
        {
            get { return (ShowPasswordButtonVisibilityMode)GetValue(ShowPasswordButtonVisibilityProperty); }
            set { SetValue(ShowPasswordButtonVisibilityProperty, value); }
        }

        void UpdateButton()
        {
            var show = ShowPasswordButtonVisibility == ShowPasswordButtonVisibilityMode.Always;
            reveal.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (!show)
                reveal.IsChecked = false;
        }
    }

    /// <summary>
    /// Picks a colour from the named system colours; SelectedColor follows the choice (a colour
    /// set from outside that is not listed is added to the list).
    /// </summary>
    public class RadColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(RadColorPicker),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((RadColorPicker)d).Select((Color)e.NewValue)));

        /// <summary>
        /// A combo box listing the named WPF colours, whereas Telerik's RadColorPicker is a
        /// drop-down button with a colour palette.
        /// </summary>
        public RadColorPicker()
        {
            foreach (var color in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => (Color)p.GetValue(null)).Distinct())
                Items.Add(color);
            ItemTemplate = (DataTemplate)Templates.Parse(
                "<DataTemplate><Border Width='40' Height='14' BorderBrush='Gray' BorderThickness='1'>" +
                "<Border.Background><SolidColorBrush Color='{Binding}'/></Border.Background></Border></DataTemplate>");
            Select(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        void Select(Color color)
        {
            if (!Items.Contains(color))
                Items.Add(color);
            SelectedItem = color;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is Color color && color != SelectedColor)
                SetCurrentValue(SelectedColorProperty, color);
        }
    }

    /// <summary>
    /// A number typed in a text box or stepped by SmallChange with the up and down buttons,
    /// kept between Minimum and Maximum (by default 0 and no upper limit).
    /// </summary>
    public class RadNumericUpDown : RangeBase
    {
        static RadNumericUpDown()
        {
            MaximumProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            // Value here is a plain double that starts at 0. Telerik's RadNumericUpDown has a
            // nullable Value, so there the box can be left empty.
            ValueProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            TemplateProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(Templates.Parse(
                "<ControlTemplate TargetType='t:RadNumericUpDown'>" +
                "  <Grid>" +
                "    <Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>" +
                "    <Grid.RowDefinitions><RowDefinition/><RowDefinition/></Grid.RowDefinitions>" +
                "    <TextBox Grid.RowSpan='2' MinWidth='40' Text='{Binding Value, RelativeSource={RelativeSource TemplatedParent}, UpdateSourceTrigger=LostFocus}'/>" +
                "    <RepeatButton Grid.Column='1' Content='&#x25B2;' FontSize='7' Command='ScrollBar.LineUpCommand'/>" +
                "    <RepeatButton Grid.Column='1' Grid.Row='1' Content='&#x25BC;' FontSize='7' Command='ScrollBar.LineDownCommand'/>" +
                "  </Grid>" +
                "</ControlTemplate>")));
            SmallChangeProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(1d));
        }

        public RadNumericUpDown()
        {
            CommandBindings.Add(new System.Windows.Input.CommandBinding(ScrollBar.LineUpCommand, (s, e) => Value += SmallChange));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(ScrollBar.LineDownCommand, (s, e) => Value -= SmallChange));
        }
    }

    /// <summary>
    /// A rating from 0 to 5 in whole steps.
    /// </summary>
    public class RadRating : Slider
    {
        /// <summary>
        /// A slider that snaps to whole steps, whereas Telerik's RadRating is an items control that
        /// draws a row of star items.
        /// </summary>
        public RadRating()
        {
            Minimum = 0;
            Maximum = 5;
            TickFrequency = 1;
            IsSnapToTickEnabled = true;
            TickPlacement = TickPlacement.BottomRight;
        }
    }

    /// <summary>
    /// Shows SelectedItems as tokens (each with a remove button) followed by a text box for
    /// SearchText. While SearchText is not empty, the ItemsSource entries whose display text
    /// (DisplayMemberPath) contains it and that are not selected are offered below; clicking one
    /// selects it. SelectionChanged is raised whenever SelectedItems changes.
    /// </summary>
    public class RadAutoCompleteBox : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(RadAutoCompleteBox),
                new PropertyMetadata((d, e) => ((RadAutoCompleteBox)d).Suggest()));

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList), typeof(RadAutoCompleteBox),
                new PropertyMetadata((d, e) => ((RadAutoCompleteBox)d).OnSelectedItemsChanged((IList)e.OldValue, (IList)e.NewValue)));

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(RadAutoCompleteBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((RadAutoCompleteBox)d).Suggest()));

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(RadAutoCompleteBox));

        readonly ItemsControl tokens = new ItemsControl();
        readonly TextBox search = new TextBox { MinWidth = 80, BorderThickness = new Thickness(0) };
        readonly ListBox suggestions = new ListBox { MaxHeight = 200 };
        readonly Popup popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public RadAutoCompleteBox()
        {
            tokens.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            var token = new FrameworkElementFactory(typeof(StackPanel));
            token.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            token.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new DisplayConverter(this) });
            token.AppendChild(text);
            var remove = new FrameworkElementFactory(typeof(Button));
            remove.SetValue(ContentProperty, "\u00D7");
            remove.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            remove.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => SelectedItems?.Remove(((FrameworkElement)s).DataContext)));
            token.AppendChild(remove);
            tokens.ItemTemplate = new DataTemplate { VisualTree = token };

            suggestions.SetBinding(ItemsControl.DisplayMemberPathProperty, new Binding("DisplayMemberPath") { Source = this });
            suggestions.PreviewMouseLeftButtonUp += (s, e) =>
            {
                var item = suggestions.SelectedItem;
                if (item != null && SelectedItems != null && !SelectedItems.Contains(item))
                    SelectedItems.Add(item);
                popup.IsOpen = false;
                SetCurrentValue(SearchTextProperty, string.Empty);
            };
            popup.Child = suggestions;
            popup.PlacementTarget = this;

            search.SetBinding(TextBox.TextProperty, new Binding("SearchText") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var panel = new WrapPanel();
            panel.Children.Add(tokens);
            panel.Children.Add(search);
            Content = new Border { BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = panel };
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        string Display(object item)
        {
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath))
                return item?.ToString() ?? string.Empty;
            var property = System.ComponentModel.TypeDescriptor.GetProperties(item)[DisplayMemberPath];
            return property?.GetValue(item)?.ToString() ?? string.Empty;
        }

        void OnSelectedItemsChanged(IList oldItems, IList newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnSelectionCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnSelectionCollectionChanged;
            tokens.ItemsSource = newItems;
        }

        void OnSelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
                (IList)e.OldItems ?? new object[0], (IList)e.NewItems ?? new object[0]));
            Suggest();
        }

        void Suggest()
        {
            var text = SearchText ?? string.Empty;
            var matches = text.Length == 0 || ItemsSource == null
                ? new List<object>()
                : ItemsSource.Cast<object>()
                    .Where(i => (SelectedItems == null || !SelectedItems.Contains(i))
                                && Display(i).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    .ToList();
            suggestions.ItemsSource = matches;
            popup.IsOpen = matches.Count > 0 && search.IsKeyboardFocusWithin;
        }

        class DisplayConverter : IValueConverter
        {
            readonly RadAutoCompleteBox owner;

            public DisplayConverter(RadAutoCompleteBox owner)
            {
                this.owner = owner;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return owner.Display(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    static class Templates
    {
        /// <summary>
        /// Reads a template written in XAML; "t:" names this assembly's controls.
        /// </summary>
        public static object Parse(string xaml)
        {
            var context = new ParserContext();
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("t", "clr-namespace:Telerik.Windows.Controls;assembly=" + typeof(Templates).Assembly.GetName().Name);
            return XamlReader.Parse(xaml, context);
        }
    }
}
