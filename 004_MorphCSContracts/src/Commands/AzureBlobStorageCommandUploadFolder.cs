/*
 * Configures an Azure Blob Storage step that uploads a local folder into a remote folder and sets
 * what happens when the target folder already exists. The local folder is validated through the
 * same path routine as the single-file upload, with its last flag set to false. Read and Save
 * store both paths as child elements and the option as an attribute. Its documentation is one
 * paragraph about the two folders, with no container or connector text.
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

[ActionCapability(ActionCapability.UploadFolder)]
[HelpTopic("azureblobstoragecommand-uploadfolder")]
public class AzureBlobStorageCommandUploadFolder(AzureBlobStorageCommandAction action) : AzureBlobStorageCommandBase(action)
{
    TypifiedPath _localFolderPath = new();
    TypifiedText _remoteFolderPath = new(TypifiedTextType.Text);
    /// <summary>
    /// New commands hold the enum's default value; Read falls back to Fail only when the attribute
    /// is missing.
    /// </summary>
    UploadFolderExistsOption _uploadFolderExistsOption;

    public TypifiedPath LocalFolderPath { get => _localFolderPath; set => _localFolderPath = value; }

    public TypifiedText RemoteFolderPath { get => _remoteFolderPath; set => _remoteFolderPath = value; }

    public UploadFolderExistsOption UploadFolderExistsOption { get => _uploadFolderExistsOption; set => _uploadFolderExistsOption = value; }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        base.CollectColumnNames(refColumnNames);
        LocalFolderPath.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        base.CollectParameterNames(refParameterNames);

        LocalFolderPath.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        base.ValidateProperties(res, parameters);

        // Only the local folder is checked; the remote folder has no command-specific rule.
        LocalFolderPath.ValidateProperties(res, EC._14689154, true, Project, parameters, FirstInput, false);
    }

    public override string GetDescription() => EC._14689767 + LocalFolderPath.ToString(true, EC._14767654);

    public override void Read(XElement data)
    {
        base.Read(data);

        LocalFolderPath.Read(data.Element(EC._14689263));
        RemoteFolderPath.Read(data.Element(EC._14688933));
        UploadFolderExistsOption = data.GetXAttributeEnumValue(EC._14695119, UploadFolderExistsOption.Fail);
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(LocalFolderPath.Save(EC._14689263), RemoteFolderPath.Save(EC._14688933), Util.XmlUtil.CreateAttribute(EC._14695119, UploadFolderExistsOption));
        return res;
    }

    public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action) => new AzureBlobStorageCommandUploadFolder(action)
    {
        LocalFolderPath = LocalFolderPath.Clone(),
        RemoteFolderPath = RemoteFolderPath.Clone(),
        UploadFolderExistsOption = UploadFolderExistsOption
    }.AddCommonPropertiesFrom(this);

    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
        // The text is collected into a separate paragraph, which is added to the step only once it
        // is complete.
        Paragraph paragraph = new(EC._14689804);
        LocalFolderPath.AddToDocumentation(paragraph, EC._14764031, string.Empty);
        string remoteFolderPath = RemoteFolderPath.ToString(string.Empty, EC._14764031).Trim();
        // Only an exact match with this one fixed value adds the fixed phrase; any other trimmed
        // text is shown as a file name.
        if (remoteFolderPath == EC._14689332)
        {
            paragraph.AddText(EC._14689696);
        }
        else
        {
            paragraph.AddText(EC._14689718);
            paragraph.AddFileName(remoteFolderPath);
        }
        paragraph.AddText(EC._14763319);

        step.AddParagraph(paragraph);
    }
}
