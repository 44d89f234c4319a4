/*
 * Decides the drag-and-drop effect for data dropped on a column target. A list of grid columns, a
 * Filter or a FilterClause is refused when a column name it carries is already among the target's
 * rows, and any other data is accepted as a move.
 */
namespace Editors
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using Morph.Controls.DataGrid;
    using Morph.CSContracts;

    internal sealed class ColumnDropHandler : DropTargetBase
    {
        public ColumnDropHandler()
        {
        }

        protected override DragDropEffects GetDropEffect(
            object data)
        {
            // Data of any other type, including null, passes every check and gets Move.
            var columns = data as List<DataGridColumn>;
            if (columns != null)
            {
                if (!ColumnsAcceptable(columns))
                {
                    return DragDropEffects.None;
                }

                // One duplicate refuses the whole list: dragging columns A and B onto a target
                // that already has B gives None.
                if (columns.Any(
                    v => this.GetColumns().Rows.Contains(v.Name)))
                {
                    return DragDropEffects.None;
                }
            }
            else
            {
                var filter = data as Filter;
                if (filter != null)
                {
                    if (this.GetColumns().Rows.Contains(filter.ColumnName))
                    {
                        return DragDropEffects.None;
                    }
                }
                else
                {
                    var col = data as FilterClause;
                    // A clause whose Type is None is never refused, even when its column name is
                    // already present.
                    if (col != null
                        && col.Type != FilterClause.TypeEnum.None
                        && this.GetColumns().Rows.Contains(col.ColumnName))
                    {
                        return DragDropEffects.None;
                    }
                }
            }

            return DragDropEffects.Move;
        }

        private bool GetMatching(
            DataGridColumn v)
        {
            return this.GetColumns().Rows.Contains(v.Name);
        }
    }
}
