/*
 * Edits how a chart category is chosen and sorted: the category column, the sort mode (by value,
 * by a sort column with an aggregation, or by a series) and the sort order. Initialize fills the
 * combos and radio buttons from the Category. Validate checks only the inputs the chosen sort mode
 * needs. MapGuiToDataContext writes the GUI back, and CollectChanges logs each field that differs
 * from the Category before that write. Radio-button handlers clear the combos that the newly
 * chosen mode does not use.
 */
namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Charting;
    using Morph.CSContracts.Util;
    
    /// <summary>
    /// Interaction logic for AdvancedChartOptions.xaml
    /// </summary>
    internal sealed partial class CategoryEditor : ChartPropertiesBase
    {
        /// <summary>
        /// The category being edited. It is read by Initialize and CollectChanges and overwritten
        /// by MapGuiToDataContext.
        /// </summary>
        private Category _category;

        public CategoryEditor(Category cat)
        {
            this._category = cat;
            // The category is stored before InitializeComponent, so anything the markup binds
            // through GetDataContext already finds it.
            this.InitializeComponent();
        }

        #region WpfWindowContent Members

        public override object GetDataContext()
        {
            return this._category;
        }

        public override string GetWindowTitle()
        {
            return "Sort properties for chart category";
        }

        public override string GetSubtitle()
        {
            return "cboSortSeries";
        }

        public override string GetDescription()
        {
            return "btnOk";
        }

        public override System.Windows.Media.ImageSource GetIcon()
        {
            return AppActions.GetImage("Icons.ChartCategory.png");
        }

        /// <summary>
        /// Loads the Category into the controls. The radio handlers are attached only after
        /// SetSortType and the combos are set, so this initial setup does not trigger the handlers
        /// that clear combo selections.
        /// </summary>
        public override void Initialize()
        {
            this.UpdateGrids(this.OptionsGrid.Children);

            // Column lists come from the chart's source table output. Without a source table, both
            // combos get no item list but still receive the stored names.
            if (this._category.Chart.SourceTable != null)
            {
                this.ColumnCombo.Initialize(
                    ConversionHelper.GetColumnNames(this._category.Chart.SourceTable.Output, this._category.ColumnName),
                    this._category.ColumnName);

                this.SortColumnCombo.Initialize(
                    ConversionHelper.GetColumnNames(this._category.Chart.SourceTable.Output, this._category.SortColumnName),
                    this._category.SortColumnName);
            }
            else
            {
                this.ColumnCombo.Initialize(null, this._category.ColumnName);
                this.SortColumnCombo.Initialize(null, this._category.SortColumnName);
            }

            this.SetSortType(_category.SortType);
            this.SeriesCombo.Initialize(this._category.Chart.Series, _category.SortSeries, new SeriesComparer());
            this.AggregationCombo.Initialize(_category.SortColumnAggregation, new Aggregation[1]);
            this.SortOrder = _category.SortOrder;

            this.NoSortRadio.Checked += this.rdoByValue_Checked;
            this.SortByColumnRadio.Checked += this.rdoByColumn_Checked;
            this.SortBySeriesRadio.Checked += this.rdoBySeries_Checked;

            this.UpdateDataBindings(this.OptionsGrid.Children);
        }

        /// <summary>
        /// Logs the category, then one entry per property whose GUI value differs from the stored
        /// one. It must run before MapGuiToDataContext, which makes the two sides equal.
        /// </summary>
        public override void CollectChanges(DifferenceSink info)
        {
            info.Log(this._category);

            if (this.ColumnName != this._category.ColumnName)
            {
                info.Log("Changed. from: {0} to: {1}", this._category.ColumnName, this.ColumnName);
            }

            if (this.GetSortType() != this._category.SortType)
            {
                info.Log("Changed. from: {0} to: {1}", this._category.SortType, this.GetSortType());
            }

            // The series is compared only when one is selected, so a series cleared by switching
            // sort mode is not logged as a change here.
            if ((this.GetSortSeries() != null) && !this.GetSortSeries().Equals(this._category.SortSeries))
            {
                info.Log("Changed. from: {0} to: {1}", this._category.SortSeries, this.GetSortSeries());
            }

            if (this.GetSortColumnName() != this._category.SortColumnName)
            {
                info.Log("Changed. from: {0} to: {1}", this._category.SortColumnName, this.GetSortColumnName());
            }

            if (this.GetSortAggregation() != this._category.SortColumnAggregation)
            {
                info.Log("Changed. from: {0} to: {1}", this._category.SortColumnAggregation, this.GetSortAggregation());
            }

            if (this.SortOrder != this._category.SortOrder)
            {
                info.Log("Changed. from: {0} to: {1}", this._category.SortOrder, this.SortOrder);
            }            
        }

        /// <summary>
        /// Stops at the first failure. The column is always required, the sort column only in
        /// BySortColumn mode, and the series only in BySeries mode.
        /// </summary>
        public override bool Validate()
        {
            if (!this.ColumnCombo.ValidateContent("Select a category or group by column", null))
            {
                return false;
            }

            if ((this.GetSortType() == CategorySortType.BySortColumn) && 
                !this.SortColumnCombo.ValidateContent(
                    "Select a column to use for automatic category sorting using a sorting column.",
                    null))
            {
                return false;
            }

            if ((this.GetSortType() == CategorySortType.BySeries) && 
                !this.SeriesCombo.ValidateContent(
                    "Select a series to use for automatic category sorting using a series.",
                    null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes only the settings the chosen sort mode uses. Unused ones are reset to an empty
        /// column name, Sum aggregation and a null series. For example, BySeries keeps the selected
        /// series and clears the sort column.
        /// </summary>
        public override void MapGuiToDataContext()
        {
            this._category.ColumnName = this.ColumnName;

            this._category.SortType = this.GetSortType();

            if (this.GetSortType() == CategorySortType.BySeries)
            {
                this._category.SortSeries = this.GetSortSeries();
                this._category.SortColumnName = string.Empty;
                this._category.SortColumnAggregation = Aggregation.Sum;
            }
            else if (this.GetSortType() == CategorySortType.BySortColumn)
            {
                this._category.SortColumnName = this.GetSortColumnName();
                this._category.SortColumnAggregation = this.GetSortAggregation();
                this._category.SortSeries = null;
            }
            else
            {
                this._category.SortColumnName = string.Empty;
                this._category.SortColumnAggregation = Aggregation.Sum;
                this._category.SortSeries = null;
            }

            this._category.SortOrder = this.SortOrder;
        }

        public override bool OpenHelp()
        {
            this.HelpService().RunHelp(new ChartDesigner());
            return true;
        }

        #endregion

        public string ColumnName
        {
            get
            {
                return this.ColumnCombo.SelectedValue;
            }
        }

        /// <summary>
        /// Checks the no-sort radio first, then the series radio. Any other state, including no
        /// radio checked, yields BySortColumn.
        /// </summary>
        public CategorySortType GetSortType()
        {
            if (this.NoSortRadio.IsChecked.Value)
            {
                return CategorySortType.ByValue;
            }

            return this.SortBySeriesRadio.IsChecked.Value ? CategorySortType.BySeries : CategorySortType.BySortColumn;
        }

        /// <summary>
        /// Sets all three radios, so exactly one of them is checked for any of the three known sort
        /// types.
        /// </summary>
        public void SetSortType(CategorySortType value)
        {
            this.NoSortRadio.IsChecked = value == CategorySortType.ByValue;
            this.SortBySeriesRadio.IsChecked = value == CategorySortType.BySeries;
            this.SortByColumnRadio.IsChecked = value == CategorySortType.BySortColumn;
        }

        public Series GetSortSeries()
        {
            return this.SeriesCombo.GetSelectedValue<Series>();
        }

        public string GetSortColumnName()
        {
            return this.SortColumnCombo.SelectedValue;
        }

        public Aggregation GetSortAggregation()
        {
            return this.AggregationCombo.SelectedEnumValue<Aggregation>();
        }

        public void SetAggregation(Aggregation value)
        {
            this.AggregationCombo.SelectedValue = value;
        }

        /// <summary>
        /// Maps the combo position straight to the enum value, so the combo items must follow the
        /// enum's numeric order. For example, index 1 gives (SortOrder)1.
        /// </summary>
        public SortOrder SortOrder
        {
            get
            {
                return (SortOrder)this.SortOrderCombo.SelectedIndex;
            }

            set
            {
                this.SortOrderCombo.SelectedIndex = (int)value;
            }
        }

        #region Event Handlers

        private void rdoByValue_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Changing radio buttons have to reset the settings for the comboboxes!
            this.SeriesCombo.SelectedIndex = -1;
            // Switching to sort by value uses no combo, so the series, sort column and aggregation
            // selections are all cleared.
            this.SortColumnCombo.SelectedIndex = -1;
            this.AggregationCombo.SelectedIndex = -1;
        }

        private void rdoBySeries_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Changing radio buttons have to reset the settings for the comboboxes!
            this.SortColumnCombo.SelectedIndex = -1;
            // Sorting by series leaves the series combo selected but clears the sort column and
            // its aggregation.
            this.AggregationCombo.SelectedIndex = -1;
        }

        /// <summary>
        /// Sorting by column keeps the column and aggregation selections and clears only the
        /// series.
        /// </summary>
        private void rdoByColumn_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Changing radio buttons have to reset the settings for the comboboxes!
            this.SeriesCombo.SelectedIndex = -1;
        }

        #endregion
    }
}
