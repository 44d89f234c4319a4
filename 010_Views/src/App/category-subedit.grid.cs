/*
 * Edits how a chart category is sorted: its column names, its sort type (default, by series, or by
 * column with an aggregation) and its sort order. OnLoad fills the selectors from the chart's
 * source table and series, then wires radio handlers that clear the selections that belong to the
 * other sort types. CollectChanges records the differences as ApplyChanges would write them, so it
 * must run before ApplyChanges. Validate checks only the selector that the chosen sort type uses.
 * ApplyChanges resets the category fields that the chosen type does not use.
 */
#pragma warning disable 105
#pragma warning disable IDE1006 // Naming Styles

namespace App
{
    using System.Linq;

    /// <summary>Interaction logic for category-subedit.grid.xaml</summary>
    internal sealed partial class CategorySortEditor : EditorPageBase
    {
        /// <summary>
        /// The category edited in place: read in OnLoad, compared in CollectChanges and written in
        /// ApplyChanges.
        /// </summary>
        private Morph.CSContracts.Charting.Category category;

        public CategorySortEditor(Morph.CSContracts.Charting.Category e)
        {
            category = e;
            InitializeComponent();
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public override object GetCategory()
        {
            return category;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public override string GetTitle()
        {
            return "This Categories column to be sorted is incompatible with its containing Bar or Column Charts XBreakdownColumnNames.";
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public override string GetHeader()
        {
            return "waah!";
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public override string GetDescription()
        {
            return "Category Sorting";
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public override System.Windows.Media.ImageSource GetIcon()
        {
            return AppServices.GetResource("Library.32.List-Sort.png");
        }
        
        public override void OnLoad()
        {
            AddHeaderElements(RootGrid.Children);
            if (category.Chart.SourceTable != null)
            {
                // The current sort column name is passed both to build the column list and as the
                // selection to show.
                CategoryValueSelector.Items(EffectFactory.SortableColumnNames(category.Chart.SourceTable.Output, category.SortColumnName), category.SortColumnName, false);
            }
            else
            {
                ((ItemSelectorList)CategoryValueSelector).Items(null as System.Collections.Generic.IEnumerable<string>, category.SortColumnName, false);
            }
            // Without a source table, the column-name selector gets no source columns.
            if (category.Chart.SourceTable != null)
            {
                ColumnNameSelector.SetSourceColumns(category.Chart.SourceTable.Output);
            }
            SetColumnNames(category.ColumnNames.Clone());
            SetSortType(category.SortType);
            SeriesSelector.Items(category.Chart.Series, category.SortSeries, new Morph.CSContracts.Charting.SeriesComparer());
            AggregationBox.Initialize(category.SortColumnAggregation, default(Morph.CSContracts.Aggregation));
            SetSortOrder(category.SortOrder);

            // The handlers are attached after SetSortType has set the radios, so loading the saved
            // state does not clear any selection. Choosing no sort clears the series, column and
            // aggregation selections. Choosing series clears the column and aggregation
            // selections. Choosing column clears only the series.
            NoSortRadio.Checked += (e, s) => { SeriesSelector.SelectIndex(-1); CategoryValueSelector.SelectIndex(-1); AggregationBox.SelectedIndex = -1; };
            ColumnSortRadio.Checked += OnColumnSortChecked;
            SeriesSortRadio.Checked += (e, s) => { CategoryValueSelector.SelectIndex(-1); AggregationBox.SelectedIndex = -1; };

            // The confirmation elements are added last, after the header and all the field
            // controls have been filled.
            AddConfirmationElements(RootGrid.Children);
        }
        
        public override void CollectChanges(ChangeSet e)
        {
            e.SetTarget(category);
            // SequenceEqual compares in order, so reordering the same columns counts as a change.
            if (!GetColumnNames().SequenceEqual(category.ColumnNames))
            {
                e.SetValue("Column Names", category.ColumnNames, GetColumnNames());
            }
            if (GetSortType() != category.SortType)
            {
                e.SetValue("Sort Type", category.SortType, GetSortType());
            }
            // The series is recorded as ApplyChanges will set it, so Default or Column sorting
            // records SortSeries becoming null.
            Morph.CSContracts.Charting.Series sortSeries = GetSortType() == Morph.CSContracts.CategorySortType.Series ? GetSortSeries() : null;
            if (!object.Equals(sortSeries, category.SortSeries))
            {
                e.SetValue("Sort Series", category.SortSeries, sortSeries);
            }
            if (GetSortColumnName() != category.SortColumnName)
            {
                e.SetValue("Sort Column Name", category.SortColumnName, GetSortColumnName());
            }
            if (GetSortColumnAggregation() != category.SortColumnAggregation)
            {
                e.SetValue("Sort Column Aggregation", category.SortColumnAggregation, GetSortColumnAggregation());
            }
            if (GetSortOrder() != category.SortOrder)
            {
                e.SetValue("Sort Order", category.SortOrder, GetSortOrder());
            }
        }
        
        public override bool Validate()
        {
            if (!ColumnNameSelector.IsValid()) { return false; }
            // The column-value selector is checked only for column sorting and the series selector
            // only for series sorting; default sorting needs neither.
            if (GetSortType() == Morph.CSContracts.CategorySortType.Column && !CategoryValueSelector.Validate("Sort Column Name", null)) { return false; }
            if (GetSortType() == Morph.CSContracts.CategorySortType.Series && !SeriesSelector.Validate("Sort Series", null)) { return false; }
            return true;
        }
        
        public override void ApplyChanges()
        {
            category.ColumnNames = GetColumnNames();
            category.SortType = GetSortType();
            // For series sorting, the column fields are reset to an empty name and Unassigned so
            // that stale column settings do not remain.
            if (GetSortType() == Morph.CSContracts.CategorySortType.Series)
            {
                category.SortSeries = GetSortSeries();
                category.SortColumnName = string.Empty;
                category.SortColumnAggregation = Morph.CSContracts.Aggregation.Unassigned;
            }
            else if (GetSortType() == Morph.CSContracts.CategorySortType.Column)
            {
                category.SortColumnName = GetSortColumnName();
                category.SortColumnAggregation = GetSortColumnAggregation();
                category.SortSeries = null;
            }
            else
            {
                category.SortColumnName = string.Empty;
                category.SortColumnAggregation = Morph.CSContracts.Aggregation.Unassigned;
                category.SortSeries = null;
            }
            // The sort order is written for every sort type, including default.
            category.SortOrder = GetSortOrder();
        }
        
        public override bool Confirm()
        {
            // Confirm always reports success after collapsing the parent pane with a confirmation
            // dialog.
            ParentEditorPane().Collapse(new ConfirmationDialog());
            return true;
        }

        private Morph.CSContracts.StringCollection GetColumnNames()
        {
            return ColumnNameSelector.GetColumnNames();
        }
        
        private void SetColumnNames(Morph.CSContracts.StringCollection e)
        {
            ColumnNameSelector.SetColumnNames(e);
        }
        
        private Morph.CSContracts.CategorySortType GetSortType()
        {
            // No sort takes priority, then series. Any other state, including no radio checked,
            // reads as column sorting.
            return NoSortRadio.IsChecked == true ? Morph.CSContracts.CategorySortType.Default :
                   SeriesSortRadio.IsChecked == true ? Morph.CSContracts.CategorySortType.Series : Morph.CSContracts.CategorySortType.Column;
        }
        
        private void SetSortType(Morph.CSContracts.CategorySortType e)
        {
            // All three radios are assigned, so a value other than these three types leaves none
            // checked, and GetSortType then reads it as Column.
            NoSortRadio.IsChecked = e == Morph.CSContracts.CategorySortType.Default;
            SeriesSortRadio.IsChecked = e == Morph.CSContracts.CategorySortType.Series;
            ColumnSortRadio.IsChecked = e == Morph.CSContracts.CategorySortType.Column;
        }
        
        private Morph.CSContracts.Charting.Series GetSortSeries()
        {
            return SeriesSelector.GetSelectedItem() as Morph.CSContracts.Charting.Series;
        }
        
        private string GetSortColumnName()
        {
            return CategoryValueSelector.SelectedValue;
        }
        
        private Morph.CSContracts.Aggregation GetSortColumnAggregation()
        {
            return AggregationBox.SelectedEnumValue<Morph.CSContracts.Aggregation>();
        }
        
        private void SetSortColumnAggregation(Morph.CSContracts.Aggregation e)
        {
            AggregationBox.SelectedValue = e;
        }
        
        private Morph.CSContracts.SortOrder GetSortOrder()
        {
            // The combo index maps directly onto the enum value, so the box's items must follow
            // SortOrder's numeric order; for example, index 1 reads as (SortOrder)1.
            return (Morph.CSContracts.SortOrder)SortOrderBox.SelectedIndex;
        }
        
        private void SetSortOrder(Morph.CSContracts.SortOrder e)
        {
            SortOrderBox.SelectedIndex = (int)e;
        }
        
        private void OnColumnSortChecked(object e, System.Windows.RoutedEventArgs s)
        {
            // Column sorting keeps the column value and aggregation selections and clears only the
            // series.
            SeriesSelector.SelectIndex(-1);
        }
        
        private void OnCloseRequested(object e, System.EventArgs s)
        {
            // Closing dismisses the parent pane outright, whereas Confirm collapses it with a
            // confirmation dialog.
            ParentEditorPane().Dismiss();
        }
    }
}
