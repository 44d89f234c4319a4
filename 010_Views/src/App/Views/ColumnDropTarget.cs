/*
 * Decides whether a dragged payload may be dropped here. A list of grid columns, a Filter or a
 * ColumnFilter gets None when its column name is already in the Rows of dfu(). Every other payload
 * gets Move.
 */
namespace App.Views
{
    using System.Windows;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A drop target that refuses columns that are already in the rows.
    /// </summary>
    internal sealed class ColumnDropTarget : DragDropTargetBase
    {
        protected override DragDropEffects __n35abeccfd8eeb3d576d62fd4(object current)
        {
            if (current is List<Morph.Controls.DataGrid.DataGridColumn>)
            {
                List<Morph.Controls.DataGrid.DataGridColumn> columns = (List<Morph.Controls.DataGrid.DataGridColumn>)current;

                // A single matching column refuses the whole list, while an empty list is
                // accepted.
                if (columns.Any(c => IsColumnInRows(c)))
                    return DragDropEffects.None;
            }
            else if (current is Morph.CSContracts.Filter)
            {
                Morph.CSContracts.Filter filter = (Morph.CSContracts.Filter)current;

                if (dfu().Rows.Contains(filter.ColumnName))
                    return DragDropEffects.None;
            }
            else if (current is ColumnFilter)
            {
                ColumnFilter parameter = current as ColumnFilter;

                // When bqg() is zero the name is not checked, so the drop falls through to Move.
                if (parameter.bqg() != 0 && dfu().Rows.Contains(parameter.ColumnName))
                    return DragDropEffects.None;
            }

            // Null and payloads of unlisted types also reach this line.
            return DragDropEffects.Move;
        }

        private bool IsColumnInRows(Morph.Controls.DataGrid.DataGridColumn column)
        {
            return dfu().Rows.Contains(column.Name);
        }

        private bool ContainsColumn(Morph.Controls.DataGrid.DataGridColumn column)
        {
            return dfu().Rows.Contains(column.Name);
        }
    }
}
