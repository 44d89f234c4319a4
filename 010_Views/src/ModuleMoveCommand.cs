/*
 * Records a module move as an undoable navigation command whose one named item holds the inputs
 * and outputs from before the move. Undo and Restore each run the base behaviour first and then
 * refresh the module bar.
 */
using Morph.CSContracts;

internal sealed class ModuleMoveCommand : NavigationCommand
{
    // Constructors

    public ModuleMoveCommand(Project project, ModuleCollection oldInputs, ModuleCollection oldOutputs) :
        base(project) {
        NamedItemCollection items = new NamedItemCollection(project);
        items.AddItem(ResourceStrings.GetString(548434408), oldInputs, oldOutputs);
        AssignItems(items);
    }

    // Methods

    public override void Undo() {
        base.Undo();
        WorkAreaAction.GetModuleBar().Refresh();
    }

    public override void Restore() {
        base.Restore();
        WorkAreaAction.GetModuleBar().Refresh();
    }

    // Properties

    public override string Description => ResourceStrings.GetString(548434330);
}
