/*
 * Handles drops onto a chart. GetDropEffect picks the effect for a dragged payload, and HandleDrop
 * applies it through the chart window's work area. Two payloads are acted on. A list of exactly
 * one column becomes a new series. An existing series is either added again as a new series built
 * from its source column, or moved.
 */
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Views
{
    internal sealed class ChartDropTarget : DropTargetBase
    {
        public ChartDropTarget()
        {
        }
        /// <summary>
        /// Reports to the base class that this target does not take reorderable drops.
        /// </summary>
        protected override bool IsReorderable()
        {
            return false;
        }

        /// <summary>
        /// A single dragged column gets Copy. An existing series gets Copy while Ctrl is held and Move
        /// otherwise. Any other payload reports None here.
        /// </summary>
        protected override System.Windows.DragDropEffects GetDropEffect(object data)
        {
            bool result;
            if (data is System.Collections.Generic.List<Column> && ((System.Collections.Generic.List<Column>)data).Count == 1)
            {
                return System.Windows.DragDropEffects.Copy;
            }
            if (data is Series)
            {
                if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
                {
                    return System.Windows.DragDropEffects.Copy;
                }
                return System.Windows.DragDropEffects.Move;
            }
            return System.Windows.DragDropEffects.None;
        }

        protected override void HandleDrop(object data, int index, bool isInternal, bool isCopy)
        {
            // Column drops arrive as a list. Only a one-element list is used, which matches
            // GetDropEffect offering Copy only when Count is 1.
            if (data is System.Collections.Generic.List<Column>)
            {
                System.Collections.Generic.List<Column> list = (System.Collections.Generic.List<Column>)data;
                if (list.Count != 1)
                {
                    return;
                }
                this.GetChartWindow().WorkArea.AddSeriesFromColumn(this.GetChartWindow(), list[0]);
                return;
            }
            if (data is Series)
            {
                Series series = (Series)data;
                // The series' source column is found by its ColumnName among the columns of the
                // chart's source table, and a copy is built from that column.
                Column column = ((Morph.CSContracts.XmlPersistableKeyedCollection<string, Morph.CSContracts.Column>)this.GetChartWindow().GetChart().SourceTable.Columns).FindByKey(series.ColumnName);
                if (isCopy)
                {
                    this.GetChartWindow().WorkArea.AddSeriesFromColumn(this.GetChartWindow(), column);
                    return;
                }
                // Without isCopy, the dragged series object itself goes to MoveSeries, so no new
                // series is created.
                this.GetChartWindow().WorkArea.MoveSeries(this.GetChartWindow(), series);
            }
        }
    }
}
