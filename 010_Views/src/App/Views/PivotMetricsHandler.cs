/*
 * A cross-table handler that refuses plain removal and uses RemoveItem to turn a field into the
 * selected metric through EnsureMetric, then calls cdd. RemoveItem accepts a dimension or metric
 * column, a filter, or a single grid column. A dimension column is first taken out of cdc().Rows,
 * and a metric column out of cdc().Columns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.DataAnalysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
namespace App.Views
{
    internal sealed class PivotMetricsHandler : CrossTableBase
    {
        public PivotMetricsHandler()
        {
        }
        protected override bool CanRemove()
        {
            return false;
        }
        protected override void RemoveItem(object item, int index, bool replaced, bool added)
        {
            if (item is ColumnDescriptor column)
            {
                if (column.dxc() == ColumnKind.Dimension)
                {
                    cdc().Rows.Remove(column.ColumnName);
                    EnsureMetric(column.ColumnName);
                    cdd();
                    return;
                }
                if (column.dxc() == ColumnKind.Metric)
                {
                    cdc().Columns.Remove(column.ColumnName);
                    EnsureMetric(column.ColumnName);
                    cdd();
                    return;
                }
                // A column of any other kind leaves the table unchanged.
                return;
            }
            if (item is Filter filter)
            {
                EnsureMetric(filter.ColumnName);
                cdd();
                return;
            }
            // A grid-column selection is handled only when exactly one column is chosen and cga
            // finds a node for it. Then cdd receives that node and runs only when EnsureMetric
            // reports a change, unlike the branches above, which call cdd every time.
            var cols = item as List<Morph.Controls.DataGrid.DataGridColumn>;
            if (cols != null)
            {
                if (cols.Count != 1)
                {
                    return;
                }
                var node = ActionValueFormatter.cga(cols);
                if (node == null)
                {
                    return;
                }
                if (EnsureMetric(cols[0].Name))
                {
                    cdd(node);
                }
            }
        }
        /// <summary>
        /// Returns true if it is a new metric/fact interested in the report. Return false if it was already selected.
        /// </summary>
        public bool EnsureMetric(string item)
        {
            // Looks the name up paired with the default PivotAggregation. Example: with metrics
            // [Sales, Qty] and index 0 selected, EnsureMetric("Qty") selects 1 and returns true,
            // and a second call returns false. EnsureMetric("Cost") appends it at index 2, selects
            // it and returns true.
            var index = cdc().Metrics.IndexOf(item, default(PivotAggregation));
            if (index == -1)
            {
                cdc().Metrics.Add(new CrossTableMetric(item));
                cdc().SelectedMetricIndex = cdc().Metrics.Count - 1;
                return true;
            }

            if (cdc().SelectedMetricIndex != index)
            {
                cdc().SelectedMetricIndex = index;
                return true;
            }
            return false;
        }
    }
}
