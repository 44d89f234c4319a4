/*
 * Configures an Azure Blob Storage step that lists the folders under a remote folder and chooses
 * which folder columns to output. It follows the same Read/Save pairing and Clone pattern as the
 * file-listing command, with no subfolder flag. The column set is copied into the column names
 * that later steps see. GenerateDocumentation describes the folder, the container and the
 * connector, then adds one sentence for each name column that is selected.
 */
using System.Collections.Generic;
using System.Linq;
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

[ActionCapability(ActionCapability.ListFolders)]
[HelpTopic("azureblobstoragecommand-listfolders")]
public class AzureBlobStorageCommandListFolders(AzureBlobStorageCommandAction action) : AzureBlobStorageCommandBase(action)
{
    TypifiedText _remoteFolderPath = new(TypifiedTextType.Text);
    /// <summary>
    /// The default is the full-path column alone, so a new command passes the empty-columns check.
    /// </summary>
    FolderColumnCollection _columns = [FolderColumn.FolderNameWithPath];

    public TypifiedText RemoteFolderPath { get => _remoteFolderPath; set => _remoteFolderPath = value; }
    public FolderColumnCollection Columns { get => _columns; set => _columns = value; }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        base.ValidateProperties(res, parameters);

        // No column kind is rejected here; the only rule is that at least one column is selected.
        if (!Columns.Any())
            res.Add(EC._14768336);
    }

    public override string GetDescription() => EC._14694898 + RemoteFolderPath.ToString(EC._14762404, EC._14764031);

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        base.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        base.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
        // Descriptions are added only when present, after any names the remote path refers to.
        if (!Columns.Descriptions.IsEnumerableNullOrEmpty())
            refColumnNames.AddRange(Columns.Descriptions);
    }

    public override void Read(XElement data)
    {
        base.Read(data);

        RemoteFolderPath.Read(data.Element(EC._14688933));
        // Loading accepts any stored folder columns and never throws because of their kinds.
        Columns.Read(data.Element(EC._14763074));
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(RemoteFolderPath.Save(EC._14688933), Columns.Save(EC._14763074));
        return res;
    }

    public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action) => new AzureBlobStorageCommandListFolders(action)
    {
        RemoteFolderPath = RemoteFolderPath.Clone(),
        Columns = Columns.Clone()
    }.AddCommonPropertiesFrom(this);

    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
        // Empty text or either of the two fixed values takes the else branch, which adds a fixed
        // phrase instead of the folder name.
        if (!RemoteFolderPath.ToString(string.Empty, EC._14764031).Trim().IsOneOf(EC._14689332, EC._14694845, string.Empty))
        {
            step.Description.AddText(EC._14694861);
            RemoteFolderPath.AddAsFolderToDocumentation(step.Description, EC._14764031);
        }
        else
        {
            step.Description.AddText(EC._14694956);
        }

        step.Description.AddText(EC._14690142);
        AzureBlobStorageDataConnector DataConnectorDefinition = (AzureBlobStorageDataConnector)Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);
        // The container shown comes from Container, or from the resolved connector's
        // DefaultPartition when UseDefaultContainer is set.
        string containerVal = UseDefaultContainer == false ? Container.ToString(string.Empty, EC._14764031) : DataConnectorDefinition.DefaultPartition;
        step.Description.AddFileName(containerVal);
        step.Description.AddText(EC._14688767);
        Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters);
        step.Description.AddText(EC._14763319);
        // Both checks are independent, so selecting both name columns adds both sentences, in this
        // order.
        if (Columns.Contains(FolderColumn.FolderNameWithPath))
            step.Description.AddText(EC._14694935);
        if (Columns.Contains(FolderColumn.FolderName))
            step.Description.AddText(EC._14694982);
    }
}
