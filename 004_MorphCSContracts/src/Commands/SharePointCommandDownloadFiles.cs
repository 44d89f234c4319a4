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
  /// Command to download all files specified in a file list column.
  /// </summary>
  [ActionCapability(ActionCapability.DownloadFiles)]
  [HelpTopic("sharepointcommand-downloadfiles")]
  public class SharePointCommandDownloadFiles : SharePointCommandBase
  {
    private string _fileListColumnName = String.Empty;
    private TypifiedPath _localFolderPath = new TypifiedPath(true);

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandDownloadFiles"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandDownloadFiles(SharePointCommandAction action)
      : base(action)
    {
    }

    /// <summary>Gets or sets the name of the file list column.</summary>
    /// <value>The name of the file list column.</value>
    public string FileListColumnName
    {
      get { return _fileListColumnName; }
      set { _fileListColumnName = value; }
    }

    /// <summary>Gets or sets the local folder path (the local folder to 
    /// download to).</summary>
    /// <value>The local folder path.</value>
    public TypifiedPath LocalFolderPath
    {
      get { return _localFolderPath; }
      set { _localFolderPath = value; }
    }

    /// <summary>
    /// Collection parameter names referenced by this command.
    /// </summary>
    /// <param name="refParameterNames">List of referenced parameter names.</param>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      // The file list column is a plain column name, not a TypifiedText, so only the local path
      // can reference parameters.
      LocalFolderPath.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      // The file list column name is added as stored, even when empty, ahead of any columns the
      // local path references.
      refColumnNames.Add(FileListColumnName);
      LocalFolderPath.CollectColumnNames(refColumnNames);
    }

    /// <summary>
    /// Validates the properties.
    /// </summary>
    /// <param name="res">The <see cref="ErrorCollection" />.</param>
    /// <param name="parameters">List of available parameters.</param>
    public override void ValidateProperties(ErrorCollection res,
                                      ParameterCollection parameters)
    {
      // Both checks add to the same collection, so an empty column name and a bad local path are
      // reported together.
      ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "File list name", false);
      LocalFolderPath.ValidateProperties(res, "LocalFolderPath", true,
                                         this.Project, parameters,
                                         this.FirstInput, false);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>
    /// A description of the command.
    /// </returns>
    public override string GetDescription()
    {
      return "Download files in " + ContractsUtil.ColumnName(FileListColumnName);
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML data.</param>
    public override void Read(XElement data)
    {
      FileListColumnName = XmlUtil.GetXAttributeValue(data, "FileListColumnName", true);
      LocalFolderPath.Read(data.Element("LocalFolderPath"));
    }

    /// <summary>
    /// Writes the configuration to XML.
    /// </summary>
    /// <param name="name">The XML node name for this action.</param>
    /// <returns>XML configuration data.</returns>
    public override XElement Save(string name)
    {
      var result = new XElement(name,
                                LocalFolderPath.Save("LocalFolderPath"));
      // The column name attribute is written only when it is not empty. The local path is always
      // written as a child element.
      XmlUtil.AddStringAttributeIfNotEmpty(result, "FileListColumnName", FileListColumnName);

      return result;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <param name="action">The owning action.</param>
    /// <returns>A clone of this command object.</returns>
    public override SharePointCommandBase Clone(SharePointCommandAction action)
    {
      // The string is copied by assignment. The path is cloned so the copy owns its own
      // TypifiedPath.
      return new SharePointCommandDownloadFiles(action)
      {
        FileListColumnName = this.FileListColumnName,
        LocalFolderPath = this.LocalFolderPath.Clone()
      };
    }

    /// <summary>
    /// Generates documentation for this command.
    /// </summary>
    /// <param name="step">The documentation <see cref="Step" />.</param>
    /// <param name="proj">The project.</param>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      // This command has no file-exists option, so unlike DownloadFile no option message follows
      // the sentence.
      var p = new Paragraph("Download files in " + ContractsUtil.ColumnName(FileListColumnName) + " to ");
      LocalFolderPath.AddToDocumentation(p, "\"", string.Empty);
      p.AddText(".");

      step.AddParagraph(p);
    }
  }
}
