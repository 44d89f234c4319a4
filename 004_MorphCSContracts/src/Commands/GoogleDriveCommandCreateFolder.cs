/*
 * Describes a Google Drive step that creates a named folder inside a parent folder, with an option
 * for when the name is already taken. Read and Save keep the parent path and the name as child
 * elements and the option as an attribute. Clone copies them to a command for another action, and
 * the Collect methods cover both texts.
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

[HelpTopic("googledrivecommand-createfolder")]
[ActionCapability(ActionCapability.CreateFolder)]
public class GoogleDriveCommandCreateFolder : GoogleDriveCommandBase
{
    /// <summary>
    /// Holds the enum default until Read, which sets Fail when the attribute is absent.
    /// </summary>
    private FailDoNothingOption _folderExistsOption;
    private TypifiedText _parentFolderPath = new TypifiedText(TypifiedTextType.Text);
    private TypifiedText _folderName = new TypifiedText(TypifiedTextType.Text);

    public GoogleDriveCommandCreateFolder(GoogleDriveCommandAction action)
      : base(action)
    {
    }

    public TypifiedText ParentFolderPath
    {
        get => this._parentFolderPath;
        set => this._parentFolderPath = value;
    }

    public TypifiedText FolderName
    {
        get => this._folderName;
        set => this._folderName = value;
    }

    public FailDoNothingOption FolderExistsOption
    {
        get => this._folderExistsOption;
        set => this._folderExistsOption = value;
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.ParentFolderPath.CollectColumnNames(refColumnNames);
        this.FolderName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.ParentFolderPath.CollectParameterNames(refParameterNames);
        this.FolderName.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Only FolderName is checked, so an empty ParentFolderPath passes validation.
    /// </summary>
    public override void ValidateProperties(
      Errors.ErrorCollection res,
      Morph.CSContracts.Parameters.ParameterCollection parameters)
    {
        this.FolderName.ValidateProperties(res, "The 'New Folder Name' is missing.", true, parameters, this.FirstInput);
    }

    /// <summary>
    /// Mentions only the new folder's name, not its parent.
    /// </summary>
    public override string GetDescription() => $"{"Create the new folder "}{this.FolderName.ToString("?", "/", false, string.Empty)}";

    public override void Read(XElement data)
    {
        this._parentFolderPath.Read(data.Element((XName)"ParentFolderPath"));
        this._folderName.Read(data.Element((XName)"FolderName"));
        this.FolderExistsOption = XmlUtil.GetXAttributeEnumValue<FailDoNothingOption>(data, "FolderExistsOption", FailDoNothingOption.Fail);
    }

    /// <summary>
    /// The element and attribute names here must match the ones Read looks up; otherwise Read finds
    /// nothing under them and the option falls back to Fail.
    /// </summary>
    public override XElement Save(string name) => new XElement((XName)name, new object[3]
    {
        this._parentFolderPath.Save("ParentFolderPath"),
        this._folderName.Save("FolderName"),
        XmlUtil.CreateAttribute("FolderExistsOption", this.FolderExistsOption)
    });

    public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action) => new GoogleDriveCommandCreateFolder(action)
    {
        ParentFolderPath = this._parentFolderPath.Clone(),
        FolderName = this._folderName.Clone(),
        FolderExistsOption = this._folderExistsOption
    };

    /// <summary>
    /// The first part forms one sentence in step.Description: the folder name, " in the folder ",
    /// the parent path and a period. The exists option then goes into its own paragraph through
    /// AddParagraph, lowercased and ended with a period.
    /// </summary>
    public override void GenerateDocumentation(
      Morph.CSContracts.Documentation.Step step,
      Project proj)
    {
      step.Description.AddText("Create the new folder ", null);
      this.FolderName.AddAsPathToDocumentation(step.Description, "New Folder Name", string.Empty, false);
      step.Description.AddText(" in the folder ", null);
      this.ParentFolderPath.AddAsPathToDocumentation(step.Description, "Parent Folder Path", string.Empty, false);
      step.Description.AddText(".", null);
      step.AddParagraph($"{"And if there's already a folder with the same name: "}{EnumUtil.GetEnumDescription(this.FolderExistsOption).ToLower()}{"."}");
    }
}
