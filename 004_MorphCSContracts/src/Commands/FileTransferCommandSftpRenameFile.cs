/*
 * Describes an SFTP step that renames one file: the old path and the new name as typified text,
 * plus two options for when the file is missing or the target name is taken. Read takes the texts
 * from the "OldFilePath" and "NewName" child elements and the options from attributes on the same
 * element, and Save writes the same names back, so these two methods must keep their names in
 * step. Clone hands every value to a fresh command for another action, and the Collect, validate
 * and documentation methods walk both texts.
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

[HelpTopic("filetransfer-sftprenamefile")]
[ActionCapability(ActionCapability.SftpRenameFile)]
public class FileTransferCommandSftpRenameFile : FileTransferCommandBase
{
    private FileNotFoundOption _fileNotFoundOption;
    private TypifiedText _oldFilePath = new TypifiedText(TypifiedTextType.Text);
    private TypifiedText _newName = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// Read replaces this value and falls back to Overwrite when the attribute is absent, so
    /// DoNothing holds only for a command that is created but not loaded through Read.
    /// </summary>
    private FileExistsOption _fileExistsOption = FileExistsOption.DoNothing;

    public FileTransferCommandSftpRenameFile(FileTransferAction action)
      : base(action)
    {
    }

    public TypifiedText OldFilePath
    {
        get => this._oldFilePath;
        set => this._oldFilePath = value;
    }

    public TypifiedText NewName
    {
        get => this._newName;
        set => this._newName = value;
    }

    public FileNotFoundOption FileNotFoundOption
    {
        get => this._fileNotFoundOption;
        set => this._fileNotFoundOption = value;
    }

    public FileExistsOption FileExistsOption
    {
        get => this._fileExistsOption;
        set => this._fileExistsOption = value;
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.OldFilePath.CollectColumnNames(refColumnNames);
        this.NewName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.OldFilePath.CollectParameterNames(refParameterNames);
        this.NewName.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Both texts are checked with true as the third argument, and each adds its own missing
    /// message to res.
    /// </summary>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        this.OldFilePath.ValidateProperties(res, "The 'SFTP File Path' is missing.", true, parameters, this.FirstInput);
        this.NewName.ValidateProperties(res, "The 'New Name' is missing.", true, parameters, this.FirstInput);
    }

    public override string GetDescription() => $"{"Rename the file "}{this.OldFilePath.ToString("?", "/", false, string.Empty)}{" to "}{this.NewName.ToString("?", "/", false, string.Empty)}";

    public override void Read(XElement data)
    {
        this._oldFilePath.Read(data.Element((XName)"OldFilePath"));
        this._newName.Read(data.Element((XName)"NewName"));
        // When an attribute is missing, the not-found option becomes None and the exists option
        // becomes Overwrite.
        this.FileNotFoundOption = XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>(data, "FileNotFoundOption", FileNotFoundOption.None);
        this.FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, "FileExistsOption", FileExistsOption.Overwrite);
    }

    /// <summary>
    /// NewName is written before OldFilePath, the reverse of Read, but Read looks both up by
    /// element name, so the order has no effect on loading.
    /// </summary>
    public override XElement Save(string name) => new XElement((XName)name, new object[4]
    {
        this._newName.Save("NewName"),
        this._oldFilePath.Save("OldFilePath"),
        XmlUtil.CreateAttribute("FileNotFoundOption", this.FileNotFoundOption),
        XmlUtil.CreateAttribute("FileExistsOption", this.FileExistsOption)
    });

    public override FileTransferCommandBase Clone(FileTransferAction action) => new FileTransferCommandSftpRenameFile(action)
    {
        NewName = this._newName.Clone(),
        OldFilePath = this._oldFilePath.Clone(),
        FileNotFoundOption = this._fileNotFoundOption,
        FileExistsOption = this._fileExistsOption
    };

    /// <summary>
    /// Builds one running sentence in step.Description: the old path as a file reference, " to "
    /// plus the new name, the connector text, then the two options. Each option's enum description
    /// is lowercased; the not-found one is followed by "s.", so a description "Exist" gives ", only
    /// if the file exists.".
    /// </summary>
    public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
    {
      step.Description.AddText("Rename the file ", null);
      this.OldFilePath.AddAsFileToDocumentation(step.Description, "SFTP File Path");
      step.Description.AddText($"{" to "}{this.NewName.ToString("?", "/", false, string.Empty)}", null);
      this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, " to ", "SFTP");
      step.Description.AddText($"{", only if the file "}{EnumUtil.GetEnumDescription(this._fileNotFoundOption).ToLower()}{"s."}", null);
      step.Description.AddText($"{"And if there is already a file with that name: "}{EnumUtil.GetEnumDescription(this._fileExistsOption).ToLower()}{"."}", null);
    }
}
