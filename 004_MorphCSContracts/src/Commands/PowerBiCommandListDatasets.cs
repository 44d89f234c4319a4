/*
 * Describes a Power BI command that lists datasets, either in the user's own workspace or in a
 * shared workspace chosen through a workspace definition. The definition is the only setting, and
 * it passes through name collection, validation, XML save and load, and cloning. Both the
 * description and the documentation text switch on UseSharedWorkspace.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.ListDatasets)]
[HelpTopic("powerbicommand-listdatasets")]
public class PowerBiCommandListDatasets : PowerBiCommandBase
{
    private PowerBiWorkspaceDefinition _WorkspaceDefinition = new PowerBiWorkspaceDefinition();

    public PowerBiCommandListDatasets(PowerBiCommandAction action)
        : base(action)
    {

    }

    public PowerBiWorkspaceDefinition WorkspaceDefinition { get => _WorkspaceDefinition; set => _WorkspaceDefinition = value; }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        WorkspaceDefinition.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        WorkspaceDefinition.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        WorkspaceDefinition.ValidateProperties(res, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        // With UseSharedWorkspace false, the text names "my workspace" and ignores
        // SharedWorkspaceName. Only the true branch renders that name.
        if (!WorkspaceDefinition.UseSharedWorkspace)
        {
            return $@"List datasets in my workspace.";
        }
        else
        {
            return $@"List datasets in workspace [ { WorkspaceDefinition.SharedWorkspaceName.ToString(Constants.TransformTextConstants.PreQuoted, Constants.TransformTextConstants.RawParameter) } ].";
        }
    }

    public override void GenerateDocumentation(Step step)
    {
        // Tests the flag the opposite way from GetDescription but yields the same two texts,
        // appended to the step's Description.
        if (WorkspaceDefinition.UseSharedWorkspace)
        {
            step.Description.AddText($@"List datasets in workspace [ { WorkspaceDefinition.SharedWorkspaceName.ToString(Constants.TransformTextConstants.PreQuoted, Constants.TransformTextConstants.RawParameter) } ].");
        }
        else
        {
            step.Description.AddText($@"List datasets in my workspace.");
        }
    }

    public override void Read(XElement data)
    {
        // The element name must match the one Save writes.
        WorkspaceDefinition.Read(data.Element("WorkspaceDefinition"));
    }

    public override XElement Save(string name)
    {
        return new XElement(name,
            WorkspaceDefinition.Save("WorkspaceDefinition")
        );
    }

    public override PowerBiCommandBase Clone(PowerBiCommandAction action)
    {
        return new PowerBiCommandListDatasets(action)
        {
            WorkspaceDefinition = this.WorkspaceDefinition.Clone()
        };
    }
}
