/*
 * Panel that edits how the first category of the assigned ChartCore is sorted: by its values, by
 * one series, or by a column with an aggregation, plus the sort order. ShowProperties loads the
 * category into the controls, Validate and HasPropertyChanges check them, and Apply writes them
 * back, clearing the fields the chosen sort type doesn't use. The radio buttons' Checked handlers
 * clear the inputs of the other sort types and update visibility, except while
 * _isShowingProperties is set during loading. UpdateSeries reloads the series choices from the
 * chart and drops a sort series that is no longer among them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.Wpf.Common.Utils;


namespace Morph.Charting
{
   /// <summary>
   ///
   /// </summary>
   partial class SortSettingsControl
   {
      public SortSettingsControl()
      {
         InitializeComponent();
         // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
         this.rsSortOrder.SetEnumOptionsExcept<SortOrder>(null);
      }

      /// <summary>
      /// True while ShowProperties fills the controls, so setting SortType there does not make the
      /// radio handlers clear the combo boxes that are about to be loaded.
      /// </summary>
      private bool _isShowingProperties;

      public ChartCore ChartCore { get; set; }

      /// <summary>
      /// Only the first category is edited, so ChartCore must hold at least one.
      /// </summary>
      private Category Category { get { return this.ChartCore?.Categories[0]; } }

      public MetaDataset MetaDataset { get; set; }

      public void ShowProperties()
      {
         this._isShowingProperties = true;

         if (this.MetaDataset != null)
            cboSortColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(this.MetaDataset, this.Category.SortColumnName), this.Category.SortColumnName, false);
         else
            cboSortColumnName.LoadItemsFromStrings(null, this.Category.SortColumnName, false);  // (ColumnNames don't exist)

         this.SortType = this.Category.SortType;
         cboSortSeries.LoadItemsFromObjects(this.ChartCore.Series, this.Category.SortSeries, new SeriesComparer(false));
         cboAggregation.Initialize(this.Category.SortColumnAggregation, new[] { default(Aggregation), Aggregation.Concatenate });
         this.SortColumnAggregation = this.Category.SortColumnAggregation;
         this.SortOrder = this.Category.SortOrder;

         this._isShowingProperties = false;

         // The handlers were skipped during loading, so visibility is set once here for the loaded
         // sort type.
         SetAvailabilityOfControls();
      }

      public void UpdateSeries()
      {
         // Series are matched by DisplayName and Aggregation rather than by reference. If none
         // matches, sorting falls back to Values, which checks rbSortValues and so can run its
         // handler that clears every combo box.
         if (   this.SortType == CategorySortType.Series
             && this.SortSeries != null
             && !ChartCore.Series.Any(obj => obj.DisplayName == this.SortSeries.DisplayName && obj.Aggregation == this.SortSeries.Aggregation))  // (The sort series has been deleted.)
         {
            this.SortType = CategorySortType.Values;
            this.Category.SortSeries = null;
         }

         // The combo is reselected to the category's stored sort series, so a series that was
         // picked but not applied is replaced.
         cboSortSeries.LoadItemsFromObjects(this.ChartCore.Series, this.Category.SortSeries, new SeriesComparer(false));
      }

      public bool Validate(Action beforeMessageCallback = null)
      {
         // Only the inputs of the active sort type are required; a Values sort always passes, and
         // the callback is handed on to each required check.
         if (this.SortType == CategorySortType.Column)
         {
            if (!cboSortColumnName.ValidateRequired("Sort Column", beforeMessageCallback))
               return false;

            if (!cboAggregation.ValidateRequired("Aggregation", beforeMessageCallback))
               return false;
         }

         if (this.SortType == CategorySortType.Series)
         {
            if (!cboSortSeries.ValidateRequired("Sort by Series", beforeMessageCallback))
               return false;
         }

         return true;
      }

      public void Apply()
      {
         this.Category.SortType = this.SortType;

         if (this.SortType == CategorySortType.Series)
         {
            this.Category.SortSeries = this.SortSeries;
            // Both the series object and its position in ChartCore.Series are stored.
            this.Category.SortSeriesIndex = this.ChartCore.Series.IndexOf(this.SortSeries);

            // Clear.
            this.Category.SortColumnName = string.Empty;
            this.Category.SortColumnAggregation = Aggregation.None;
         }
         else if (this.SortType == CategorySortType.Column)
         {
            this.Category.SortColumnName = this.SortColumnName;
            this.Category.SortColumnAggregation = this.SortColumnAggregation;

            // Clear.
            this.Category.SortSeries = null;
            this.Category.SortSeriesIndex = 0;
         }
         else
         {
            // A Values sort keeps none of the series or column fields.
            this.Category.SortColumnName = string.Empty;
            this.Category.SortColumnAggregation = Aggregation.None;
            this.Category.SortSeries = null;
            this.Category.SortSeriesIndex = 0;
         }

         // The sort order applies to every sort type.
         this.Category.SortOrder = this.SortOrder;
      }

      private void SetAvailabilityOfControls()
      {
         WpfUtil.SetVisibility(this.SortType == CategorySortType.Series, cboSortSeries);
         WpfUtil.SetVisibility(this.SortType == CategorySortType.Column, cboSortColumnName, cboAggregation);
      }

      private CategorySortType SortType
      {
         get
         {
            // If neither Values nor Series is checked the type is Column, even when no button is
            // checked at all.
            if (this.rbSortValues.IsChecked.Value)
               return CategorySortType.Values;

            if (this.rbSortSeries.IsChecked.Value)
               return CategorySortType.Series;

            return CategorySortType.Column;
         }

         set
         {
            // Checking a button raises its Checked event, and _isShowingProperties decides whether
            // that handler clears anything.
            this.rbSortValues.IsChecked = value == CategorySortType.Values;
            this.rbSortSeries.IsChecked = value == CategorySortType.Series;
            this.rbSortColumn.IsChecked = value == CategorySortType.Column;
         }
      }

      public bool HasPropertyChanges()
      {
         // A null selected series counts as matching whatever the category holds, so clearing the
         // series combo alone reports no change.
         if (  this.SortType == this.Category.SortType
             && (this.SortSeries == null || this.SortSeries.Equals(this.Category.SortSeries))
             && this.SortColumnName == this.Category.SortColumnName
             && this.SortColumnAggregation == this.Category.SortColumnAggregation
             && this.SortOrder == this.Category.SortOrder)
            return false;

         return true;
      }

      private Series SortSeries { get { return this.cboSortSeries.GetSelectedObject() as Series; } }

      private string SortColumnName { get { return this.cboSortColumnName.SelectedValue; } }

      private Aggregation SortColumnAggregation { get { return this.cboAggregation.SelectedEnumValue<Aggregation>(); } set { this.cboAggregation.SelectedValue = value; } }

      private SortOrder SortOrder { get { return (SortOrder)this.rsSortOrder.SelectedIndex; } set { this.rsSortOrder.SelectedIndex = (int)value; } }

      private void rbSortValues_Checked(object sender, RoutedEventArgs e)
      {
         if (!this._isShowingProperties)
         {
            // Values needs no input, so all three combo boxes are cleared; the Series and Column
            // handlers clear only the other type's boxes.
            this.cboSortSeries.SelectedIndex = -1;
            this.cboSortColumnName.SelectedIndex = -1;
            this.cboAggregation.SelectedIndex = -1;

            SetAvailabilityOfControls();
         }
      }

      private void rbSortSeries_Checked(object sender, RoutedEventArgs e)
      {
         if (!this._isShowingProperties)
         {
            this.cboSortColumnName.SelectedIndex = -1;
            this.cboAggregation.SelectedIndex = -1;

            SetAvailabilityOfControls();
         }
      }

      private void rbSortColumn_Checked(object sender, RoutedEventArgs e)
      {
         if (!this._isShowingProperties)
         {
            this.cboSortSeries.SelectedIndex = -1;

            SetAvailabilityOfControls();
         }
      }
   }
}
