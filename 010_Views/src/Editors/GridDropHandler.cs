/*
 * Handles drops onto a chart's item list. A single grid column that is dropped in becomes a new
 * series on the owning chart, while a dragged series is either copied as another series of the
 * same column or moved. Drops from outside the control are refused.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Charting;

namespace Editors
{
    internal sealed class GridDropHandler : ChartItemList
    {
        private ChartControl GetChart()
        {
            return GetOwnerControl() as ChartControl;
        }

        protected override bool IsExternalDropAllowed
        {
            get { return false; }
        }

        protected override DragDropEffects GetDragEffect(object item)
        {
            if (item is Series)
            {
                // Holding Control turns a series drag into a copy; without it, and for every
                // non-series item, the effect is a move.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                {
                    return DragDropEffects.Move;
                }
                return DragDropEffects.Copy;
            }
            return DragDropEffects.Move;
        }

        protected override void DropItem(object item, int index, bool isExternal, bool isCopy)
        {
            var columns = item as List<DataGridColumn>;
            if (columns != null)
            {
                // Only a drag of exactly one column adds a series; zero or several columns, or
                // columns with no resolvable source table, are ignored.
                if (columns.Count != 1)
                {
                    return;
                }
                Table table = GridMath.GetSourceTable(columns);
                if (table == null)
                {
                    return;
                }
                GetChartEditor().AddSeries(GetChart(), columns[0].Name, table);
                return;
            }

            var series = item as Series;
            if (series != null)
            {
                if (isCopy)
                {
                    // A copy builds a fresh series for the same column name from the chart model's
                    // source table rather than duplicating the dragged object.
                    GetChartEditor().AddSeries(GetChart(), series.ColumnName, GetChart().GetChartModel().SourceTable);
                    return;
                }
                GetChartEditor().MoveSeries(GetChart(), series);
            }
        }
    }
}
