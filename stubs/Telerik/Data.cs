// Stand-in for Telerik UI for WPF: filter descriptors (Telerik.Windows.Data), written from their callers
// in this tree. A descriptor tests one property of an item; a composite joins descriptors with And/Or.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsEqualTo,
        IsNotEqualTo,
        IsLessThan,
        IsLessThanOrEqualTo,
        IsGreaterThan,
        IsGreaterThanOrEqualTo,
        StartsWith,
        EndsWith,
        Contains,
        DoesNotContain,
        IsContainedIn,
        IsNotContainedIn,
        IsNull,
        IsNotNull,
        IsEmpty,
        IsNotEmpty
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or
    }

    public interface IFilterDescriptor : INotifyPropertyChanged
    {
    }

    public class FilterDescriptor : ViewModelBase, IFilterDescriptor
    {
        string member;
        FilterOperator @operator;
        object value;

        public string Member
        {
            get { return member; }
            set { member = value; OnPropertyChanged(() => Member); }
        }

        public FilterOperator Operator
        {
            get { return @operator; }
            set { @operator = value; OnPropertyChanged(() => Operator); }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; OnPropertyChanged(() => Value); }
        }
    }

    /// <summary>
    /// This stub's composite holds no child descriptors, so FilterEvaluation.Matches lets every
    /// item pass it, unlike Telerik's CompositeFilterDescriptor, which keeps its own
    /// FilterDescriptors and tests each item against them with its LogicalOperator.
    /// </summary>
    public class CompositeFilterDescriptor : ViewModelBase, IFilterDescriptor
    {
        FilterCompositionLogicalOperator logicalOperator;

        public FilterCompositionLogicalOperator LogicalOperator
        {
            get { return logicalOperator; }
            set { logicalOperator = value; OnPropertyChanged(() => LogicalOperator); }
        }
    }

    /// <summary>
    /// Descriptors; Changed is raised when the collection or any descriptor in it changes.
    /// </summary>
    public class FilterDescriptorCollection : ObservableCollection<IFilterDescriptor>
    {
        internal event EventHandler Changed;

        public void AddRange(IEnumerable<IFilterDescriptor> descriptors)
        {
            foreach (var descriptor in descriptors.ToList())
                Add(descriptor);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (IFilterDescriptor descriptor in e.OldItems)
                    descriptor.PropertyChanged -= OnDescriptorChanged;
            if (e.NewItems != null)
                foreach (IFilterDescriptor descriptor in e.NewItems)
                    descriptor.PropertyChanged += OnDescriptorChanged;
            base.OnCollectionChanged(e);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            foreach (var descriptor in this)
                descriptor.PropertyChanged -= OnDescriptorChanged;
            base.ClearItems();
        }

        void OnDescriptorChanged(object sender, PropertyChangedEventArgs e)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The root of a data filter: its descriptors and the operator joining them, which it announces
    /// through PropertyChanged.
    /// </summary>
    public class CompositeFilterDescriptorCollection : FilterDescriptorCollection
    {
        FilterCompositionLogicalOperator logicalOperator;

        public FilterCompositionLogicalOperator LogicalOperator
        {
            get { return logicalOperator; }
            set
            {
                logicalOperator = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LogicalOperator"));
            }
        }

        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        internal bool Matches(object item)
        {
            return this.Matches(logicalOperator, item);
        }
    }

    static class FilterEvaluation
    {
        /// <summary>
        /// Whether the item passes the descriptor. A descriptor without a member, or naming a member
        /// the item does not have, lets every item pass. Text tests ignore case.
        /// </summary>
        public static bool Matches(this IFilterDescriptor descriptor, object item)
        {
            var filter = descriptor as FilterDescriptor;
            if (filter == null || string.IsNullOrEmpty(filter.Member) || item == null)
                return true;
            var property = TypeDescriptor.GetProperties(item)[filter.Member];
            if (property == null)
                return true;
            return Test(filter.Operator, property.GetValue(item), filter.Value);
        }

        public static bool Matches(this IEnumerable<IFilterDescriptor> descriptors, FilterCompositionLogicalOperator logicalOperator, object item)
        {
            var list = descriptors.ToList();
            if (list.Count == 0)
                return true;
            return logicalOperator == FilterCompositionLogicalOperator.And
                ? list.All(d => d.Matches(item))
                : list.Any(d => d.Matches(item));
        }

        static bool Test(FilterOperator op, object actual, object expected)
        {
            var actualText = Convert.ToString(actual, CultureInfo.CurrentCulture) ?? string.Empty;
            var expectedText = Convert.ToString(expected, CultureInfo.CurrentCulture) ?? string.Empty;
            switch (op)
            {
                case FilterOperator.IsNull:
                    return actual == null;
                case FilterOperator.IsNotNull:
                    return actual != null;
                case FilterOperator.IsEmpty:
                    return actualText.Length == 0;
                case FilterOperator.IsNotEmpty:
                    return actualText.Length != 0;
                case FilterOperator.StartsWith:
                    return actualText.StartsWith(expectedText, StringComparison.CurrentCultureIgnoreCase);
                case FilterOperator.EndsWith:
                    return actualText.EndsWith(expectedText, StringComparison.CurrentCultureIgnoreCase);
                case FilterOperator.Contains:
                    return actualText.IndexOf(expectedText, StringComparison.CurrentCultureIgnoreCase) >= 0;
                case FilterOperator.DoesNotContain:
                    return actualText.IndexOf(expectedText, StringComparison.CurrentCultureIgnoreCase) < 0;
                case FilterOperator.IsContainedIn:
                    return expectedText.IndexOf(actualText, StringComparison.CurrentCultureIgnoreCase) >= 0;
                case FilterOperator.IsNotContainedIn:
                    return expectedText.IndexOf(actualText, StringComparison.CurrentCultureIgnoreCase) < 0;
            }

            var order = Compare(actual, expected);
            switch (op)
            {
                case FilterOperator.IsEqualTo:
                    return order == 0;
                case FilterOperator.IsNotEqualTo:
                    return order != 0;
                case FilterOperator.IsLessThan:
                    return order < 0;
                case FilterOperator.IsLessThanOrEqualTo:
                    return order <= 0;
                case FilterOperator.IsGreaterThan:
                    return order > 0;
                default:
                    return order >= 0;
            }
        }

        /// <summary>
        /// Compares as numbers when both sides read as numbers, as booleans when both read as
        /// booleans, else as text ignoring case. Null sorts first.
        /// </summary>
        static int Compare(object actual, object expected)
        {
            if (actual == null || expected == null)
                return actual == null ? (expected == null ? 0 : -1) : 1;
            double a, b;
            var culture = CultureInfo.CurrentCulture;
            if (double.TryParse(Convert.ToString(actual, culture), NumberStyles.Any, culture, out a)
                && double.TryParse(Convert.ToString(expected, culture), NumberStyles.Any, culture, out b))
                return a.CompareTo(b);
            bool x, y;
            if (bool.TryParse(actual.ToString(), out x) && bool.TryParse(expected.ToString(), out y))
                return x.CompareTo(y);
            return string.Compare(Convert.ToString(actual, culture), Convert.ToString(expected, culture), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
