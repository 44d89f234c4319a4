/*
 * Adapts a workspace table control to the column selector base by supplying its data grid and the
 * name of its active column. Both answers fall back to null or an empty string while no table is
 * set.
 */
using Morph.Controls.CellFormatting;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Core;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed class TableColumnPicker : ColumnSelectorBase
    {
        private WorkspaceTableControl table;

        protected override dje_zZVTJTGR9SMENQ7YWQC5RN3CVR2PUVL5G6Q_ejd GetDataGrid()
        {
            var workspaceTableControl = table;
            if (workspaceTableControl == null)
            {
                return null;
            }
            return workspaceTableControl.DataGrid;
        }

        protected override string GetColumnName()
        {
            var workspaceTableControl = table;
            // An empty string covers both a missing table and a table with no active column.
            if (workspaceTableControl == null || workspaceTableControl.ActiveTableColumn == null)
            {
                return string.Empty;
            }
            return table.ActiveTableColumn.Name;
        }

        #region Methods

        public void SetTable(WorkspaceTableControl e)
        {
            // The field is assigned before evm runs, so anything evm triggers through the
            // overrides sees the new table.
            table = e;
            evm();
        }

        #endregion
    }
}
