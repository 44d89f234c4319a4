/*
 * Describes an SFTP upload step: a local file path, a remote folder path, the action to take when
 * the remote file already exists, and a flag to skip temporary files. The local path is a
 * TypifiedPath and is validated against the project as well as the parameters, while the remote
 * folder is a TypifiedText. Read and Save keep the paths as child elements and the option and flag
 * as attributes, and Clone carries all four to a command for another action.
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
using System.Collections.Generic;

namespace Morph.CSContracts.Commands;

[HelpTopic("filetransfer-sftpupload")]
[ActionCapability(ActionCapability.SftpUpload)]
public class FileTransferCommandSftpUpload : FileTransferCommandBase
{
    /// <summary>
    /// Holds the enum default until Read, which sets Overwrite when the attribute is absent.
    /// </summary>
    private FileExistsOption _fileExistsOption;
    private bool _dontUseTempFiles;
    private TypifiedPath _localFilePath = new TypifiedPath();
    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

    public FileTransferCommandSftpUpload(FileTransferAction action)
      : base(action)
    {
    }

    public TypifiedPath LocalFilePath
    {
        get => this._localFilePath;
        set => this._localFilePath = value;
    }

    public TypifiedText RemoteFolderPath
    {
        get => this._remoteFolderPath;
        set => this._remoteFolderPath = value;
    }

    public FileExistsOption FileExistsOption
    {
        get => this._fileExistsOption;
        set => this._fileExistsOption = value;
    }

    public bool DontUseTempFiles
    {
        get => this._dontUseTempFiles;
        set => this._dontUseTempFiles = value;
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.LocalFilePath.CollectColumnNames(refColumnNames);
        this.RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.LocalFilePath.CollectParameterNames(refParameterNames);
        this.RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // The local path's check takes the project and one more true flag that the remote text's
        // check does not take.
        this.LocalFilePath.ValidateProperties(res, "The 'Local File Path' is missing.", true, this.Project, parameters, this.FirstInput, true);
        this.RemoteFolderPath.ValidateProperties(res, "The 'Remote Folder Path' is missing.", true, parameters, this.FirstInput);
    }

    public override string GetDescription() => $"{"Upload the file "}{this.LocalFilePath.ToString(true, "/")}{" to "}{this.RemoteFolderPath.ToString("?", "/", false, string.Empty)}";

    public override void Read(XElement data)
    {
        this._localFilePath.Read(data.Element((XName)"LocalFilePath"));
        this._remoteFolderPath.Read(data.Element((XName)"RemoteFolderPath"));
        this.FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, "FileExistsOption", FileExistsOption.Overwrite);
        // A missing attribute reads as false, so data without it leaves the flag off.
        this.DontUseTempFiles = XmlUtil.GetXAttributeBoolValue(data, "DontUseTempFiles", false);
    }

    public override XElement Save(string name) => new XElement((XName)name, new object[4]
    {
        this._localFilePath.Save("LocalFilePath"),
        this._remoteFolderPath.Save("RemoteFolderPath"),
        XmlUtil.CreateAttribute("FileExistsOption", this.FileExistsOption),
        XmlUtil.CreateAttribute("DontUseTempFiles", this.DontUseTempFiles)
    });

    public override FileTransferCommandBase Clone(FileTransferAction action) => new FileTransferCommandSftpUpload(action)
    {
        LocalFilePath = this._localFilePath.Clone(),
        RemoteFolderPath = this._remoteFolderPath.Clone(),
        FileExistsOption = this._fileExistsOption,
        DontUseTempFiles = this._dontUseTempFiles
    };

    /// <summary>
    /// The connector text goes first into step.Description. The rest forms a separate paragraph:
    /// the local file, " to the folder ", the remote path and a period, then the file-exists
    /// wording from DocumentationUtil, and a closing sentence only when DontUseTempFiles is true.
    /// </summary>
    public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
    {
      this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, " at destination ", "Even if not No Processing");
      Paragraph paragraph = step.AddParagraph("Upload a file from the local computer. Local file info:");
      this.LocalFilePath.AddToDocumentation(paragraph, "Local File Path", string.Empty);
      paragraph.AddText(" to the folder ", null);
      this.RemoteFolderPath.AddAsPathToDocumentation(paragraph, "Remote Folder Path", string.Empty, false);
      paragraph.AddText(".", null);
      DocumentationUtil.AddFileExistsAction(paragraph, this.FileExistsOption);
      // With the flag off the method ends here, and nothing about temp files is written.
      if (!this._dontUseTempFiles)
        return;
      paragraph.AddText("Don't use temp file for upload.", null);
    }
}
