/*
 * Describes a Power BI command that lists the dataflows of a workspace, named by a single text
 * value instead of a workspace definition. That one name flows through column and parameter
 * collection, validation, XML save and load, cloning and the description text.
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

[ActionCapability(ActionCapability.ListDataflows)]
[HelpTopic("powerbicommand-listdataflows")]
public class PowerBiCommandListDataflows : PowerBiCommandBase
{
    private TypifiedText _WorkspaceName = new TypifiedText(TypifiedTextType.Text);

    public PowerBiCommandListDataflows(PowerBiCommandAction action)
        : base(action)
    {

    }

    public TypifiedText WorkspaceName { get => _WorkspaceName; set => _WorkspaceName = value; }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        // Column names come only from the workspace name, since it is the command's sole setting.
        WorkspaceName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        WorkspaceName.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // True is passed as the boolean argument, with "Workspace Name" as the label argument.
        WorkspaceName.ValidateProperties(res, "Workspace Name", true, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        return $@"List dataflows in workspace [ { WorkspaceName.ToString(Constants.TransformTextConstants.PreQuoted, Constants.TransformTextConstants.RawParameter) } ]";
    }

    public override void GenerateDocumentation(Step step)
    {
        // Appends to the step's existing Description instead of adding a new paragraph. The text
        // is the same as GetDescription, plus a closing period.
        step.Description.AddText($@"List dataflows in workspace [ { WorkspaceName.ToString(Constants.TransformTextConstants.PreQuoted, Constants.TransformTextConstants.RawParameter) } ].");
    }

    public override void Read(XElement data)
    {
        // The "WorkspaceName" element name must match the one Save writes.
        WorkspaceName.Read(data.Element("WorkspaceName"));
    }

    public override XElement Save(string name)
    {
        return new XElement(name,
            WorkspaceName.Save("WorkspaceName")
        );
    }

    public override PowerBiCommandBase Clone(PowerBiCommandAction action)
    {
        return new PowerBiCommandListDataflows(action)
        {
            WorkspaceName = this.WorkspaceName.Clone()
        };
    }
}
