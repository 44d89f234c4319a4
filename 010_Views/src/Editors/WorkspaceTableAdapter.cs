/*
 * Connects a WorkspaceTableControl to the TableBindingBase logic: BindTableControl stores the
 * control and then calls InitializeComponent, and the overrides return null or an empty name until
 * a control is bound.
 */
namespace Editors
{
    internal sealed class WorkspaceTableAdapter : TableBindingBase
    {
        private Morph.Controls.Workspace.WorkspaceTableControl table;

        protected override DataGridHost GetGridHost()
        {
            if (this.table == null) return null;
            return table.DataGrid;
        }

        protected override string GetActiveColumnName()
        {
            if (this.table == null || this.table.ActiveTableColumn == null) return string.Empty;
            return table.ActiveTableColumn.Name;
        }

        public void BindTableControl(Morph.Controls.Workspace.WorkspaceTableControl table)
        {
            this.table = table;
            this.InitializeComponent();
        }
    }
}
