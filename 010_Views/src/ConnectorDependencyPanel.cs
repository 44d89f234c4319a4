/*
 * Shows a connector dependency in a table panel. Its labels are the note and display name of the
 * data connector the dependency resolves to, and its header menu gets an item that opens that
 * connector. The connector is looked up again on each label request, from the repository's
 * connector collection, the project's data connectors and the module's parameters.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts.ModelDependencies;
using Morph.DataConnectors;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Dependencies;
using Morph.Workflow.ModuleDiagram;

internal sealed class ConnectorDependencyPanel : DependencyConnectorBase
{
    public ConnectorDependencyPanel(TableControl table, Morph.CSContracts.Actions.ActionBase a, ConnectorDependency cd, SizeProfile e)
        : base(table, a, cd, e)
    {
    }

    protected override string GetDefaultTitle()
    {
        return "Document";
    }

    /// <summary>
    /// Any failure in the lookup, including a null connector reaching the dereference, is caught
    /// and turned into a pair of empty strings, so the panel still shows without labels.
    /// </summary>
    protected override Tuple<string, string> GetProjectLabels(Morph.CSContracts.Project p, Morph.CSContracts.Module m)
    {
        try
        {
            var cols = DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
            var dataConnector = this.DependsOn().DataConnectorDefinition.GetDataConnector(cols, p.DataConnectors, m.Parameters);
            return new Tuple<string, string>(dataConnector!.Note, dataConnector.DisplayName);
        }
        catch
        {
            return new Tuple<string, string>(string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// A plain cast with `as`, so the result is null when the base holds a dependency of another
    /// type.
    /// </summary>
    private ConnectorDependency DependsOn()
    {
        return this.GetDependency() as ConnectorDependency;
    }

    protected override void OnContextMenuBuilt(ContextMenu cmHeader)
    {
        var miDescribe = ControlFactory.CreateMenuItem("Document qvw", new System.Windows.RoutedEventHandler(this.OnOpenConnectorClick), null, null, null);
        _ = cmHeader.Items.Add(miDescribe);
        // The item is enabled for non-shared connector definitions and, for shared ones, only when
        // the repository manager allows configuration.
        WpfUtil.EnableControls(!this.DependsOn().DataConnectorDefinition.IsShared || DataConnectorRepositoryManager.AllowConfigure, miDescribe);
    }

    private void OnOpenConnectorClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // The window that hosts the label border is passed as the owner, tying whatever opens to
        // the window showing this panel.
        ConnectorDependencyListControl.OpenConnector(this.DependsOn(), this.GetProject(), this.GetModule(), System.Windows.Window.GetWindow(this.GetLabelBorder()));
    }
}
