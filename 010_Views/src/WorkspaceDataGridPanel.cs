/*
 * A search window that shows the data of one workspace table control. Until a table is attached,
 * it supplies no dataset and no grid. Its empty-grid message appears only when the table's active
 * action has invalid output.
 */
using System;
using Morph.CSContracts.Configuration;
using Morph.FSContracts;
using Morph.Workflow.Workspace;

internal sealed class WorkspaceDataGridPanel : Views.SearchWindow2
{
    private WorkspaceTableControl m_tableControl;

    public WorkspaceDataGridPanel(LocationAndSize size) : base(size)
    {
    }

    public void AttachWorkspaceTable(WorkspaceTableControl tableControl)
    {
        // Same as ApplyWorkspaceTable; both store the table and refresh the info messages so the
        // empty-grid text follows the new table.
        ApplyWorkspaceTable(tableControl);
    }

    public void ApplyWorkspaceTable(WorkspaceTableControl tableControl)
    {
        m_tableControl = tableControl;
        UpdateInfoMessages();
    }

    protected override string GetEmptyGridMessage()
    {
        // With no table or no active action, the grid gets no message; an action with valid output
        // also gets an empty message.
        if (m_tableControl != null && m_tableControl.ActiveAction != null && !m_tableControl.ActiveAction.IsOutputValid)
        {
            return ResourceStrings.ResolveString(548451246);
        }

        return String.Empty;
    }

    protected override IDataset GetDataset()
    {
        return m_tableControl?.GetDataset();
    }

    protected override Views.GridHostControl DataGrid => m_tableControl?.TableView.DataGrid;
}
