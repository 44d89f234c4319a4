/*
 * Undoable work-area action that records a table moving from one group to another, and whether the
 * target group was created for the move. Undo moves the table back and then removes a created
 * group. Restore re-adds that group at position -1 before moving the table into it, so each
 * reverses the other's order.
 */
using Morph.CSContracts;

internal sealed class MoveGroupCommand : WorkAreaAction
{
    // Fields

    private readonly Table dimTable;
    private readonly Group wasGroup;
    private readonly Group newGroup;
    private readonly bool wasCreated;

    // Constructors

    public MoveGroupCommand(
                Table tab,
                Group wasGrp,
                Group newGrp,
                bool created
            )
    {
        dimTable = tab;
        wasGroup = wasGrp;
        newGroup = newGrp;
        wasCreated = created;
    }

    // Overriden methods

    public override void Undo()
    {
        GetWorkArea().MoveToGroup(dimTable, wasGroup);
        
        if (wasCreated)
        {
            GetWorkArea().RemoveGroup(newGroup);
        }
    }

    public override void Restore()
    {
        if (wasCreated)
        {
            GetWorkArea().AddGroup(newGroup, -1);
        }

        GetWorkArea().MoveToGroup(dimTable, newGroup);
    }

    public override string Description => $"{ResourceStrings.ResolveString(548437612)}{dimTable.Name}{ResourceStrings.ResolveString(548437141)}{wasGroup.Name}{ResourceStrings.ResolveString(548436070)}{newGroup.Name}";

    public override bool IsGrouped() => true;
}
