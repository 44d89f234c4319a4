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
  /// Command to download a folder on a SharePoint site.
  /// </summary>
  [ActionCapability(ActionCapability.DownloadFolder)]
  [HelpTopic("sharepointcommand-downloadfolder")]
  public class SharePointCommandDownloadFolder : SharePointCommandBase
  {
    /// <summary>
    /// There is no initializer, so a new command holds the enum's default value until Read sets it.
    /// </summary>
    private DownloadFolderExistsOption _downloadFolderExists;

    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
    private TypifiedPath _localFolderPath = new TypifiedPath(true);

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandDownloadFolder"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandDownloadFolder(SharePointCommandAction action)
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
    /// Gets or sets the local folder path.
    /// </summary>
    /// <value>The local folder path.</value>
    public TypifiedPath LocalFolderPath
    {
      get { return _localFolderPath; }
      set { _localFolderPath = value; }
    }

    /// <summary>
    /// Gets or sets the folder exists option.
    /// </summary>
    /// <value>The folder exists option.</value>
    public DownloadFolderExistsOption DownloadFolderExistsOption
    {
      get { return _downloadFolderExists; }
      set { _downloadFolderExists = value; }
    }

    /// <summary>
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      RemoteFolderPath.CollectColumnNames(refColumnNames);
      LocalFolderPath.CollectColumnNames(refColumnNames);
    }

    /// <summary>
    /// Collection parameter names referenced by this command.
    /// </summary>
    /// <param name="refParameterNames">List of referenced parameter names.</param>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      // Of these commands, only this one starts with the base class's parameter names, then adds
      // those of both paths.
      base.CollectParameterNames(refParameterNames);
      RemoteFolderPath.CollectParameterNames(refParameterNames);
      LocalFolderPath.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Validates the properties.
    /// </summary>
    /// <param name="res">The <see cref="ErrorCollection" />.</param>
    /// <param name="parameters">List of available parameters.</param>
    public override void ValidateProperties(ErrorCollection res,
                                            ParameterCollection parameters)
    {
      RemoteFolderPath.ValidateProperties(res, "RemoteFolderPath", true, parameters,
                                          this.FirstInput);
      LocalFolderPath.ValidateProperties(res, "LocalFolderPath", true,
                                         this.Project, parameters, this.FirstInput,
                                         false);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>
    /// A description of the command.
    /// </returns>
    public override string GetDescription()
    {
      return "Download Sharepoint folder " + RemoteFolderPath.ToString("<Unknown>", "\"");
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML data.</param>
    public override void Read(XElement data)
    {
      RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
      LocalFolderPath.Read(data.Element("LocalFolderPath"));
      // A missing DownloadFolderExistsOption attribute loads as Fail.
      DownloadFolderExistsOption = XmlUtil.GetXAttributeEnumValue(data, "DownloadFolderExistsOption", DownloadFolderExistsOption.Fail);
    }

    /// <summary>
    /// Writes the configuration to XML.
    /// </summary>
    /// <param name="name">The XML node name for this action.</param>
    /// <returns>XML configuration data.</returns>
    public override XElement Save(string name)
    {
      // Child elements are added in the order RemoteFolderPath, then LocalFolderPath. The
      // attribute sits on the element itself, so its place among the Add calls does not matter.
      var result = new XElement(name);
      result.Add(RemoteFolderPath.Save("RemoteFolderPath"));
      result.Add(LocalFolderPath.Save("LocalFolderPath"));
      result.Add(XmlUtil.CreateAttribute("DownloadFolderExistsOption", DownloadFolderExistsOption));

      return result;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <param name="action">The owning action.</param>
    /// <returns>A clone of this command object.</returns>
    public override SharePointCommandBase Clone(SharePointCommandAction action)
    {
      // Both paths are cloned so the copy owns its own objects. The enum option is copied by
      // value.
      return new SharePointCommandDownloadFolder(action)
      {
        RemoteFolderPath = this.RemoteFolderPath.Clone(),
        LocalFolderPath = this.LocalFolderPath.Clone(),
        DownloadFolderExistsOption = this.DownloadFolderExistsOption
      };
    }

    /// <summary>
    /// Generates documentation for this command.
    /// </summary>
    /// <param name="step">The documentation <see cref="Step" />.</param>
    /// <param name="proj">The project.</param>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      // The site root is recognised only when the unquoted, trimmed path is exactly "/". For
      // example, " / " counts as the root, while "/Shared" or an empty path is written out as a
      // folder.
      var top = RemoteFolderPath.ToString(String.Empty, "\"", quoted: false, String.Empty).Trim() == "/";

      var p = new Paragraph(top ?
          "Download the Sharepoint Site Root Folder and all its Subfolders" :
          "Download Sharepoint folder ");
      // For the root, the path is left out because the opening sentence already names the root
      // folder.
      if (!top)
      {
        RemoteFolderPath.AddAsPathToDocumentation(p, encloseInQuotes: false);
      }
      p.AddText(" to ");
      LocalFolderPath.AddToDocumentation(p, "\"", string.Empty);
      p.AddText(".");

      step.AddParagraph(p);
    }
  }
}
