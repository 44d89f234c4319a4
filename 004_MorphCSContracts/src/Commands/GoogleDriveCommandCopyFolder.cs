/*
 * Describes a Google Drive step that copies a folder to a destination path, with an option for
 * when a folder of the same name already exists. Read and Save carry the two paths as child
 * elements and the option as an attribute. Clone copies all three onto a command for another
 * action, and the Collect methods cover both paths.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands;

[HelpTopic("googledrivecommand-copyfolder")]
[ActionCapability(ActionCapability.CopyFolder)]
public class GoogleDriveCommandCopyFolder : GoogleDriveCommandBase
{
    /// <summary>
    /// Holds the enum default until Read, which sets Fail when the attribute is missing.
    /// </summary>
    private CopyFolderExistsOption _copyFolderExistsOption;
    private TypifiedText _folderPath = new TypifiedText(TypifiedTextType.Text);
    private TypifiedText _destinationPath = new TypifiedText(TypifiedTextType.Text);

    public GoogleDriveCommandCopyFolder(GoogleDriveCommandAction action)
      : base(action)
    {
    }

    public TypifiedText FolderPath
    {
        get => this._folderPath;
        set => this._folderPath = value;
    }

    public TypifiedText DestinationPath
    {
        get => this._destinationPath;
        set => this._destinationPath = value;
    }

    public CopyFolderExistsOption CopyFolderExistsOption
    {
        get => this._copyFolderExistsOption;
        set => this._copyFolderExistsOption = value;
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.FolderPath.CollectColumnNames(refColumnNames);
        this.DestinationPath.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.FolderPath.CollectParameterNames(refParameterNames);
        this.DestinationPath.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Only FolderPath goes through validation here, so an empty DestinationPath adds no error.
    /// </summary>
    public override void ValidateProperties(
      Errors.ErrorCollection res,
      Morph.CSContracts.Parameters.ParameterCollection parameters)
    {
        this.FolderPath.ValidateProperties(res, "The 'Folder Path' is missing.", true, parameters, this.FirstInput);
    }

    /// <summary>
    /// The description names only the source folder; the destination appears only in
    /// GenerateDocumentation.
    /// </summary>
    public override string GetDescription() => $"{"Copy the folder "}{this.FolderPath.ToString("?", "/", false, string.Empty)}";

    public override void Read(XElement data)
    {
        this._folderPath.Read(data.Element((XName)"FolderPath"));
        this._destinationPath.Read(data.Element((XName)"DestinationPath"));
        this.CopyFolderExistsOption = XmlUtil.GetXAttributeEnumValue<CopyFolderExistsOption>(data, "CopyFolderExistsOption", CopyFolderExistsOption.Fail);
    }

    /// <summary>
    /// nameof yields "CopyFolderExistsOption", the same text Read looks up. Renaming the property
    /// therefore renames the saved attribute too, and the literal in Read would have to change with
    /// it.
    /// </summary>
    public override XElement Save(string name) => new XElement((XName)name, new object[3]
    {
        this._folderPath.Save("FolderPath"),
        this._destinationPath.Save("DestinationPath"),
        XmlUtil.CreateAttribute(nameof (CopyFolderExistsOption), this.CopyFolderExistsOption)
    });

    public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action) => new GoogleDriveCommandCopyFolder(action)
    {
        FolderPath = this._folderPath.Clone(),
        DestinationPath = this._destinationPath.Clone(),
        CopyFolderExistsOption = this._copyFolderExistsOption
    };

    /// <summary>
    /// Writes one sentence into step.Description: the source path, " to ", the destination path,
    /// then the lowercased description of the exists option and a period.
    /// </summary>
    public override void GenerateDocumentation(
      Morph.CSContracts.Documentation.Step step,
      Project proj)
    {
      step.Description.AddText("Copy the folder ", null);
      this.FolderPath.AddAsPathToDocumentation(step.Description, "Folder Path", string.Empty, false);
      step.Description.AddText($"{" to "}", null);
      this.DestinationPath.AddAsPathToDocumentation(step.Description, "Destination Path", string.Empty, false);
      step.Description.AddText($"{", and if there's already a folder with the same name: "}{EnumUtil.GetEnumDescription(this.CopyFolderExistsOption).ToLower()}{"."}", null);
    }
}
