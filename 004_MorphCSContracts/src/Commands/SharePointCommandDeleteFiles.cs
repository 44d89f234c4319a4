using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Command to delete all files specified in the a file list column.
  /// </summary>
  [ActionCapability(ActionCapability.DeleteFiles)]
  [HelpTopic("sharepointcommand-deletefiles")]
  public class SharePointCommandDeleteFiles : SharePointCommandBase
  {
    // XML
    private string _fileListColumnName = string.Empty;
    private FileNotFoundOption _fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandDeleteFiles"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandDeleteFiles(SharePointCommandAction action)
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

    /// <summary>Gets or sets the file not found option.</summary>
    /// <value>The file not found option.</value>
    public FileNotFoundOption FileNotFoundOption
    {
      get { return _fileNotFoundOption; }
      set { _fileNotFoundOption = value; }
    }

    /// <summary>
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      // The column name is added as stored, even when it is empty. Nothing here checks for
      // duplicates in the list.
      refColumnNames.Add(FileListColumnName);
    }

    /// <summary>
    /// Validates the properties.
    /// </summary>
    /// <param name="res">The <see cref="ErrorCollection" />.</param>
    /// <param name="parameters">List of available parameters.</param>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      // Only the column name is checked, under the label "File list name". The enum option needs
      // no check.
      ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "File list name", false);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>
    /// A description of the command.
    /// </returns>
    public override string GetDescription()
    {
      return "Delete files in " + ContractsUtil.ColumnName(FileListColumnName);
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML data.</param>
    public override void Read(XElement data)
    {
      FileListColumnName = XmlUtil.GetXAttributeValue(data, "FileListColumnName", true);
      // A missing FileNotFoundOption attribute loads as None, not the HaltProjectExecution that a
      // new command starts with.
      FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "FileNotFoundOption", FileNotFoundOption.None);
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
      var result = new XElement(name,
                                XmlUtil.CreateAttribute("FileNotFoundOption", FileNotFoundOption));
      // An empty column name writes no FileListColumnName attribute, so Save never emits an empty
      // value for it.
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
      // Both settings are a string and an enum, so plain assignment copies them fully.
      return new SharePointCommandDeleteFiles(action)
             {
               FileListColumnName = this.FileListColumnName,
               FileNotFoundOption = this.FileNotFoundOption
             };
    }

    /// <summary>
    /// Generates documentation for this command.
    /// </summary>
    /// <param name="step">The documentation <see cref="Step" />.</param>
    /// <param name="proj">The project.</param>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      // ContractsUtil.ColumnName formats the column name for both the short description and the
      // documentation, which keeps the two worded alike.
      var p = new Paragraph("Delete files in " + ContractsUtil.ColumnName(FileListColumnName) + ".");
      DocumentationUtil.AddFileNotFoundAction(p, FileNotFoundOption, " If a file doesn’t exist, ", true);

      step.AddParagraph(p);
    }
  }
}
