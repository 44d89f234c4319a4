/*
 * Edits a chart category's shown column names and its sort settings. PopulateControls fills the
 * column list, the sort radios, the series, column, aggregation and order pickers from the
 * category, then hooks the radio handlers that clear pickers the chosen sort type does not use.
 * GetPropertyChanges logs only the values that differ from the category. Validate checks the
 * column list and the picker of the active sort type. Apply writes everything back and resets the
 * sort fields that the chosen sort type ignores. The category is set once in the constructor and
 * read by each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Charting;

namespace Editors
{
    /// <summary>
    /// Properties page of a chart category: shown columns and sorting.
    /// </summary>
    internal sealed partial class CategoryPropertiesPage : CategoryEditorBase
    {
        /// <summary>
        /// The edited category; GetItem returns it and Apply writes into it.
        /// </summary>
        private Category category;

        public CategoryPropertiesPage(Category category)
        {
            this.category = category;
            InitializeComponent();
        }

        public override object GetItem()
        {
            return category;
        }

        public override string GetTitle()
        {
            return ResourceLookup.GetString(167744367);
        }

        public override string GetDescription()
        {
            return ResourceLookup.GetString(167729343);
        }

        public override string MiniHelp
        {
            get { return ResourceLookup.GetString(167744330); }
        }

        public override ImageSource GetIcon()
        {
            return CommandContext.GetImage(ResourceLookup.GetString(167743655));
        }

        public override void PopulateControls()
        {
            // Paired with SubscribeControls at the end of the method, so the grid's children are
            // filled between the two calls.
            UnsubscribeControls(RootGrid.Children);
            if (category.Chart.SourceTable != null)
            {
                // The current sort column name is passed both to build the available names and as
                // the selected value.
                ColumnPicker.SetItems(GridMath.GetAvailableNames(category.Chart.SourceTable.Output, category.SortColumnName), category.SortColumnName, false);
                ColumnNames.SetMetaDataset(category.Chart.SourceTable.Output);
            }
            else
            {
                ((ColumnSelector)ColumnPicker).SetItems((IEnumerable<string>)null, category.SortColumnName, false);
            }
            // The control gets a clone of the list; GetPropertyChanges later compares the
            // control's values with category.ColumnNames.
            SetColumnNames(category.ColumnNames.Clone());
            SetSortType(category.SortType);
            SeriesPicker.SetItems((IEnumerable)category.Chart.Series, (object)category.SortSeries, (IEqualityComparer)new SeriesComparer());
            AggregationBox.Initialize<Aggregation>(category.SortColumnAggregation, new Aggregation[] { default(Aggregation) });
            SetSortOrder(category.SortOrder);
            // These handlers are attached after SetSortType has set the radios, so the initial
            // IsChecked values do not run them and do not clear the pickers just filled.
            DefaultSortRadio.Checked += DefaultSortRadio_Checked;
            ColumnSortRadio.Checked += ColumnSortRadio_Checked;
            // Choosing series sorting clears the column and aggregation selection, mirroring
            // DefaultSortRadio_Checked and ColumnSortRadio_Checked below.
            SeriesSortRadio.Checked += (sender, e) =>
            {
                ColumnPicker.SelectIndex(-1);
                AggregationBox.SelectedIndex = -1;
            };
            SubscribeControls(RootGrid.Children);
        }

        public override void GetPropertyChanges(ChangeLog log)
        {
            log.SetTarget(category);
            // SequenceEqual also compares order, so reordering the same names counts as a change.
            if (!GetColumnNames().SequenceEqual(category.ColumnNames))
            {
                log.AddChange(ResourceLookup.GetString(167708414), category.ColumnNames, GetColumnNames());
            }
            if (GetSortType() != category.SortType)
            {
                log.AddChange(ResourceLookup.GetString(167743637), category.SortType, GetSortType());
            }
            // A missing series selection never records a change, even when the category had a sort
            // series.
            if (GetSortSeries() != null && !((object)GetSortSeries()).Equals(category.SortSeries))
            {
                log.AddChange(ResourceLookup.GetString(167743622), category.SortSeries, GetSortSeries());
            }
            if (GetSortColumnName() != category.SortColumnName)
            {
                log.AddChange(ResourceLookup.GetString(167743733), category.SortColumnName, GetSortColumnName());
            }
            if (GetAggregation() != category.SortColumnAggregation)
            {
                log.AddChange(ResourceLookup.GetString(167743704), category.SortColumnAggregation, GetAggregation());
            }
            if (GetSortOrder() != category.SortOrder)
            {
                log.AddChange(ResourceLookup.GetString(167743684), category.SortOrder, GetSortOrder());
            }
        }

        public override bool Validate()
        {
            if (!ColumnNames.Validate(null))
            {
                return false;
            }
            // Only the picker of the active sort type is validated; with Default sorting neither
            // picker is checked.
            if (GetSortType() == CategorySortType.ByColumn && !ColumnPicker.ValidateSelection(ResourceLookup.GetString(167743540), null))
            {
                return false;
            }
            if (GetSortType() == CategorySortType.BySeries && !SeriesPicker.ValidateSelection(ResourceLookup.GetString(167743517), null))
            {
                return false;
            }
            return true;
        }

        public override void Apply()
        {
            category.ColumnNames = GetColumnNames();
            category.SortType = GetSortType();
            // Fields that the chosen sort type does not use are reset, e.g. BySeries stores an
            // empty column name and Aggregation.Sum, ByColumn stores a null series.
            if (GetSortType() == CategorySortType.BySeries)
            {
                category.SortSeries = GetSortSeries();
                category.SortColumnName = string.Empty;
                category.SortColumnAggregation = Aggregation.Sum;
            }
            else if (GetSortType() == CategorySortType.ByColumn)
            {
                category.SortColumnName = GetSortColumnName();
                category.SortColumnAggregation = GetAggregation();
                category.SortSeries = null;
            }
            else
            {
                category.SortColumnName = string.Empty;
                category.SortColumnAggregation = Aggregation.Sum;
                category.SortSeries = null;
            }
            category.SortOrder = GetSortOrder();
        }

        public override bool RunCategoryAction()
        {
            GetHost().Navigate(new ChartPropertiesPage());
            return true;
        }

        private StringCollection GetColumnNames()
        {
            return ColumnNames.GetValues();
        }

        private void SetColumnNames(StringCollection names)
        {
            ColumnNames.SetValues(names);
        }

        /// <summary>
        /// Checked in order Default, then BySeries; any other state, including no radio checked,
        /// gives ByColumn.
        /// </summary>
        private CategorySortType GetSortType()
        {
            if (DefaultSortRadio.IsChecked.Value)
            {
                return CategorySortType.Default;
            }
            if (SeriesSortRadio.IsChecked.Value)
            {
                return CategorySortType.BySeries;
            }
            return CategorySortType.ByColumn;
        }

        private void SetSortType(CategorySortType sortType)
        {
            DefaultSortRadio.IsChecked = sortType == CategorySortType.Default;
            SeriesSortRadio.IsChecked = sortType == CategorySortType.BySeries;
            ColumnSortRadio.IsChecked = sortType == CategorySortType.ByColumn;
        }

        private Series GetSortSeries()
        {
            return SeriesPicker.GetSelectedItem() as Series;
        }

        private string GetSortColumnName()
        {
            return ColumnPicker.SelectedValue;
        }

        private Aggregation GetAggregation()
        {
            return AggregationBox.SelectedEnumValue<Aggregation>();
        }

        /// <summary>
        /// SortOrder values are used directly as OrderPicker indexes in both directions, so the
        /// picker's item order must match the enum's numeric values.
        /// </summary>
        private SortOrder GetSortOrder()
        {
            return (SortOrder)OrderPicker.SelectedIndex;
        }

        private void SetSortOrder(SortOrder sortOrder)
        {
            OrderPicker.SelectedIndex = (int)sortOrder;
        }

        /// <summary>
        /// Default sorting uses neither series nor column, so all three selections are cleared.
        /// </summary>
        private void DefaultSortRadio_Checked(object sender, RoutedEventArgs e)
        {
            SeriesPicker.SelectIndex(-1);
            ColumnPicker.SelectIndex(-1);
            AggregationBox.SelectedIndex = -1;
        }

        private void ColumnSortRadio_Checked(object sender, RoutedEventArgs e)
        {
            SeriesPicker.SelectIndex(-1);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            GetHost().Close();
        }
    }
}
