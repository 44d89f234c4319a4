/*
 * An undoable work-area action over a list of modules. Undo removes each module from the module
 * bar, and Restore adds each one back. The description names the single module or gives the count.
 */
using System.Collections.Generic;
using Morph.CSContracts;

internal sealed class ModuleMembershipCommand : WorkAreaAction
{
    private readonly List<Module> _modules;

    public ModuleMembershipCommand(List<Module> modules)
    {
        _modules = modules;
    }

    public override void Undo()
    {
        foreach (var module in _modules)
        {
            GetModuleBar().RemoveModule(module);
        }
    }

    public override void Restore()
    {
        foreach (var module in _modules)
        {
            GetModuleBar().AddModule(module, -1, true);
        }
    }

    /// <summary>
    /// Example: three modules give "Delete 3 modules". An empty list gives "Delete 0 modules",
    /// because only a count of exactly one reads the list.
    /// </summary>
    public override string Description =>
        _modules.Count != 1
            ? "Delete " + _modules.Count + " modules"
            : "Delete " + _modules[0].Name;
}
