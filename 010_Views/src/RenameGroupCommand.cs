/*
 * Records a group rename as a grouped work-area action that keeps the group and both names. Undo
 * renames the group to _newName and Restore renames it to _oldName, each through the work area.
 */
using Morph.CSContracts;

internal sealed class RenameGroupCommand : WorkAreaAction
{
    // Constructors

    public RenameGroupCommand(Group group, string newName, string oldName)
    {
        _group = group;
        _newName = newName;
        _oldName = oldName;
    }

    // Methods

    public override void Undo() {
        WorkAreaAction.GetWorkArea().RenameGroup(_group, _newName);
    }

    public override void Restore() {
        WorkAreaAction.GetWorkArea().RenameGroup(_group, _oldName);
    }

    public override bool IsGrouped() {
        return true;
    }

    // Properties

    public override string Description => ResourceStrings.GetString(548434554) + _newName + ResourceStrings.GetString(548434501) + _oldName;

    // Fields

    private readonly Group _group = default!;
    private readonly string _newName = string.Empty;
    private readonly string _oldName = string.Empty;
}
