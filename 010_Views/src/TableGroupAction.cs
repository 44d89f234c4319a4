/*
 * Records the adding of a table, and possibly of a new group, so the change can be undone and
 * redone against the shared work area.
 */
using Morph.CSContracts;

/// <summary>
/// Undoable action that adds a table, optionally together with a new group.
/// </summary>
internal class TableGroupAction : WorkAreaAction
{
    protected Table table;
    protected Group workspaceGroup;
    protected Group newGroup;

    public TableGroupAction(Table table)
    {
        this.table = table;
    }

    public TableGroupAction(Table table, Group workspaceGroup, Group newGroup)
    {
        this.table = table;
        this.workspaceGroup = workspaceGroup;
        this.newGroup = newGroup;
    }

    public override void Undo()
    {
        // The table is removed before its new group, and Restore runs the steps in reverse, adding
        // the group before the table. After the undo, the workspace holding workspaceGroup is
        // selected when one was given.
        GetWorkArea().RemoveTable(table);
        if (newGroup != null)
            GetWorkArea().RemoveGroup(newGroup);
        if (workspaceGroup != null)
            GetWorkArea().SelectedWorkspace = GetWorkArea().FindWorkspaceByGroup(workspaceGroup);
    }

    public override void Restore()
    {
        if (newGroup != null)
            GetWorkArea().AddGroup(newGroup, -1);
        GetWorkArea().AddTable(table, true);
        GetWorkArea().SelectedWorkspace = GetWorkArea().FindWorkspaceByGroup(table.Group);
        GetWorkArea().RefreshTableControls();
    }

    public override string Description
    {
        get
        {
            // Names the new group when one was created, and otherwise the table's current group.
            Group group = newGroup ?? table.Group;
            return ResourceStrings.ResolveString(548436087) + table.Name + ResourceStrings.ResolveString(548436070) + group.Name;
        }
    }

    public override bool IsGrouped()
    {
        return true;
    }
}
