/*
 * Checks whether dragged grid columns or an axis item may be dropped on the row axis, then applies
 * the drop. QueryDropEffect refuses names already in the rows, except a row item being reordered.
 * ApplyDrop reorders, moves or inserts row names and calls bid() after each change it makes.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.Controls.DataGrid;

namespace Editors
{
    internal sealed class ColumnDropHandler : CrossTableEditorBase
    {
        protected override DragDropEffects QueryDropEffect(object data)
        {
            if(data is List<DataGridColumn> columns)
            {
                // A single name already in the rows rejects the whole list.
                if(columns.Any(column => bic().Rows.Contains(column.Name))) return DragDropEffects.None;
            }
            else if(data is AxisItem item && item.gib() != AxisKind.Row && bic().Rows.Contains(item.ColumnName)) return DragDropEffects.None;
            // Anything else, including other data types, reports Move.
            return DragDropEffects.Move;
        }

        protected override void ApplyDrop(object data, int index, bool insertAfter, bool option)
        {
            if(data is AxisItem item)
            {
                if(item.gib() == AxisKind.Row)
                {
                    // Example: rows A,B,C,D; dropping A after C turns index 2 into 3, then the
                    // next line lowers it to 2 because A's position 0 is below 3.
                    if(insertAfter) index++;
                    // ChangeIndex removes the row first, so a row moved down lands one place higher.
                    if(bic().Rows.Names.ToList().IndexOf(item.ColumnName) < index) index--;
                    bic().Rows.ChangeIndex(item.ColumnName, index);
                    bid();
                }
                else if(item.gib() == AxisKind.Column)
                {
                    // Skipping names already in the rows leaves the source axis untouched.
                    if(!bic().Rows.Contains(item.ColumnName))
                    {
                        bic().Rows.Add(item.ColumnName);
                        bic().Columns.Remove(item.ColumnName);
                        bid();
                    }
                }
                else if(item.gib() == AxisKind.Metric)
                {
                    if(!bic().Rows.Contains(item.ColumnName))
                    {
                        bic().Rows.Add(item.ColumnName);
                        bic().Metrics.RemoveFirst(item.ColumnName);
                        bid();
                    }
                }
            }
            else if(data is List<DataGridColumn> columns)
            {
                // The duplicate rule from QueryDropEffect is checked again, so nothing is inserted
                // if any name is already a row.
                if(columns.Any(column => bic().Rows.Contains(column.Name))) return;
                // A null result from bmj abandons the drop.
                if(GridMath.bmj(columns) == null) return;
                var names = columns.Select(column => column.Name).ToList();
                if(insertAfter) index++;
                bic().Rows.InsertRange(names, index);
                bid();
            }
        }
    }
}

#pragma warning restore 1591
