/*
 * Autocomplete text box that gets its column source and default text from a workspace table
 * control linked through SetTableControl.
 */
using Morph.Workflow.Workspace;

namespace Views;

internal sealed class WorkspaceTableColumnSource : AutoCompleteTextBox
{
    private WorkspaceTableControl? _tableControl;

    protected override GridHostControl? GetColumnSource()
    {
        // Null until a table control is linked.
        return _tableControl?.TableView.DataGrid;
    }

    protected override string GetDefaultText()
    {
        // Empty text until a table control with an active column is linked.
        if (_tableControl == null || _tableControl.ActiveTableColumn == null)
        {
            return string.Empty;
        }

        return _tableControl.ActiveTableColumn.Name;
    }

    public void SetTableControl(WorkspaceTableControl tableControl)
    {
        _tableControl = tableControl;
        // CommitText runs after the field is assigned, so the overrides above already see the new
        // table.
        CommitText();
    }
}
