/*
 * Describes an SFTP step that renames a folder, holding the folder path, the new name and two
 * options for a missing folder or a name already in use. Read and Save exchange the texts as
 * "NewName" and "RemoteFolderPath" elements and the options as attributes of the same element.
 * Clone copies all four onto a command for another action. The Collect and validate methods visit
 * NewName before RemoteFolderPath, so names and errors for the new name come first in the shared
 * lists.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands;

[HelpTopic("filetransfer-renamefolder")]
[ActionCapability(ActionCapability.SftpRenameFolder)]
public class FileTransferCommandSftpRenameFolder : FileTransferCommandBase
{
    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
    private TypifiedText _newName = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// The initializers give Fail and HaltProjectExecution, but Read overwrites both and falls back
    /// to None for each missing attribute, so a loaded command without these attributes holds None.
    /// </summary>
    private FolderNotFoundOption _folderNotFoundOption = FolderNotFoundOption.Fail;
    private FolderConflictOption _folderExistsOption = FolderConflictOption.HaltProjectExecution;

    public FileTransferCommandSftpRenameFolder(FileTransferAction action)
      : base(action)
    {
    }

    public TypifiedText RemoteFolderPath
    {
        get => this._remoteFolderPath;
        set => this._remoteFolderPath = value;
    }

    public TypifiedText NewName
    {
        get => this._newName;
        set => this._newName = value;
    }

    public FolderNotFoundOption FolderNotFoundOption
    {
        get => this._folderNotFoundOption;
        set => this._folderNotFoundOption = value;
    }

    public FolderConflictOption FolderExistsOption
    {
        get => this._folderExistsOption;
        set => this._folderExistsOption = value;
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.NewName.CollectColumnNames(refColumnNames);
        this.RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.NewName.CollectParameterNames(refParameterNames);
        this.RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Both texts are checked with true as the third argument; the new name's missing message is
    /// added to res before the path's.
    /// </summary>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        this.NewName.ValidateProperties(res, "The 'New Name' is missing.", true, parameters, this.FirstInput);
        this.RemoteFolderPath.ValidateProperties(res, "The 'Remote Folder Path' is missing.", true, parameters, this.FirstInput);
    }

    /// <summary>
    /// Reads the connector name through Action.DataConnectorDefinition, so the action and its
    /// definition must be set before this is called.
    /// </summary>
    public override string GetDescription() => $"{"Rename the folder "}{this.RemoteFolderPath.ToString("?", "/", false, string.Empty)}{" in the Data Conector "}{this.Action.DataConnectorDefinition.Name}";

    public override void Read(XElement data)
    {
        this._newName.Read(data.Element((XName)"NewName"));
        this._remoteFolderPath.Read(data.Element((XName)"RemoteFolderPath"));
        this.FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue<FolderNotFoundOption>(data, "FolderNotFoundOption", FolderNotFoundOption.None);
        this.FolderExistsOption = XmlUtil.GetXAttributeEnumValue<FolderConflictOption>(data, "FolderExistsOption", FolderConflictOption.None);
    }

    /// <summary>
    /// These attribute names match the ones Read looks up; renaming only one side would make
    /// loading fall back to None.
    /// </summary>
    public override XElement Save(string name) => new XElement((XName)name, new object[4]
    {
        this._newName.Save("NewName"),
        this._remoteFolderPath.Save("RemoteFolderPath"),
        XmlUtil.CreateAttribute("FolderNotFoundOption", this.FolderNotFoundOption),
        XmlUtil.CreateAttribute("FolderExistsOption", this.FolderExistsOption)
    });

    public override FileTransferCommandBase Clone(FileTransferAction action) => new FileTransferCommandSftpRenameFolder(action)
    {
        NewName = this._newName.Clone(),
        RemoteFolderPath = this._remoteFolderPath.Clone(),
        FolderNotFoundOption = this._folderNotFoundOption,
        FolderExistsOption = this._folderExistsOption
    };

    /// <summary>
    /// Builds one sentence in step.Description: the folder reference, " to " and the new name, the
    /// connector text, and then the conflict option. The not-found option follows as a new
    /// sentence. Each enum description is lowercased and embedded, and the not-found one is
    /// followed by " exists.".
    /// </summary>
    public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
    {
      step.Description.AddText("Rename the folder ", null);
      this.RemoteFolderPath.AddAsFolderToDocumentation(step.Description, "Remote Folder Path");
      step.Description.AddText($"{" to "}{this.NewName.ToString("?", "/", false, string.Empty)}", null);
      this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, " to ", "SFTP");
      step.Description.AddText($"{", only if there's already a folder with that name: "}{EnumUtil.GetEnumDescription(this._folderExistsOption).ToLower()}{"."}", null);
      step.Description.AddText($"{"And if the folder "}{EnumUtil.GetEnumDescription(this._folderNotFoundOption).ToLower()}{" exists."}", null);
    }
}
