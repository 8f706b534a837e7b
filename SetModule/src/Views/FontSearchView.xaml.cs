/*
 * Code-behind of the font search dialog, a RadWindow holding a Telerik data filter and a font
 * grid. The constructor lists the font properties the filter may offer and copies the model's
 * operator into the filter. It then ties the filter's rows to the model, so editing them rewrites
 * the model's FilterDescriptors, and finally adds the model's saved criteria as rows. Later
 * changes to the filter's operator flow back into the model and into the grid's root filter. The
 * remaining handlers narrow the operators per property, fill the combo-box editors, set nested
 * group operators and close the window with a result.
 */
using Eldalor.Orm;
using SourceModule.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.DataFilter;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
namespace SetModule.Views
{
    /// <summary>
    /// Interaction logic for FontSearchView.xaml
    /// </summary>
    public partial class FontSearchView : RadWindow
    {
        public FontSearchView(FontSearchViewModel model)
        {
            InitializeComponent();
            this.DataContext = model;
            // PropertyName is the member each criterion filters on, and DisplayName is only the
            // label shown. Font type uses FontFormatText, the member that FontSearchViewModel.Load
            // renames FontFormat to.
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "FontName", PropertyType = typeof(string), DisplayName = "Font Name" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "FoundryName", PropertyType = typeof(string), DisplayName = "Foundry" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "FamilyName", PropertyType = typeof(string), DisplayName = "Family" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "Copyright", PropertyType = typeof(string), DisplayName = "Copyright" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "Trademark", PropertyType = typeof(string), DisplayName = "Trademark" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "StyleName", PropertyType = typeof(string), DisplayName = "Style" });
            // Active is declared bool, so the filter edits it as a boolean, matching the bool
            // value Load builds for saved Active criteria.
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "Active", PropertyType = typeof(bool), DisplayName = "Font Activation" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "FontFormatText", PropertyType = typeof(string), DisplayName = "Font Type" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "Comments", PropertyType = typeof(string), DisplayName = "Comments" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "Tags", PropertyType = typeof(string), DisplayName = "Tags" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "Rating", PropertyType = typeof(int), DisplayName = "Rating" });
            this.FontDataFilter.ItemPropertyDefinitions.Add(new ItemPropertyDefinition() { PropertyName = "Duplicates", PropertyType = typeof(string), DisplayName = "Duplicates" });
            // Subscribed before the operator is set on the next line, so any change notification
            // from that assignment already reaches the handler.
            this.FontDataFilter.FilterDescriptors.PropertyChanged += this.FilterDescriptorsPropertyChanged;
            this.FontDataFilter.FilterDescriptors.LogicalOperator = model.LogicalOperator;
            // The filter rows are the model's criteria: the saved ones are shown here, and the
            // rows the user edits are the ones the model searches with and saves.
            this.FontDataFilter.FilterDescriptors.CollectionChanged += (s, e) => model.FilterDescriptors = new ObservableCollection<FilterDescriptor>(this.FontDataFilter.FilterDescriptors.OfType<FilterDescriptor>());
            // Each Add raises CollectionChanged, and the model's collection is rebuilt from the
            // filter's rows. With two saved criteria, it holds one after the first Add and both
            // after the second. ToList lets the loop walk a fixed snapshot while the model's
            // collection is being replaced.
            foreach (var descriptor in model.FilterDescriptors.ToList())
            {
                this.FontDataFilter.FilterDescriptors.Add(descriptor);
            }
        }

        private void FilterDescriptorsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The model and the grid's first descriptor, taken as the composite root, follow the data
            // filter's operator.
            if (e.PropertyName == "LogicalOperator")
            {
                ((FontSearchViewModel)this.DataContext).LogicalOperator = this.FontDataFilter.FilterDescriptors.LogicalOperator;
            }
            // The Any check keeps First from throwing while the grid has no filters.
            if (e.PropertyName == "LogicalOperator" && this.FontGridView.FilterDescriptors.Any())
            {
                var rootOperator = this.FontGridView.FilterDescriptors.First() as CompositeFilterDescriptor;
                rootOperator.LogicalOperator = this.FontDataFilter.FilterDescriptors.LogicalOperator;
            }
        }
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // DialogResult is set before Close, so whoever opened the window reads true for OK.
            this.DialogResult = true;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel closes with false, which the opener can tell apart from OK.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Raised when the filter builds the operator list for a property; removing an entry hides
        /// it from that property's operator picker.
        /// </summary>
        private void FontDataFilter_FilterOperatorsLoading(object sender, FilterOperatorsLoadingEventArgs e)
        {
            if (e.ItemPropertyDefinition.PropertyName == "Active")
            {
                // Without IsNotEqualTo, fonts that are not activated are searched as Active equal
                // to false, the same form Load gives an empty Active value.
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsNotEqualTo);
            }

            // Font type and Duplicates only allow the equality operators
            if (e.ItemPropertyDefinition.PropertyName == "FontFormatText" || e.ItemPropertyDefinition.PropertyName == "Duplicates")
            {
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.DoesNotContain);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.Contains);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.EndsWith);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsContainedIn);
                e.AvailableOperators.Remove(FilterOperator.IsEmpty);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsGreaterThan);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsGreaterThanOrEqualTo);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsLessThan);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsLessThanOrEqualTo);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsNotContainedIn);
                e.AvailableOperators.Remove(FilterOperator.IsNotEmpty);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsNotNull);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.IsNull);
                e.AvailableOperators.Remove(Telerik.Windows.Data.FilterOperator.StartsWith);
            }
        }

        private void CompositeFilterLogicalOperatorToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            // The box's state picks its parent group's operator, with checked meaning And and
            // unchecked meaning Or. Rows whose FilterViewModel has no parent are left alone.
            var checkBox = sender as CheckBox;
            var filterViewModel = checkBox.DataContext as FilterViewModel;

            if (filterViewModel != null && filterViewModel.Parent != null)
            {
                filterViewModel.Parent.LogicalOperator = checkBox.IsChecked.Value ? FilterCompositionLogicalOperator.And : FilterCompositionLogicalOperator.Or;
            }
        }

        private void CompositeFilterLogicalOperatorToggleButtonUnchecked(object sender, RoutedEventArgs e)
        {
            // This follows the same rule as the Checked handler; reading IsChecked rather than
            // assuming false keeps both handlers identical.
            var checkBox = sender as CheckBox;
            var filterViewModel = checkBox.DataContext as FilterViewModel;

            if (filterViewModel != null && filterViewModel.Parent != null)
            {
                filterViewModel.Parent.LogicalOperator = checkBox.IsChecked.Value ? FilterCompositionLogicalOperator.And : FilterCompositionLogicalOperator.Or;
            }
        }

        /// <summary>
        /// These two properties get combo-box editors. SelectedIndex 0 gives a new criterion a
        /// non-empty default value. All other properties keep the data filter's default editor.
        /// </summary>
        private void OnEditorCreated(object sender, EditorCreatedEventArgs e)
        {
            switch (e.ItemPropertyDefinition.PropertyName)
            {
                case "FontFormatText":
                    var editor = e.Editor as RadComboBox;
                    // The choices are the FontTypes display texts, which match the values Load
                    // produces from a saved FontFormat criterion.
                    editor.ItemsSource = FaFont.FontTypes.Values;
                    editor.SelectedIndex = 0;
                    break;

                case "Duplicates":
                    var selectors = e.Editor as RadComboBox;
                    // These texts are stored as the Duplicates value as they are. Load reads them
                    // back unchanged, since it translates only FontFormat values.
                    selectors.ItemsSource = new List<string>() { "Font Name", "Font Name and Type", "Font Name, Type and Version" };
                    selectors.SelectedIndex = 0;
                    break;
            }
        }
    }
}
