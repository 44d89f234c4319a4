using System.Collections.Generic;
using Morph.CSContracts;

/// <summary>
/// Undo and redo both leave the analysis, extensions and diagram modes before selecting the module,
/// so the tab selection happens in the normal work area.
/// </summary>
internal sealed class ModuleSelectionAction(Module module, List<string> configBTree, List<string> bulletTextBTree) :
    WorkAreaAction
{
    private readonly Module TargetModule = module;

    private readonly List<string> BulletSectionName = configBTree;

    private readonly List<string> BulletSectionText = bulletTextBTree;

    public override void Undo()
    {
        GetAppControl().SwitchFromAnalysisMode();
        GetAppControl().SwitchFromExtensionsMode();
        GetAppControl().SwitchFromDiagramMode();

        GetModuleBar().SelectModule(TargetModule);
        // Undo puts the tabs back in the order of the first name list and redo in that of the
        // second, so both lists must name the groups of the same module.
        GetWorkArea().TabControl.RestoreGroupOrder(BulletSectionName);
    }

    public override void Restore()
    {
        GetAppControl().SwitchFromAnalysisMode();
        GetAppControl().SwitchFromExtensionsMode();
        GetAppControl().SwitchFromDiagramMode();

        GetModuleBar().SelectModule(TargetModule);
        GetWorkArea().TabControl.RestoreGroupOrder(BulletSectionText);
    }

    public override string Description =>
        "Open Variable Scripting Section for Module: " + TargetModule.DisplayName;
}
