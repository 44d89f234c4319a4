/*
 * Edits a chart category's grouping column and how its categories are sorted, working directly on
 * the category object passed to the constructor. Populate fills the selectors and radio buttons
 * from the category. CollectChanges records, as an old and new pair, each field whose control
 * value differs from the stored one. Validate checks that the selections the chosen sort type
 * needs are made, and Apply writes the control values back. CollectChanges compares against the
 * category's stored fields, so it gives a useful record only before Apply overwrites them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Workbench {
    /// <summary>
    /// CategoryEditorPage
    /// </summary>
    internal sealed partial class CategoryEditorPage : EditorPage {
        private Morph.CSContracts.Charting.Category category;
        
        public CategoryEditorPage(Morph.CSContracts.Charting.Category e) {
            this.category = e;
            this.InitializeComponent();
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override object GetCategory() {
            return this.category;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override string GetCaption() {
            return Strings.Get(155905680);
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override string GetSubtitle() {
            return Strings.Get(155901933);
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override string GetSummary() {
            return Strings.Get(155905679);
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override System.Windows.Media.ImageSource GetIcon() {
            return AppContext.GetImage(Strings.Get(155904344));
        }
        
        public override void Populate() {
            // Every control update in this method happens between BeginPopulate and EndPopulate on
            // the same child collection of the layout grid.
            this.BeginPopulate(this.LayoutGrid.Children);
            if ((this.category.Chart.SourceTable != null)) {
                this.ColumnSelector.SetItems(GridMath.GetColumnNames(this.category.Chart.SourceTable.Output, this.category.ColumnName), this.category.ColumnName, false);
                this.SortColumnSelector.SetItems(GridMath.GetColumnNames(this.category.Chart.SourceTable.Output, this.category.SortColumnName), this.category.SortColumnName, false);
            }
            else {
                // With no source table there are no column names to offer, so both selectors get a
                // null item list but still receive the stored names as their current values.
                this.ColumnSelector.SetItems((System.Collections.Generic.IEnumerable<string>)null, this.category.ColumnName, false);
                this.SortColumnSelector.SetItems((System.Collections.Generic.IEnumerable<string>)null, this.category.SortColumnName, false);
            }
            // The radio state is restored before the Checked handlers below are attached, so on
            // the first populate it does not clear the selectors that were just filled.
            this.SetSortType(this.category.SortType);
            this.SeriesSelector.SetItems(this.category.Chart.Series, this.category.SortSeries, new Morph.CSContracts.Charting.SeriesComparer());
            this.AggregationComboBox.Initialize<Morph.CSContracts.Aggregation>(this.category.SortColumnAggregation, new Morph.CSContracts.Aggregation[1]);
            this.SortOrder = this.category.SortOrder;
            // Each radio clears the selections its sort type does not use: default ordering clears
            // series, sort column and aggregation, column sorting clears only the series, and
            // series sorting clears the sort column and aggregation.
            this.DefaultSortRadio.Checked += new System.Windows.RoutedEventHandler((e, s) => {
                        this.SeriesSelector.SelectIndex(-1);
                        this.SortColumnSelector.SelectIndex(-1);
                        this.AggregationComboBox.SelectedIndex = -1;
                    });
            this.ColumnSortRadio.Checked += ((e, s) => {
                        this.SeriesSelector.SelectIndex(-1);
                    });
            this.SeriesSortRadio.Checked += new System.Windows.RoutedEventHandler((e, s) => {
                        this.SortColumnSelector.SelectIndex(-1);
                        this.AggregationComboBox.SelectedIndex = -1;
                    });
            this.EndPopulate(this.LayoutGrid.Children);
        }
        
        public override void CollectChanges(ChangeRecord e) {
            // The record is targeted at the category, and each AddChange gets a label followed by
            // the stored value and then the control value.
            e.SetTarget(this.category);
            if ((this.ColumnName != this.category.ColumnName)) {
                e.AddChange(Strings.Get(155881987), this.category.ColumnName, this.ColumnName);
            }
            if ((this.GetSortType() != this.category.SortType)) {
                e.AddChange(Strings.Get(155904330), this.category.SortType, this.GetSortType());
            }
            // The series is recorded as Apply will set it, so any sorting other than Series
            // records SortSeries becoming null.
            Morph.CSContracts.Charting.Series sortSeries = (this.GetSortType() == Morph.CSContracts.CategorySortType.Series) ? this.GetSortSeries() : null;
            if (!object.Equals(sortSeries, this.category.SortSeries)) {
                e.AddChange(Strings.Get(155904379), this.category.SortSeries, sortSeries);
            }
            if ((this.GetSortColumnName() != this.category.SortColumnName)) {
                e.AddChange(Strings.Get(155904362), this.category.SortColumnName, this.GetSortColumnName());
            }
            if ((this.GetSortAggregation() != this.category.SortColumnAggregation)) {
                e.AddChange(Strings.Get(155904257), this.category.SortColumnAggregation, this.GetSortAggregation());
            }
            if ((this.SortOrder != this.category.SortOrder)) {
                e.AddChange(Strings.Get(155904317), this.category.SortOrder, this.SortOrder);
            }
        }
        
        public override bool Validate() {
            // The grouping column is required for every sort type. The sort column is checked only
            // for value sorting and the series only for series sorting, and the first failed check
            // returns false.
            if (!this.ColumnSelector.ValidateSelection(Strings.Get(155882034), null)) {
                return false;
            }
            if (((this.GetSortType() == Morph.CSContracts.CategorySortType.Value) 
                        && !this.SortColumnSelector.ValidateSelection(Strings.Get(155904301), null))) {
                return false;
            }
            if (((this.GetSortType() == Morph.CSContracts.CategorySortType.Series) 
                        && !this.SeriesSelector.ValidateSelection(Strings.Get(155904450), null))) {
                return false;
            }
            return true;
        }
        
        public override void Apply() {
            this.category.ColumnName = this.ColumnName;
            this.category.SortType = this.GetSortType();
            // Apply also resets the fields the chosen sort type does not use. Series sorting sets
            // the sort column to an empty string and the aggregation to First, and value sorting
            // clears the series. Default ordering clears all three, so switching from Value to
            // Order leaves SortColumnName empty rather than keeping the old column.
            if ((this.GetSortType() == Morph.CSContracts.CategorySortType.Series)) {
                this.category.SortSeries = this.GetSortSeries();
                this.category.SortColumnName = string.Empty;
                this.category.SortColumnAggregation = Morph.CSContracts.Aggregation.First;
            }
            else {
                if ((this.GetSortType() == Morph.CSContracts.CategorySortType.Value)) {
                    this.category.SortColumnName = this.GetSortColumnName();
                    this.category.SortColumnAggregation = this.GetSortAggregation();
                    this.category.SortSeries = null;
                }
                else {
                    this.category.SortColumnName = string.Empty;
                    this.category.SortColumnAggregation = Morph.CSContracts.Aggregation.First;
                    this.category.SortSeries = null;
                }
            }
            // The sort order is copied for every sort type, including default ordering.
            this.category.SortOrder = this.SortOrder;
        }
        
        public override bool ShowCategoryEditor() {
            // Instead of closing, this swaps the host to a new chart overview page. Returning true
            // tells the host's Close that the close was handled here.
            this.GetHost().ShowContent(new ChartOverviewPage());
            return true;
        }
        
        public string ColumnName {
            get {
                return this.ColumnSelector.SelectedValue;
            }
        }
        
        public Morph.CSContracts.CategorySortType GetSortType() {
            // The checks run in a fixed order, so the default radio wins over the series radio.
            // When neither of them is checked the result is Value, whether or not the column radio
            // is checked.
            if (this.DefaultSortRadio.IsChecked.Value) {
                return Morph.CSContracts.CategorySortType.Order;
            }
            if (this.SeriesSortRadio.IsChecked.Value) {
                return Morph.CSContracts.CategorySortType.Series;
            }
            return Morph.CSContracts.CategorySortType.Value;
        }
        
        public void SetSortType(Morph.CSContracts.CategorySortType e) {
            // Each radio is set to true only for its own value, so for any of the three known sort
            // types exactly one radio ends up checked.
            this.DefaultSortRadio.IsChecked = new bool?((e == Morph.CSContracts.CategorySortType.Order));
            this.SeriesSortRadio.IsChecked = new bool?((e == Morph.CSContracts.CategorySortType.Series));
            this.ColumnSortRadio.IsChecked = new bool?((e == Morph.CSContracts.CategorySortType.Value));
        }
        
        public Morph.CSContracts.Charting.Series GetSortSeries() {
            // The as cast yields null when the selected item is missing or is not a Series.
            return (this.SeriesSelector.GetSelectedItem() as Morph.CSContracts.Charting.Series);
        }
        
        public string GetSortColumnName() {
            return this.SortColumnSelector.SelectedValue;
        }
        
        public Morph.CSContracts.Aggregation GetSortAggregation() {
            return this.AggregationComboBox.SelectedEnumValue<Morph.CSContracts.Aggregation>();
        }
        
        public void SetSortAggregation(Morph.CSContracts.Aggregation e) {
            this.AggregationComboBox.SelectedValue = e;
        }
        
        public Morph.CSContracts.SortOrder SortOrder {
            get {
                // The sort order enum value is read from the selector's index and written back the
                // same way, so the selector's items must stay in the enum's order. For example,
                // the enum value numbered 1 selects the second item.
                return ((Morph.CSContracts.SortOrder)(this.SortOrderSelector.SelectedIndex));
            }
            set {
                this.SortOrderSelector.SelectedIndex = ((int)(value));
            }
        }
    }
}
