// Stand-in for Telerik UI for WPF: the data filter (RadDataFilter and its Telerik.Windows.Controls.Data.
// DataFilter types), written from its callers in this tree and built from plain WPF parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.Data.DataFilter;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.Data.DataFilter
{
    public class ItemPropertyDefinition
    {
        public string PropertyName { get; set; }

        public Type PropertyType { get; set; }

        public string DisplayName { get; set; }
    }

    public class FilterOperatorsLoadingEventArgs : EventArgs
    {
        public ItemPropertyDefinition ItemPropertyDefinition { get; internal set; }

        public ObservableCollection<FilterOperator> AvailableOperators { get; internal set; }
    }

    public class EditorCreatedEventArgs : EventArgs
    {
        public ItemPropertyDefinition ItemPropertyDefinition { get; internal set; }

        public FrameworkElement Editor { get; internal set; }
    }

    /// <summary>
    /// The operator joining the filter rows of a data filter.
    /// </summary>
    public class CompositeFilterViewModel
    {
        readonly CompositeFilterDescriptorCollection descriptors;

        internal CompositeFilterViewModel(CompositeFilterDescriptorCollection descriptors)
        {
            this.descriptors = descriptors;
        }

        public FilterCompositionLogicalOperator LogicalOperator
        {
            get { return descriptors.LogicalOperator; }
            set { descriptors.LogicalOperator = value; }
        }
    }

    /// <summary>
    /// One filter row of a data filter (the DataContext of the row).
    /// </summary>
    public class FilterViewModel
    {
        internal FilterViewModel(CompositeFilterViewModel parent)
        {
            Parent = parent;
        }

        public CompositeFilterViewModel Parent { get; private set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Edits FilterDescriptors as rows (property, operator, value) joined by one And/Or operator and
    /// shows the Source's default view filtered by them. Choosing a property raises
    /// FilterOperatorsLoading with the operators that fit its type, then EditorCreated with the
    /// value editor (a RadComboBox, editable unless the property is a bool).
    /// </summary>
    public class RadDataFilter : ContentControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(IEnumerable), typeof(RadDataFilter),
                new PropertyMetadata((d, e) => ((RadDataFilter)d).ApplyFilter(e.OldValue as IEnumerable)));

        readonly StackPanel rows = new StackPanel();
        readonly ComboBox logicalOperatorBox = new ComboBox
        {
            ItemsSource = Enum.GetValues(typeof(FilterCompositionLogicalOperator)),
            Margin = new Thickness(0, 0, 0, 4),
            HorizontalAlignment = HorizontalAlignment.Left,
            MinWidth = 80
        };
        readonly CompositeFilterViewModel root;

        public RadDataFilter()
        {
            root = new CompositeFilterViewModel(FilterDescriptors);
            logicalOperatorBox.SetBinding(Selector.SelectedItemProperty,
                new Binding("LogicalOperator") { Source = FilterDescriptors, Mode = BindingMode.TwoWay });
            FilterDescriptors.CollectionChanged += (s, e) => BuildRows();
            FilterDescriptors.Changed += (s, e) => ApplyFilter(null);

            var add = new Button { Content = "Add filter", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 0) };
            add.Click += (s, e) => FilterDescriptors.Add(new FilterDescriptor());
            var panel = new StackPanel();
            panel.Children.Add(logicalOperatorBox);
            panel.Children.Add(rows);
            panel.Children.Add(add);
            Content = panel;
        }

        public event EventHandler<FilterOperatorsLoadingEventArgs> FilterOperatorsLoading;

        public event EventHandler<EditorCreatedEventArgs> EditorCreated;

        public IEnumerable Source
        {
            get { return (IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public ObservableCollection<ItemPropertyDefinition> ItemPropertyDefinitions { get; } = new ObservableCollection<ItemPropertyDefinition>();

        public CompositeFilterDescriptorCollection FilterDescriptors { get; } = new CompositeFilterDescriptorCollection();

        /// <summary>
        /// Sets the filter on the default view of Source itself, so any control that shares that
        /// view sees it filtered; Telerik's RadDataFilter leaves Source as it is and offers the
        /// filtered items through its FilteredSource property, which this stub does not have.
        /// </summary>
        void ApplyFilter(IEnumerable oldSource)
        {
            if (oldSource != null)
                CollectionViewSource.GetDefaultView(oldSource).Filter = null;
            var view = Source == null ? null : CollectionViewSource.GetDefaultView(Source);
            if (view != null && view.CanFilter)
                view.Filter = FilterDescriptors.Count == 0 ? (Predicate<object>)null : FilterDescriptors.Matches;
        }

        void BuildRows()
        {
            rows.Children.Clear();
            foreach (var descriptor in FilterDescriptors.OfType<FilterDescriptor>())
                rows.Children.Add(CreateRow(descriptor));
        }

        FrameworkElement CreateRow(FilterDescriptor descriptor)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2), DataContext = new FilterViewModel(root) };
            var property = new ComboBox { ItemsSource = ItemPropertyDefinitions, DisplayMemberPath = "DisplayName", MinWidth = 120 };
            var op = new ComboBox { MinWidth = 140, Margin = new Thickness(4, 0, 4, 0) };
            var editorHost = new ContentControl { MinWidth = 160 };
            var remove = new Button { Content = "\u00D7", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(6, 0, 6, 0) };
            remove.Click += (s, e) => FilterDescriptors.Remove(descriptor);

            property.SelectionChanged += (s, e) =>
            {
                var definition = property.SelectedItem as ItemPropertyDefinition;
                if (definition == null)
                    return;
                // A saved criterion's row already has its member; choosing one makes a new criterion.
                var isNew = descriptor.Member != definition.PropertyName;
                descriptor.Member = definition.PropertyName;

                var loading = new FilterOperatorsLoadingEventArgs
                {
                    ItemPropertyDefinition = definition,
                    AvailableOperators = new ObservableCollection<FilterOperator>(OperatorsFor(definition.PropertyType))
                };
                FilterOperatorsLoading?.Invoke(this, loading);
                op.ItemsSource = loading.AvailableOperators;
                op.SelectedItem = loading.AvailableOperators.Contains(descriptor.Operator) ? descriptor.Operator : loading.AvailableOperators.FirstOrDefault();

                // Every property gets a RadComboBox as its value editor in this stub, whereas
                // Telerik's RadDataFilter chooses a default editor by the property's type.
                var editor = new RadComboBox { IsEditable = definition.PropertyType != typeof(bool) };
                if (definition.PropertyType == typeof(bool))
                    editor.ItemsSource = new[] { true, false };
                // The handlers set up the editor before it shows the value: a new criterion takes
                // the item they select as its default, a saved one keeps its value.
                EditorCreated?.Invoke(this, new EditorCreatedEventArgs { ItemPropertyDefinition = definition, Editor = editor });
                if (isNew)
                    descriptor.Value = editor.SelectedItem;
                editor.Text = Convert.ToString(descriptor.Value, CultureInfo.CurrentCulture);
                editor.SetBinding(ComboBox.TextProperty, new Binding("Value")
                {
                    Source = descriptor,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Converter = new ValueConverter(definition.PropertyType)
                });
                editorHost.Content = editor;
            };
            op.SelectionChanged += (s, e) =>
            {
                if (op.SelectedItem is FilterOperator chosen)
                    descriptor.Operator = chosen;
            };
            property.SelectedItem = ItemPropertyDefinitions.FirstOrDefault(d => d.PropertyName == descriptor.Member);

            row.Children.Add(property);
            row.Children.Add(op);
            row.Children.Add(editorHost);
            row.Children.Add(remove);
            return row;
        }

        static IEnumerable<FilterOperator> OperatorsFor(Type type)
        {
            var comparisons = new[] { FilterOperator.IsEqualTo, FilterOperator.IsNotEqualTo };
            if (type == typeof(bool))
                return comparisons;
            var ordering = comparisons.Concat(new[] { FilterOperator.IsLessThan, FilterOperator.IsLessThanOrEqualTo, FilterOperator.IsGreaterThan, FilterOperator.IsGreaterThanOrEqualTo });
            if (type != typeof(string))
                return ordering.Concat(new[] { FilterOperator.IsNull, FilterOperator.IsNotNull });
            return Enum.GetValues(typeof(FilterOperator)).Cast<FilterOperator>();
        }

        /// <summary>
        /// Turns the editor's text into a value of the property's type; text that does not convert
        /// is kept as text.
        /// </summary>
        class ValueConverter : IValueConverter
        {
            readonly Type type;

            public ValueConverter(Type type)
            {
                this.type = type;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return System.Convert.ToString(value, culture);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    return type == null || type == typeof(string) ? value : System.Convert.ChangeType(value, type, culture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return value;
                }
            }
        }
    }
}
