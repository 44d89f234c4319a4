/// <summary>
/// Undoable work-area step for adding a module. Undo removes the module from the module bar,
/// Restore puts it back at the stored insert index, and Description ends with the module's name.
/// </summary>
internal class ModuleToggleAction : WorkAreaAction
{
    protected Morph.CSContracts.Module module;
    protected int insertIndex;

    public ModuleToggleAction(Morph.CSContracts.Module module, int insertIndex)
    {
        this.module = module;
        this.insertIndex = insertIndex;
    }

    public override void Undo()
    {
        WorkAreaAction.GetModuleBar().RemoveModule(module);
    }

    public override void Restore()
    {
        WorkAreaAction.GetModuleBar().AddModule(module, insertIndex, true);
    }

    public override string Description => ResourceStrings.ResolveString(548436213) + module.Name;
}
