/// <summary>
/// Undoable command that adds a module.
/// </summary>
internal sealed class ModuleToggle : WorkAreaAction
{
    /// <summary>
    /// The module that Undo adds back to the module bar and Restore removes again.
    /// </summary>
    private readonly Morph.CSContracts.Module _Module;

    /// <summary>
    /// Position in the module bar where Undo reinserts the module.
    /// </summary>
    private readonly int _Index;

    public ModuleToggle(Morph.CSContracts.Module module, int index)
    {
        _Module = module;

        _Index = index;
    }

    public override void Undo()
    {
        // Reinserts the saved module at its saved index.
        WorkAreaAction.GetModuleBar().AddModule(_Module, _Index, true);
    }

    public override void Restore()
    {
        WorkAreaAction.GetModuleBar().RemoveModule(_Module);
    }

    public override string Description => "Add Module " + _Module.Name;
}
