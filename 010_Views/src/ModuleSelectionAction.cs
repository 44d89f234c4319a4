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

    public override void Remove2()
    {
        GetAppControl().SwitchFromAnalysisMode();
        GetAppControl().SwitchFromExtensionsMode();
        GetAppControl().SwitchFromDiagramMode();

        GetModuleBar().SelectModule(TargetModule);
        // Undo selects the tab by the first path list and redo by the second, so the two lists
        // must match tabs in the same module.
        GetWorkArea().TabControl.SelectTabItem(BulletSectionName);
    }

    public override void Restore()
    {
        GetAppControl().SwitchFromAnalysisMode();
        GetAppControl().SwitchFromExtensionsMode();
        GetAppControl().SwitchFromDiagramMode();

        GetModuleBar().SelectModule(TargetModule);
        GetWorkArea().TabControl.SelectTabItem(BulletSectionText);
    }

    public override string Description =>
        "Open Variable Scripting Section for Module: " + TargetModule.DisplayName;
}
