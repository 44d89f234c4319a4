/*
 * Configures an Azure Blob Storage step that lists the files under a remote folder, with the file
 * columns to output and a flag for including subfolders. Read and Save use the same element and
 * attribute names, so a saved step reloads with the same values. Clone builds a copy for another
 * action. ValidateProperties, the Collect methods and Read each call the base class first and then
 * handle this command's path and columns.
 */
using System;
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

[ActionCapability(ActionCapability.ListFiles)]
[HelpTopic("azureblobstoragecommand-listfiles")]
public class AzureBlobStorageCommandListFiles(AzureBlobStorageCommandAction action) : AzureBlobStorageCommandBase(action)
{
    bool _includeSubfolders;
    TypifiedText _remoteFolderPath = new(TypifiedTextType.Text);
    /// <summary>
    /// New commands start with only the full-path column, so the empty-columns error in
    /// ValidateProperties appears only after a user removes it.
    /// </summary>
    FileColumnCollection _columns = [FileColumn.FileNameWithPath];

    public TypifiedText RemoteFolderPath { get => _remoteFolderPath; set => _remoteFolderPath = value; }

    public FileColumnCollection Columns { get => _columns; set => _columns = value; }

    public bool IncludeSubfolders { get => _includeSubfolders; set => _includeSubfolders = value; }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        base.ValidateProperties(res, parameters);

        // An empty column set adds an error, and validation carries on so the check below can add
        // its own error as well.
        if (!Columns.Any())
            res.Add(EC._14768336);

        // One error is added however many of these four column kinds are selected.
        if (Columns.Contains(FileColumn.ReadOnly) || Columns.Contains(FileColumn.URL) ||
                Columns.Contains(FileColumn.CreatedBy) || Columns.Contains(FileColumn.ModifiedBy))
        {
            res.Add(EC._14761382);
        }
    }

    public override string GetDescription() => EC._14761433 + RemoteFolderPath.ToString(EC._14762404, EC._14764031);

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        base.CollectParameterNames(refParameterNames);
        RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        base.CollectColumnNames(refColumnNames);
        RemoteFolderPath.CollectColumnNames(refColumnNames);
        // Column descriptions are appended only when there are any, after any names the remote
        // path refers to.
        if (!Columns.Descriptions.IsEnumerableNullOrEmpty())
            refColumnNames.AddRange(Columns.Descriptions);
    }

    public override void Read(XElement data)
    {
        base.Read(data);

        RemoteFolderPath.Read(data.Element(EC._14688933));
        Columns.Read(data.Element(EC._14763074));

        // Loading throws instead of adding an error, so IncludeSubfolders is never read for such
        // data.
        if (Columns.Contains(FileColumn.ReadOnly) || Columns.Contains(FileColumn.URL) ||
                Columns.Contains(FileColumn.CreatedBy))
        {
            throw new Exception(EC._14761382);
        }

        // Data with no subfolder attribute reads as false, which matches the field's default.
        IncludeSubfolders = data.GetXAttributeBoolValue(EC._14689396, false);
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(RemoteFolderPath.Save(EC._14688933), Columns.Save(EC._14763074), Util.XmlUtil.CreateAttribute(EC._14689396, IncludeSubfolders));
        return res;
    }

    public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action) => new AzureBlobStorageCommandListFiles(action)
    {
        RemoteFolderPath = RemoteFolderPath.Clone(),
        Columns = Columns.Clone(),
        IncludeSubfolders = IncludeSubfolders
    }.AddCommonPropertiesFrom(this);

    public override void GenerateDocumentation(Step step, Project proj, DataConnectorCollection sharedDataConnectors)
    {
        // A trimmed folder text that is empty or equals either of two fixed values gets a fixed
        // phrase instead of a folder name. For example, a path of "  " trims to "" and takes the
        // else branch.
        if (!RemoteFolderPath.ToString(string.Empty, EC._14764031).Trim().IsOneOf(EC._14689332, EC._14694845, string.Empty))
        {
            step.Description.AddText(EC._14761433);
            RemoteFolderPath.AddAsFolderToDocumentation(step.Description, EC._14764031);
        }
        else
        {
            step.Description.AddText(EC._14694789);
        }

        step.Description.AddText(EC._14690142);
        AzureBlobStorageDataConnector DataConnectorDefinition = (AzureBlobStorageDataConnector)Action.DataConnectorDefinition.GetDataConnector(sharedDataConnectors, proj.DataConnectors, Action.Module.Parameters);
        // Shows Container's text unless UseDefaultContainer is set, in which case the connector's
        // DefaultPartition is shown. The connector is resolved from the shared and project
        // connectors using the module's parameters.
        string containerVal = UseDefaultContainer == false ? Container.ToString(string.Empty, EC._14764031) : DataConnectorDefinition.DefaultPartition;
        step.Description.AddFileName(containerVal);
        step.Description.AddText(EC._14688767);
        Action.DataConnectorDefinition.GenerateDocumentation<AzureBlobStorageDataConnector>(step.Description, Action.Project, sharedDataConnectors, Action.Module.Parameters);
        step.Description.AddText(EC._14763319);
        // The column descriptions follow the paragraph as a bulleted list, in the collection's
        // order.
        step.Items.Add(new Paragraph(EC._14761655));
        step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
    }
}
