/*
 * A dependency connector for a program dependency on the module diagram. It adds a context-menu
 * item that opens the dependency's path list, enabled only when the dependency has a path.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ModelDependencies;
using Morph.Wpf.Common.Utils;

internal sealed class ProgramDependencyControl : DependencyConnectorBase
{
    public ProgramDependencyControl(Morph.Workflow.ModuleDiagram.TableControl tableControl, ActionBase action, ProgramDependency dependency, SizeProfile sizeProfile) : base(tableControl, action, dependency, sizeProfile)
    {
    }

    protected override string GetDefaultTitle() => ResourceStrings.ResolveString(548446221);

    /// <summary>
    /// This is null when the connector holds a dependency that is not a ProgramDependency.
    /// </summary>
    private ProgramDependency ProgramDependency => GetDependency() as ProgramDependency;

    protected override void OnContextMenuBuilt(ContextMenu menu)
    {
        var item = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548446271), ShowPath_OnClick, null, null, null);
        // The item is added even when it is disabled, so the menu keeps the same entries whether
        // or not a path exists.
        WpfUtil.EnableControls(ProgramDependency.HasPath, item);
        menu.Items.Add(item);
    }

    private void ShowPath_OnClick(object sender, RoutedEventArgs e) => Morph.Workflow.Dependencies.ProgramDependencyListControl.Open(ProgramDependency);
}
