using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Command to create a folder on a SharePoint site.
  /// </summary>
  [ActionCapability(ActionCapability.CreateFolder)]
  [HelpTopic("sharepointcommand-createfolder")]
  public class SharePointCommandCreateFolder : SharePointCommandBase
  {
    // Xml
    private FailDoNothingOption _folderExistsOption;

    // Fields
    private TypifiedText _parentFolderPath = new TypifiedText(TypifiedTextType.Text);
    private TypifiedText _folderName = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandCreateFolder"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandCreateFolder(SharePointCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// Gets or sets the SharePoint path to the parent folder (to create the new folder within).
    /// </summary>
    public TypifiedText ParentFolderPath
    {
      get { return _parentFolderPath; }
      set { _parentFolderPath = value; }
    }

    /// <summary>
    /// Gets or sets the name of the SharePoint folder (without path) to be created.
    /// </summary>
    public TypifiedText FolderName
    {
      get { return _folderName; }
      set { _folderName = value; }
    }

    /// <summary><para>
    /// Gets or sets a value to specify what happens when the folder already exists.
    /// </para><para>
    /// Valid Type: <see cref="FailDoNothingOption"/>.
    /// </para></summary>
    public FailDoNothingOption FolderExistsOption
    {
      get { return _folderExistsOption; }
      set { _folderExistsOption = value; }
    }

    /// <summary>
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      // Every TypifiedText property is asked for its references. A new one has to be added here
      // and in CollectParameterNames.
      ParentFolderPath.CollectColumnNames(refColumnNames);
      FolderName.CollectColumnNames(refColumnNames);
    }

    /// <summary>
    /// Collection parameter names referenced by this command.
    /// </summary>
    /// <param name="refParameterNames">List of referenced parameter names.</param>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      ParentFolderPath.CollectParameterNames(refParameterNames);
      FolderName.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Validates the properties.
    /// </summary>
    /// <param name="res">The <see cref="ErrorCollection"/>.</param>
    /// <param name="parameters">List of available parameters.</param>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // The parent path is validated with false and the folder name with true as the third
      // argument, both against the available parameters and FirstInput.
      ParentFolderPath.ValidateProperties(res, "ParentFolderPath", false, parameters, this.FirstInput);
      FolderName.ValidateProperties(res, "FolderName", true, parameters, this.FirstInput);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>A description of the command.</returns>
    public override string GetDescription()
    {
      return "Create folder " + FolderName.ToString("<Unknown>", "\"");
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML configuration.</param>
    public override void Read(XElement data)
    {
      ParentFolderPath.Read(data.Element("ParentFolderPath"));
      FolderName.Read(data.Element("FolderName"));
      // A file without the FolderExistsOption attribute loads as Fail. A command that is never
      // read keeps the field's default enum value, because the field has no initializer.
      FolderExistsOption = XmlUtil.GetXAttributeEnumValue(data, "FolderExistsOption", FailDoNothingOption.Fail);
    }

    /// <summary>
    /// Writes the configuration to XML.
    /// </summary>
    /// <param name="name">The XML node name for this action.</param>
    /// <returns>XML configuration data.</returns>
    public override XElement Save(string name)
    {
      // Element and attribute names here must match the ones Read looks up, or saved settings
      // reload as defaults.
      return new XElement(name,
                          ParentFolderPath.Save("ParentFolderPath"),
                          FolderName.Save("FolderName"),
                          XmlUtil.CreateAttribute("FolderExistsOption", FolderExistsOption));
    }

    /// <summary>
    /// Clones the specified parent.
    /// </summary>
    /// <param name="action">The owning action.</param>
    /// <returns>A clone of this command object.</returns>
    public override SharePointCommandBase Clone(SharePointCommandAction action)
    {
      // The paths are cloned so the copy does not share TypifiedText objects with this command.
      // The enum option is copied by value.
      return new SharePointCommandCreateFolder(action)
             {
               ParentFolderPath = this.ParentFolderPath.Clone(),
               FolderName = this.FolderName.Clone(),
               FolderExistsOption = this.FolderExistsOption
             };
    }

    /// <summary>
    /// Generates documentation for this command.
    /// </summary>
    /// <param name="step">The documentation <see cref="Step" />.</param>
    /// <param name="proj">The project.</param>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      step.Description.AddText("Create folder ");
      FolderName.AddAsPathToDocumentation(step.Description, encloseInQuotes: false);

      // The parent path is rendered unquoted and trimmed. "current location", "Sharepoint site
      // root" and an empty path are all described as the site root folder. Any other value is
      // written out as a folder path.
      if (!ParentFolderPath.ToString(string.Empty, "\"", quoted: false, string.Empty).Trim().IsOneOf("current location", "Sharepoint site root", String.Empty))
      {
        step.Description.AddText(" in the Sharepoint folder ");
        ParentFolderPath.AddAsPathToDocumentation(step.Description, encloseInQuotes: false);
      }
      else
      {
        step.Description.AddText(" in the Sharepoint site root folder ");
      }

      step.Description.AddText("; using SharePoint connector definition ");
      // A connector definition with no name is documented as an empty file name instead of passing
      // null on.
      step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? String.Empty);
      step.Description.AddText(".");

      // The option's description is lowercased and placed after "Note it", so every
      // FolderExistsOption description has to read as the end of that sentence.
      step.AddParagraph("Note it " + EnumUtil.GetEnumDescription(FolderExistsOption).ToLower() + ".");
    }
  }
}
