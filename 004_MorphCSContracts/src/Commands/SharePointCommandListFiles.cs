using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
  /// <summary>
  /// Command to list the files and folders in a SharePoint folder.
  /// </summary>
  [ActionCapability(ActionCapability.ListFiles)]
  [HelpTopic("sharepointcommand-listfiles")]
  public class SharePointCommandListFiles : SharePointCommandBase
  {
    // Fields
    private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
    /// <summary>
    /// A new command lists at least the file name with path, so it passes the non-empty column
    /// check until its columns are read or replaced.
    /// </summary>
    private FileColumnCollection _columns = new FileColumnCollection()
                                              {
                                                FileColumn.FileNameWithPath
                                              };

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandListFiles"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandListFiles(SharePointCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// Gets or sets the SharePoint folder path.
    /// </summary>
    public TypifiedText RemoteFolderPath
    {
      get { return _remoteFolderPath; }
      set { _remoteFolderPath = value; }
    }

    /// <summary>
    /// Gets or sets the columns.
    /// </summary>
    /// <value>The columns.</value>
    public FileColumnCollection Columns
    {
      get { return _columns; }
      set { _columns = value; }
    }

    /// <summary>
    /// Validates the properties.
    /// </summary>
    /// <param name="res">The <see cref="ErrorCollection" />.</param>
    /// <param name="parameters">List of available parameters.</param>
    public override void ValidateProperties(
      ErrorCollection res,
      ParameterCollection parameters)
    {
      RemoteFolderPath.ValidateProperties(res, "RemoteFolderPath", false, parameters,
                                          this.FirstInput);

      // An empty column collection is an error, since the listing would return no file properties.
      if (!Columns.Any())
      {
        res.Add("Failed to read at least one column name");
      }

      // ReadOnly, MimeType and URL are reported here as validation errors. Read throws for the
      // same three columns.
      if (Columns.Contains(FileColumn.ReadOnly) ||
          Columns.Contains(FileColumn.MimeType) ||
          Columns.Contains(FileColumn.URL))
      {
        res.Add("ReadOnly, MimeType and URL columns are not supported by SharePoint connectors");
      }
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>
    /// A description of the command.
    /// </returns>
    public override string GetDescription()
    {
      return "List files in folder " + RemoteFolderPath.ToString("<Unknown>", "\"");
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
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      RemoteFolderPath.CollectColumnNames(refColumnNames);
      // The column descriptions are the names added to the list. A null or empty set of
      // descriptions adds nothing.
      if (!Columns.Descriptions.IsEnumerableNullOrEmpty())
        refColumnNames.AddRange(Columns.Descriptions);
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML data.</param>
    public override void Read(XElement data)
    {
      RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
      Columns.Read(data.Element("Columns"));
        
      // This throws a plain Exception, so a saved project with any of these three columns fails to
      // load instead of reporting a validation error. Keep this list in step with
      // ValidateProperties.
      if (Columns.Contains(FileColumn.ReadOnly) ||
          Columns.Contains(FileColumn.MimeType) ||
          Columns.Contains(FileColumn.URL))
      {
        throw new Exception("ReadOnly, MimeType and URL columns are not supported by SharePoint connectors");
      }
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
      return new XElement(name,
                          RemoteFolderPath.Save("RemoteFolderPath"), Columns.Save("Columns"));
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <param name="action">The owning action.</param>
    /// <returns>A clone of this command object.</returns>
    public override SharePointCommandBase Clone(SharePointCommandAction action)
    {
      // Columns is cloned so that editing the copy's column set leaves this command unchanged.
      return new SharePointCommandListFiles(action)
             {
               RemoteFolderPath = RemoteFolderPath.Clone(),
               Columns = Columns.Clone()
             };
    }

    /// <summary>
    /// Generates documentation for this command.
    /// </summary>
    /// <param name="step">The documentation <see cref="Step" />.</param>
    /// <param name="proj">The project.</param>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      // "Sharepoint site root", "current location" and an empty path are described as the site
      // root folder. Any other value is written as a quoted folder.
      if (!RemoteFolderPath.ToString(string.Empty, "\"", quoted: false, string.Empty).Trim().IsOneOf("Sharepoint site root", "current location", string.Empty))
      {
        var p = step.AddParagraph("List files in folder ");
        RemoteFolderPath.AddAsFolderToDocumentation(p, "\"");
        p.AddText(".");
      }
      else
      {
        step.AddParagraph("List files in the Sharepoint site root folder ");
      }

      // The property list follows both branches, so it is documented whether or not a folder was
      // named.
      step.Items.Add(new Paragraph("and return the following file properties:"));
      step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
    }
  }
}
