/*
 * Drop handler for a chart's series area that changes the editor's work area. A dragged category
 * becomes a new series, a dragged column list becomes a new band of series, and a dragged series
 * dropped here is removed. The after flag shifts the insert position one slot to the right.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Charting;

namespace Editors {
    sealed class SeriesDropTarget : DragDropHandlerBase {
        /// <summary>
        /// Only categories get a drop effect: copy while Ctrl is held, otherwise move.
        /// </summary>
        protected override DragDropEffects GetDropEffect(object dragData) {
            if (dragData is Category) {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                    return DragDropEffects.Copy;
                }
                return DragDropEffects.Move;
            }
            return DragDropEffects.None;
        }

        protected override void Drop(object dragData, int dropIndex, bool after, bool InNewBand) {
            if (dragData is Series) {
                GetEditor().WorkArea.removeSeries(dropIndex);
                return;
            }

            if (dragData is Category) {
                var category = (Category)dragData;
                var series = new Series { ColumnName = category.ColumnName };
                if (after) {
                    dropIndex++;
                }

                // In a new band the series goes in as a one-item list; otherwise only the index is
                // passed to addSeries.
                if (InNewBand) {
                    GetEditor().WorkArea.addBand(GetEditor(), new List<Series> { series }, dropIndex, null);
                }
                else {
                    GetEditor().WorkArea.addSeries(GetEditor(), dropIndex);
                }

                return;
            }

            if (dragData is List<Column>) {
                var cols = (List<Column>)dragData;
                var seriesList = cols.Select(c => new Series { ColumnName = c.ColumnName }).ToList();

                // Expects at least one column, and the first column's table stands for all of
                // them. Null is passed when that table is already the chart's source table.
                var table = GetChart().SourceTable == cols[0].Table
                    ? null            // existing data
                    : cols[0].Table;  // new data to existing chart

                if (after) {
                    dropIndex++;
                }

                GetEditor().WorkArea.addBand(GetEditor(), seriesList, dropIndex, table);
            }
        }
    }
}
