/*
 * Supplies the labels and the right-click menu for a connector that shows an action's call
 * dependency in a table, building on the shared connector base. The title and subtitle depend on
 * the action type and the dependency kind. The labels and menu entries depend on whether the
 * called unit is a project or some other unit. The menu handlers open or reveal the dependency by
 * its full name, and relative paths are resolved against the current project's file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.Workflow.Dependencies;
using Morph.Workflow.ModuleDiagram;

internal sealed class CallDependencyContextMenu : DependencyConnectorBase
{
    public CallDependencyContextMenu(TableControl table, ActionBase action, CallDependency? dependency, SizeProfile sizeProfile)
        : base(table, action, dependency, sizeProfile)
    {
    }

    /// <summary>
    /// Only actions other than CallAction get a default title; a CallAction gets an empty one.
    /// </summary>
    protected override string GetDefaultTitle()
    {
        if (this.Action is not CallAction)
        {
            return ResourceStrings.ResolveString(548446599);
        }

        return string.Empty;
    }

    /// <summary>
    /// Only ModuleCallable dependencies get a subtitle.
    /// </summary>
    protected override string GetDefaultSubtitle()
    {
        if (this.GetDependencyKind() != DependencyKind.ModuleCallable)
        {
            return string.Empty;
        }

        return ResourceStrings.ResolveString(548446647);
    }

    /// <summary>
    /// Null when the base dependency is missing or of another type; the members below dereference
    /// it with ! and so rely on it being a CallDependency.
    /// </summary>
    private CallDependency? CallDependency => this.GetDependency() as CallDependency;

    /// <summary>
    /// Gives an empty note when the lookup throws or no module matches.
    /// </summary>
    private string GetNote()
    {
        try
        {
            var module = this.GetProject().Modules.FindByKey(this.CallDependency!.FullName);

            // The returned note comes from the module found by the dependency's full name, and
            // this check tests that same module.
            if (module != null)
            {
                return module.Note;
            }
        }
        catch
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// The first label is the module note, left empty for project-type units; the second is the
    /// unit's type name passed through StringUtil.UppercaseFirst. Any exception gives two empty
    /// labels.
    /// </summary>
    protected override Tuple<string, string> GetProjectLabels(Project project, Module callableUnitModule)
    {
        try
        {
            var functionName = StringUtil.UppercaseFirst(this.CallDependency!.CallableUnitDefinition.TypeName);
            return new Tuple<string, string>(
                (this.CallDependency.CallableUnitDefinition.Type == CallableUnitType.Project ? string.Empty : this.GetNote()),
                functionName);
        }
        catch
        {
            return new Tuple<string, string>(
                string.Empty,
                string.Empty);
        }
    }

    /// <summary>
    /// Project units get an open entry and an explore entry; every other unit gets a single
    /// open-module entry.
    /// </summary>
    protected override void OnContextMenuBuilt(ContextMenu menu)
    {
        if (this.CallDependency!.CallableUnitDefinition.Type == CallableUnitType.Project)
        {
            menu.Items.Add(ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548475276), this.OnOpenProject, null, null, null));
            menu.Items.Add(ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548446627), this.OnExploreProject, null, null, null));
        }
        else
        {
            menu.Items.Add(ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548475321), this.OnOpenModule, null, null, null));
        }
    }

    private void OnOpenProject(object sender, RoutedEventArgs e)
    {
        CallDependencyListControl.OpenProject(this.CallDependency!.FullName, this.GetProject(), this.GetLabelBorder());
    }

    private void OnExploreProject(object sender, RoutedEventArgs e)
    {
        ExploreDependencyFile(this.CallDependency!.FullName, this.GetProject(), this.GetLabelBorder());
    }

    private void OnOpenModule(object sender, RoutedEventArgs e)
    {
        CallDependencyListControl.OpenModule(this.CallDependency!.FullName, this.GetLabelBorder());
    }

    /// <summary>
    /// A relative path is first made absolute against the project's file path, and then the file is
    /// revealed. Any failure is shown in an error dialog owned by sender, with the exception
    /// message appended.
    /// </summary>
    public static void ExploreDependencyFile(string path, Project project, DependencyObject sender)
    {
        try
        {
            if (FileSystemUtil.IsRelativePath(path))
            {
                path = ContractsUtil.GetFullPath(path, project.FilePath);
            }

            FileSystemUtil.ExploreFile(path);
        }
        catch (Exception ex)
        {
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548446535) + ex.Message, sender);
        }
    }
}
