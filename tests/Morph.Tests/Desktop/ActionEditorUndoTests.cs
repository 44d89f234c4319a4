using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Xunit;

namespace Morph.Tests.Desktop;

// An action editor's change recorded for undo (010 ActionContainer.Apply): the change list takes the action as its
// source, the editor records each changed setting under the action's property name (HierarchyPathActionControl:
// "PathType", "ReversePaths"), the container adds the modification state, the editor applies its values; undo
// (NavigationCommand.Undo) sets every binding's original value back through ReflectionUtil.SetPropertyValue, and
// redo (Restore) the changed one.
public class ActionEditorUndoTests
{
    [Fact]
    public void An_applied_editor_change_is_undone_and_redone_on_the_action()
    {
        var action = new HierarchyPathAction { PathType = HierarchyPathType.Labels, ReversePaths = false };
        var changes = new NamedItemCollection();
        changes.SetSource(action);
        changes.AddItem("PathType", action.PathType, HierarchyPathType.PrimaryKeys);
        changes.AddItem("ReversePaths", action.ReversePaths, true);
        changes.AddItem("ModificationState", ModificationState.None, ModificationState.Edited);
        action.PathType = HierarchyPathType.PrimaryKeys;
        action.ReversePaths = true;
        action.ModificationState = ModificationState.Edited;

        foreach (PropertyBinding binding in changes)
            binding.ApplyOriginalValue();
        Assert.Equal((HierarchyPathType.Labels, false, ModificationState.None), (action.PathType, action.ReversePaths, action.ModificationState));

        foreach (PropertyBinding binding in changes)
            binding.ApplyUpdatedValue();
        Assert.Equal((HierarchyPathType.PrimaryKeys, true, ModificationState.Edited), (action.PathType, action.ReversePaths, action.ModificationState));
    }

    // The table view's "remove columns" on an active Keep/Remove columns action in Remove mode (010 ActionAccelerator)
    // appends the columns to it and records the change under Resources.PropertyChangeDescriptionColumns; undo sets
    // the column list it had back.
    [Fact]
    public void Columns_added_to_an_active_remove_columns_action_are_undone()
    {
        var action = new KeepRemoveColumnsAction { Mode = KeepRemoveColumnsMode.Remove };
        action.ColumnNames.Add("A");
        var clone = action.ColumnNames.Clone();
        action.ColumnNames.Add("B");
        var changes = new NamedItemCollection();
        changes.SetSource(action);
        changes.AddItem(Resources.PropertyChangeDescriptionColumns, clone, action.ColumnNames);

        foreach (PropertyBinding binding in changes)
            binding.ApplyOriginalValue();

        Assert.Equal(new[] { "A" }, action.ColumnNames);
    }

    // An asset action's editor (010 AssetActionControl) shows a copy of the action's parameters so that an edit
    // reaches the action only through Apply and is recorded as a change; an edited value leaves the action's as it was.
    [Fact]
    public void An_asset_parameter_edited_in_the_editor_leaves_the_action_until_applied()
    {
        var action = new AssetAction();
        action.AssetParameters.Add(new AssetParameter { Name = "Region", Value = "North" });
        var shown = action.AssetParameters.Clone();

        shown[0].Value = "South";

        Assert.Equal("North", action.AssetParameters[0].Value);
        Assert.False(shown.SequenceEqual(action.AssetParameters, new AssetParameterComparer()));
    }
}
