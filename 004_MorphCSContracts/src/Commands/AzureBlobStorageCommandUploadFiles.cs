/*
 * Configures an Azure Blob Storage step that uploads the files whose paths are held in a named
 * input column to a remote folder. The column is stored by name only and is validated as a
 * required string. It is also reported to the column-name collection, so other code can see that
 * this step reads it. The remote folder follows the same Read/Save, Clone and documentation
 * pattern as the single-file upload.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Commands;

[ActionCapability(ActionCapability.UploadFiles)]
[HelpTopic("azureblobstoragecommand-uploadfiles")]
public class AzureBlobStorageCommandUploadFiles(AzureBlobStorageCommandAction action) : AzureBlobStorageCommandBase(action)
{
    /// <summary>
    /// Starts empty, so a new command fails the required-name check until a column is chosen.
    /// </summary>
    string _fileListColumnName = string.Empty;
    TypifiedText _remoteFolderPath = new(TypifiedTextType.Text);

    public string FileListColumnName { get => _fileListColumnName; set => _fileListColumnName = value; }

    public TypifiedText RemoteFolderPath { get => _remoteFolderPath; set => _remoteFolderPath = value; }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        base.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        base.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
        // The name is added as it is, even when it is still empty.
        refColumnNames.Add(FileListColumnName);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        base.ValidateProperties(res, parameters);

        // The only command-specific rule is that the column name is present; the remote folder is
        // not checked.
        ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, EC._14694421, false);
    }

    public override string GetDescription() => EC._14695146 + ContractsUtil.ColumnName(FileListColumnName);

    public override void Read(XElement data)
    {
        base.Read(data);

        // The column name is read from an attribute, while the remote folder comes from a child
        // element.
        FileListColumnName = data.GetXAttributeValue(EC._14694481, true, false);
        RemoteFolderPath.Read(data.Element(EC._14688933));
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(RemoteFolderPath.Save(EC._14688933));
        // The attribute is written only for a non-empty name, and Read then gets the name back
        // from the attribute.
        res.AddStringAttributeIfNotEmpty(EC._14694481, FileListColumnName, false);
        return res;
    }

    public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action) => new AzureBlobStorageCommandUploadFiles(action)
    {
        FileListColumnName = FileListColumnName,
        RemoteFolderPath = RemoteFolderPath.Clone()
    }.AddCommonPropertiesFrom(this);

    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText(EC._14695146);
        // The column name is formatted by ContractsUtil.ColumnName, the same way as in
        // GetDescription, and is added as a file-name run.
        step.Description.AddFileName(ContractsUtil.ColumnName(FileListColumnName));

        // A trimmed remote path that is empty or equals either fixed value adds a fixed phrase
        // instead of the path.
        if (RemoteFolderPath.ToString(string.Empty, EC._14764031).Trim().IsOneOf(EC._14689332, EC._14694845, string.Empty))
            step.Description.AddText(EC._14689696);
        else
        {
            step.Description.AddText(EC._14689718);
            RemoteFolderPath.AddAsPathToDocumentation(step.Description, EC._14764031, string.Empty);
        }
        step.Description.AddText(EC._14690142);
        AzureBlobStorageDataConnector DataConnectorDefinition = (AzureBlobStorageDataConnector)Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);
        string containerVal = UseDefaultContainer == false ? Container.ToString(string.Empty, EC._14764031) : DataConnectorDefinition.DefaultPartition;
        step.Description.AddFileName(containerVal);
        step.Description.AddText(EC._14688767);
        Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters);
        step.Description.AddText(EC._14763319);
    }
}
