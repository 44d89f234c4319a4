/*
 * Configures an Azure Blob Storage step that uploads one local file into a remote folder and sets
 * what happens when the file already exists. The local path and the remote folder both contribute
 * to the collected parameter and column names. Only the local path is validated, beyond the base
 * class checks. Read and Save store the two paths as child elements and the existing-file option
 * as an attribute. GenerateDocumentation ends with a paragraph stating that option.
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

[ActionCapability(ActionCapability.UploadFile)]
[HelpTopic("azureblobstoragecommand-uploadfile")]
public class AzureBlobStorageCommandUploadFile(AzureBlobStorageCommandAction action) : AzureBlobStorageCommandBase(action)
{
    TypifiedPath _localFilePath = new();
    TypifiedText _remoteFolderPath = new(TypifiedTextType.Text);
    /// <summary>
    /// New commands start with HaltProjectExecution, while Read falls back to a different value
    /// when the attribute is missing.
    /// </summary>
    FileExistsOption _fileExistsOption = FileExistsOption.HaltProjectExecution;

    public TypifiedPath LocalFilePath { get => _localFilePath; set => _localFilePath = value; }

    public TypifiedText RemoteFolderPath { get => _remoteFolderPath; set => _remoteFolderPath = value; }

    public FileExistsOption FileExistsOption { get => _fileExistsOption; set => _fileExistsOption = value; }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        base.CollectColumnNames(refColumnNames);
        LocalFilePath.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        base.CollectParameterNames(refParameterNames);
        LocalFilePath.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        base.ValidateProperties(res, parameters);

        // The remote folder is not validated here, so it may be left empty; the documentation then
        // uses the fixed phrase instead of a path.
        LocalFilePath.ValidateProperties(res, EC._14689546, true, Project, parameters, FirstInput, true);
    }

    /// <summary>
    /// The description is built from the local file path only, not the remote folder.
    /// </summary>
    public override string GetDescription() => EC._14689632 + LocalFilePath.ToString(true, EC._14767654);

    public override void Read(XElement data)
    {
        base.Read(data);

        LocalFilePath.Read(data.Element(EC._14689651));
        RemoteFolderPath.Read(data.Element(EC._14688933));
        // Data without the attribute loads as Overwrite, not as the field's initial value.
        FileExistsOption = data.GetXAttributeEnumValue(EC._14749178, FileExistsOption.Overwrite);
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        // The option is written as an attribute next to the two path elements, under the same name
        // Read looks up.
        res.Add(LocalFilePath.Save(EC._14689651), RemoteFolderPath.Save(EC._14688933), Util.XmlUtil.CreateAttribute(EC._14749178, FileExistsOption));
        return res;
    }

    public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action) => new AzureBlobStorageCommandUploadFile(action)
    {
        LocalFilePath = LocalFilePath.Clone(),
        RemoteFolderPath = RemoteFolderPath.Clone(),
        FileExistsOption = FileExistsOption
    }.AddCommonPropertiesFrom(this);

    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText(EC._14689607);
        LocalFilePath.AddToDocumentation(step.Description, EC._14764031, string.Empty);

        // An empty trimmed remote path or either of the two fixed values adds a fixed phrase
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
        // Uses Container's text unless UseDefaultContainer is set, in which case the connector's
        // DefaultPartition is used.
        string containerVal = UseDefaultContainer == false ? Container.ToString(string.Empty, EC._14764031) : DataConnectorDefinition.DefaultPartition;
        step.Description.AddFileName(containerVal);
        step.Description.AddText(EC._14688767);
        Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters);
        step.Description.AddText(EC._14763319);
        // The option's enum description is lowercased so it reads as part of the sentence between
        // the two fixed texts.
        step.AddParagraph(EC._14695088 + FileExistsOption.GetEnumDescription().ToLower() + EC._14763319);
    }
}
