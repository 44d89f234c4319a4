using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Morph.Workflow.Workspace
{
    /// <summary>
    /// Where dragged grid columns come from (the workspace boxes take column drops on their legends): the table whose
    /// grid shows them.
    /// </summary>
    internal static class ControlFocusHelper
    {
        /// <summary>
        /// The table of the workspace table control whose grid holds the first column; null when the columns come from
        /// no table (a dataset view) or there are none.
        /// </summary>
        public static Table GetTableFromColumns(List<DataGridColumn> columns)
        {
            var grid = columns?.FirstOrDefault()?.DataGrid;
            return grid == null ? null : WpfUtil.FindParentByType<WorkspaceTableControl>(grid)?.Table;
        }
    }

    /// <summary>
    /// The dataset view (the search dataset window's grid panel) whose grid holds dragged columns.
    /// </summary>
    internal static class ColumnSourceHelper
    {
        public static WorkspaceDataGridPanel GetDatasetControlFromColumns(List<DataGridColumn> columns)
        {
            var grid = columns?.FirstOrDefault()?.DataGrid;
            return grid == null ? null : WpfUtil.FindParentByType<WorkspaceDataGridPanel>(grid);
        }
    }
}
