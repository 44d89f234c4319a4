/*
 * Decides the drag-drop effect for items dropped on the rows list, refusing any column whose name
 * is already in GetSettings().Rows. A column list, a ColumnKeyItem and a ColumnSelectionItem are
 * each checked in their own way, and any other payload is accepted as a move.
 */
using Morph.Controls.ColumnCombo;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.DataServices;
using Morph.CSContracts.DataServices.Results;
using Morph.CSContracts.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;

#nullable enable

namespace AnalysisPanels
{
    internal sealed class RowsDropTarget : DropTarget
    {
        protected override DragDropEffects GetDropEffect(object dropTargetData)
        {
            var list = dropTargetData as List<DataGridColumn>;

            if (list != null)
            {
                // A column list is first checked by CanDropColumns and then by name against the
                // rows already listed.
                if (!CanDropColumns(list))
                {
                    return DragDropEffects.None;
                }

                // Not ok to add a column to the rows list that has already been added.
                if (list.Any(columnHeader=>GetSettings().Rows.Contains(columnHeader.Name)))
                {
                    return DragDropEffects.None;
                }
                return DragDropEffects.Move;
            }

            var model = dropTargetData as ColumnKeyItem;

            // A key item whose column is already among the rows is refused.
            if (model != null && GetSettings().Rows.Contains(model.ColumnName))
            {
                return DragDropEffects.None;
            }

            var model2 = dropTargetData as ColumnSelectionItem;

            // A selection item whose drop type is None skips the duplicate check and falls through
            // to Move.
            if (model2 != null && model2.GetDropType() != ColumnNameDropType.None && GetSettings().Rows.Contains(model2.ColumnName))
            {
                return DragDropEffects.None;
            }

            // Any other payload, including null, is allowed as a move.
            return DragDropEffects.Move;
        }
    }
}
