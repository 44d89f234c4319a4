using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Command to delete a SharePoint folder.
  /// </summary>
  [ActionCapability(ActionCapability.DeleteFolder)]
  [HelpTopic("sharepointcommand-deletefolder")]
  public class SharePointCommandDeleteFolder : SharePointCommandBase
  {
    // Xml
    private FolderNotFoundOption _folderNotFoundOption = FolderNotFoundOption.Fail;

    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandDeleteFolder"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandDeleteFolder(SharePointCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// Gets or sets the remote folder path.
    /// </summary>
    /// <value>The remote folder path.</value>
    public TypifiedText RemoteFolderPath
    {
      get { return _remoteFolderPath; }
      set { _remoteFolderPath = value; }
    }

    /// <summary>
    /// Gets or sets the folder not found option.
    /// </summary>
    /// <value>The folder not found option.</value>
    public FolderNotFoundOption FolderNotFoundOption
    {
      get { return _folderNotFoundOption; }
      set { _folderNotFoundOption = value; }
    }

    /// <summary>
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      RemoteFolderPath.CollectColumnNames(refColumnNames);
    }

    /// <summary>
    /// Collection parameter names referenced by this command.
    /// </summary>
    /// <param name="refParameterNames">List of referenced parameter names.</param>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      RemoteFolderPath.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Validates the properties.
    /// </summary>
    /// <param name="res">The <see cref="ErrorCollection" />.</param>
    /// <param name="parameters">List of available parameters.</param>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // The remote path is checked with true as the third argument, against the available
      // parameters and FirstInput.
      RemoteFolderPath.ValidateProperties(res, "RemoteFolderPath", true, parameters, this.FirstInput);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>
    /// A description of the command.
    /// </returns>
    public override string GetDescription()
    {
      return "Delete SharePoint folder " + RemoteFolderPath.ToString("<Unknown>", "\"");
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML data.</param>
    public override void Read(XElement data)
    {
      RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
      // A file without the FolderNotFoundOption attribute loads as None, while a new command
      // starts as Fail.
      FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "FolderNotFoundOption", FolderNotFoundOption.None);
    }

    /// <summary>
    /// Writes the configuration to XML.
    /// </summary>
    /// <param name="name">The XML node name for this action.</param>
    /// <returns>
    /// XML configuration data.
    /// </returns>
    public override XElement Save(string name)
    {
      // Names written here must match the ones Read looks up, or a saved option reloads as None.
      return new XElement(name,
                          RemoteFolderPath.Save("RemoteFolderPath"),
                          XmlUtil.CreateAttribute("FolderNotFoundOption", FolderNotFoundOption)
                         );
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <param name="action">The owning action.</param>
    /// <returns>A clone of this command object.</returns>
    public override SharePointCommandBase Clone(SharePointCommandAction action)
    {
      // The path is cloned so the copy does not share a TypifiedText with this command. The enum
      // is copied by value.
      return new SharePointCommandDeleteFolder(action)
             {
               RemoteFolderPath = this.RemoteFolderPath.Clone(),
               FolderNotFoundOption = this.FolderNotFoundOption
             };
    }

    /// <summary>
    /// Generates documentation for this command.
    /// </summary>
    /// <param name="step">The documentation <see cref="Step" />.</param>
    /// <param name="proj">The project.</param>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      // No site-root wording is substituted here. The remote path is always written out as given.
      step.Description.AddText("Delete SharePoint folder ");
      RemoteFolderPath.AddAsPathToDocumentation(step.Description, encloseInQuotes: false);
      step.Description.AddText("; using SharePoint connector definition ");
      // A connector definition without a name is documented as an empty file name.
      step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? String.Empty);
      step.Description.AddText(".");

      // The option's description is lowercased after "Note it", so every FolderNotFoundOption
      // description has to read as the end of that sentence. It goes in a paragraph of its own
      // after the step description.
      step.AddParagraph("Note it " + EnumUtil.GetEnumDescription(FolderNotFoundOption).ToLower() + ".");
    }
  }
}
