/*
 * Pairs a module with the array of actions it provides. ModuleName reads the name through
 * GetModule, so it throws a NullReferenceException while the module is null.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;

/// <summary>
/// A module together with the actions it provides.
/// </summary>
internal sealed class ModuleActionSet
{
    private Module module;

    public ModuleActionSet(Module module, ActionBase[] actions)
    {
        SetModule(module);
        Actions = actions;
    }

    public Module GetModule()
    {
        return module;
    }

    public void SetModule(Module value)
    {
        module = value;
    }

    public string ModuleName => GetModule().Name;

    public ActionBase[] Actions { get; set; }
}
