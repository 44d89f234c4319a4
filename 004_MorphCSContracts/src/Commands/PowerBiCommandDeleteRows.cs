/*
 * Describes a Power BI command that deletes rows from a named table in a dataset within a
 * workspace, and records what to do if the dataset or table is missing. The workspace, dataset and
 * table names take part in column and parameter collection and in validation. They are written to
 * and read back from XML, and are cloned when the command is copied to another action. The
 * description and documentation quote the table and dataset names. The documentation adds a
 * sentence for each not-found option, followed by the workspace's own documentation.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.DeleteRows)]
[HelpTopic("powerbicommand-deleterows")]
public class PowerBiCommandDeleteRows : PowerBiCommandBase
{
    private PowerBiWorkspaceDefinition _WorkspaceDefinition = new PowerBiWorkspaceDefinition();
    private TypifiedText _DatasetName = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// Both not-found options start at their enum default until Read or a caller sets them.
    /// </summary>
    private PowerBiDatasetNotFoundOption _DatasetNotFoundOption;
    private TypifiedText _TableName = new TypifiedText(TypifiedTextType.Text);
    private PowerBiTableNotFoundOption _TableNotFoundOption;

    public PowerBiCommandDeleteRows(PowerBiCommandAction action)
        : base(action)
    {

    }

    public PowerBiWorkspaceDefinition WorkspaceDefinition { get => _WorkspaceDefinition; set => _WorkspaceDefinition = value; }
    public TypifiedText DatasetName { get => _DatasetName; set => _DatasetName = value; }
    public PowerBiDatasetNotFoundOption DatasetNotFoundOption { get => _DatasetNotFoundOption; set => _DatasetNotFoundOption = value; }
    public TypifiedText TableName { get => _TableName; set => _TableName = value; }
    public PowerBiTableNotFoundOption TableNotFoundOption { get => _TableNotFoundOption; set => _TableNotFoundOption = value; }

    /// <summary>
    /// Names are gathered from the workspace, dataset and table in that order. The base hooks are
    /// empty, so no base call is made here.
    /// </summary>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
        WorkspaceDefinition.CollectColumnNames(refColumnNames);
        DatasetName.CollectColumnNames(refColumnNames);
        TableName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        WorkspaceDefinition.CollectParameterNames(refParameterNames);
        DatasetName.CollectParameterNames(refParameterNames);
        TableName.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // The dataset and table names are both checked with true as the boolean argument, and all
        // three checks add into the same ErrorCollection.
        WorkspaceDefinition.ValidateProperties(res, parameters, FirstInput);
        DatasetName.ValidateProperties(res, "Dataset Name", true, parameters, FirstInput);
        TableName.ValidateProperties(res, "Table Name", true, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        // Passes the PreQuoted setting for both names, whereas GenerateDocumentation passes an
        // empty string in that position.
        return $@"Delete rows from dataset table [ { TableName.ToString(Constants.TransformTextConstants.PreQuoted, Constants.TransformTextConstants.RawParameter) } ] in dataset [ { DatasetName.ToString(Constants.TransformTextConstants.PreQuoted, Constants.TransformTextConstants.RawParameter) } ]";
    }

    public override void GenerateDocumentation(Step step)
    {
        var par = new Paragraph($@"Delete rows from dataset table [ { TableName.ToString(string.Empty, Constants.TransformTextConstants.RawParameter) } ] in dataset [ { DatasetName.ToString(string.Empty, Constants.TransformTextConstants.RawParameter) } ].");
        // The enum's description text is lowercased to fit mid-sentence, so a description of
        // "Fail" would read "the command will fail."
        par.AddText($@" If the dataset is not found, the command will { EnumUtil.GetEnumDescription(DatasetNotFoundOption).ToLower() }.");
        par.AddText($@" If the table is not found, the command will { EnumUtil.GetEnumDescription(TableNotFoundOption).ToLower() }.");
        step.AddParagraph(par);

        // This is added after the paragraph, so the workspace details follow the delete sentence
        // in the step.
        WorkspaceDefinition.GenerateDocumentation(step);
    }

    public override void Read(XElement data)
    {
        WorkspaceDefinition.Read(data.Element("WorkspaceDefinition"));
        DatasetName.Read(data.Element("DatasetName"));
        // None is passed as the fallback value for each not-found option attribute.
        DatasetNotFoundOption = data.GetXAttributeEnumValue("DatasetNotFoundOption", PowerBiDatasetNotFoundOption.None);
        TableName.Read(data.Element("TableName"));
        TableNotFoundOption = data.GetXAttributeEnumValue("TableNotFoundOption", PowerBiTableNotFoundOption.None);
    }

    public override XElement Save(string name)
    {
        // Element and attribute names must match those in Read for a saved command to load back
        // with the same values.
        return new XElement(name,
            WorkspaceDefinition.Save("WorkspaceDefinition"),
            DatasetName.Save("DatasetName"),
            XmlUtil.CreateAttribute("DatasetNotFoundOption", DatasetNotFoundOption),
            TableName.Save("TableName"),
            XmlUtil.CreateAttribute("TableNotFoundOption", TableNotFoundOption)
        );
    }

    public override PowerBiCommandBase Clone(PowerBiCommandAction action)
    {
        // Typified values and the workspace definition are cloned, while the two enums are copied
        // by assignment.
        return new PowerBiCommandDeleteRows(action)
        {
            WorkspaceDefinition = this.WorkspaceDefinition.Clone(),
            DatasetName = this.DatasetName.Clone(),
            DatasetNotFoundOption = this.DatasetNotFoundOption,
            TableName = this.TableName.Clone(),
            TableNotFoundOption = this.TableNotFoundOption
        };
    }
}
