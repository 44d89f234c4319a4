/*
 * Handles drops onto a chart box. A list holding exactly one grid column is resolved to the table
 * that owns it, and that table is added under the column's name. A dragged Series is added either
 * as its chart's source table or as the series itself. Only Series items get a drop effect: Copy
 * while Ctrl is held, Move otherwise.
 */
namespace App
{
    using Morph.CSContracts;
    using Morph.CSContracts.Charting;
    using System.Collections.Generic;
    using System.Windows.Input;
    using D = Morph.Controls.DataGrid;
    using W = System.Windows;

    internal sealed class SeriesDropHandler : DropHandlerBase
    {
        public SeriesDropHandler()
        {
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected override bool AllowsDuplication() { return false; /* duplication not allowed */ }

        protected override W.DragDropEffects GetDropEffect(object item)
        {
            if (item is Series series)
            {
                // The modifiers are masked, so Ctrl still gives Copy when Shift or Alt is also
                // held.
                return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control ? W.DragDropEffects.Copy : W.DragDropEffects.Move;
            }
            // Any other item, including a column list, gets None here.
            return W.DragDropEffects.None;
        }

        protected override void HandleDrop(object item, int itemIndex, bool isDuplication, bool isSourceTable)
        {
            if (item is List<D.DataGridColumn> columns)
            {
                // An empty list or a selection of several columns is ignored.
                if (columns.Count != 1) { return; }
                var newColumnTable = EffectFactory.FindColumnsTable(columns);
                // If no table is found for the column, the drop does nothing.
                if (newColumnTable == null) { return; }
                GetEditorPane().WorkArea.AddTableToChartBox(GetEditorPane(), columns[0].Name, newColumnTable);
            }
            else if (item is Series series)
            {
                // With isSourceTable set, the chart's whole source table is added under the
                // series' column name instead of the series object.
                if (isSourceTable)
                {
                    GetEditorPane().WorkArea.AddTableToChartBox(GetEditorPane(), series.ColumnName, GetEditorPane().GetChart().SourceTable);
                }
                else
                {
                    GetEditorPane().WorkArea.AddSeriesToChartBox(GetEditorPane(), series);
                }
            }
        }
    }
}
