/*
 * Lets the user pick, per column name, no aggregation, a total or an average, and keeps a
 * ColumnTotalCollection in step with those choices. Bind stores the collection and sets the column
 * names as the list's items. Once the list has generated its item containers, RefreshAggregations
 * gives each row's ToggleGroup its three buttons and selects the one matching the collection. User
 * selections come back through OperationComboBox_SelectionChanged, which adds, updates or removes
 * that column's entry and raises Changed unless the selection was made by RefreshAggregations
 * itself.
 */
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for AggregationView.xaml
    /// </summary>
    internal sealed partial class AggregationView : UserControl
    {
        /// <summary>
        /// The collection the caller passed to Bind, held by reference; Add, Remove and Aggregation
        /// edits go straight into it.
        /// </summary>
        private ColumnTotalCollection _ReportColumnTotals;
        /// <summary>
        /// True while RefreshAggregations selects buttons from code, so the selection handler still
        /// updates the collection but does not raise Changed.
        /// </summary>
        private bool _Invalidating;

        private event EventHandler Changed;

        public AggregationView()
        {
            InitializeComponent();

            ColumnList.ItemContainerGenerator.StatusChanged +=
            new EventHandler(ItemContainerGenerator_StatusChanged);
        }

        /// <summary>
        /// Backing value additinoal column types.
        /// </summary>
        public ColumnTotalCollection GetTotals()
        {
            return _ReportColumnTotals;
        }

        /// <summary>
        /// Backing value additinoal column types.
        /// </summary>
        private void SetTotals(ColumnTotalCollection value)
        {
            _ReportColumnTotals = value;
        }

        /// <summary>
        /// Initializes the control with the associated additional column types.
        /// </summary>
        public void Bind(IList<string> columns, ColumnTotalCollection totals)
        {
            this.SetTotals(totals);
            this.ColumnList.ItemsSource = columns;
        }

        /// <summary>
        /// Create the aggregated columns whenever any aggregate type changed for the column.
        /// </summary>
        private void OperationComboBox_SelectionChanged(object sender, EventArgs e)
        {
            // The row's column name is read from the ToggleGroup's Tag, and the selected button's
            // tag is one of the Aggregation values added in RefreshAggregations.
            var combobox = (ToggleGroup)sender;
            var colname = (string)combobox.Tag;
            var aggregation = (Aggregation)combobox.GetSelectedTag();
            var existingAgg = _ReportColumnTotals.FindByKey(colname);
            // None means no entry. Selecting None on a column without an entry does nothing, and
            // on a column with one it removes the entry. Any other choice creates or overwrites
            // the entry; for example, picking Average on a column holding Sum only changes that
            // entry to Average.
            if (existingAgg == null)
            {
                if (aggregation != Aggregation.None)
                {
                    _ReportColumnTotals.Add(new ColumnTotal(colname, aggregation));
                }
            }
            else
            {
                if (aggregation == Aggregation.None)
                {
                    _ReportColumnTotals.Remove(existingAgg);
                }
                else
                {
                    existingAgg.Aggregation = aggregation;
                }
            }
            if (!_Invalidating)
            {
                RaiseChanged(EventArgs.Empty);
            }
        }

        public void RefreshAggregations()
        {
            if (this.ColumnList.ItemsSource == null)
            {
                return;
            }
            // Only containers realized by the virtualizing panel are visited; rows realized later
            // are covered when the generator reports ContainersGenerated again.
            var itemspresenter = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(ColumnList);
            if (itemspresenter == null)
            {
                return;
            }
            this._Invalidating = true;
            foreach (var objitem in itemspresenter.Children)
            {
                var contpresenter = (ContentPresenter)objitem;
                var columnName = WpfUtil.FindFirstVisualChild<TextBlock>(contpresenter).Text;
                var combobox = WpfUtil.FindFirstVisualChild<ToggleGroup>(contpresenter);
                // Buttons are added only while the row's group is empty, so repeated refreshes of
                // the same container don't duplicate them.
                if (combobox.GetItemCount() == 0)
                {
                    combobox.AddButton("(none)", null, null, null, Aggregation.None);
                    combobox.AddButton("Total", null, null, null, Aggregation.Sum);
                    combobox.AddButton("Average", null, null, null, Aggregation.Average);
                }
                // A column with no entry in the collection shows (none).
                var colagg = _ReportColumnTotals.FindByKey(columnName);
                if (colagg == null)
                {
                    combobox.SelectByTag(Aggregation.None);
                }
                else
                {
                    combobox.SelectByTag(colagg.Aggregation);
                }
            }
            this._Invalidating = false;
        }

        /// <summary>
        /// Reset all aggregation calculations for the columns.
        /// </summary>
        public void ResetAggregations()
        {
            // Every entry is set to None, and the refresh then reselects each visible row's
            // buttons to match.
            foreach (var coltotal in this._ReportColumnTotals)
            {
                coltotal.Aggregation = Aggregation.None;
            }
            this.RefreshAggregations();
        }

        public void AddChangedHandler(EventHandler handler)
        {
            Changed += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            Changed -= handler;
        }

        protected void RaiseChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Before containers exist there are no rows to find, so the refresh waits for this
            // status.
            if (ColumnList.ItemContainerGenerator.Status ==
                System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                RefreshAggregations();
            }
        }
    }
}
