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
  /// Command to delete the specified file.
  /// </summary>
  [ActionCapability(ActionCapability.DeleteFile)]
  [HelpTopic("sharepointcommand-deletefile")]
  public class SharePointCommandDeleteFile : SharePointCommandBase
  {
    // XML
    private FileNotFoundOption _fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

    // Fields
    private TypifiedText _remoteFilePath = new TypifiedText(TypifiedTextType.Text);

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandDeleteFile"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandDeleteFile(SharePointCommandAction action)
      : base(action)
    {
    }

    /// <summary>Gets or sets the remote file path.</summary>
    /// <value>The remote file path.</value>
    public TypifiedText RemoteFilePath
    {
      get { return _remoteFilePath; }
      set { _remoteFilePath = value; }
    }

    /// <summary>Gets or sets the file not found option.</summary>
    /// <value>The file not found option.</value>
    public FileNotFoundOption FileNotFoundOption
    {
      get { return _fileNotFoundOption; }
      set { _fileNotFoundOption = value; }
    }

    /// <summary>
    /// Collection parameter names referenced by this command.
    /// </summary>
    /// <param name="refParameterNames">List of referenced parameter names.</param>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      // RemoteFilePath is the only setting that can reference parameters or columns, so it is the
      // only one asked in both collectors.
      RemoteFilePath.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      RemoteFilePath.CollectColumnNames(refColumnNames);
    }

    /// <summary>
    /// Validates the properties.
    /// </summary>
    /// <param name="res">The <see cref="ErrorCollection" />.</param>
    /// <param name="parameters">List of available parameters.</param>
    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
      RemoteFilePath.ValidateProperties(res, "RemoteFilePath", true, parameters, this.FirstInput);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <returns>
    /// A description of the command.
    /// </returns>
    public override string GetDescription()
    {
      return "Delete file " + RemoteFilePath.ToString("<Unknown>", "\"");
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML data.</param>
    public override void Read(XElement data)
    {
      RemoteFilePath.Read(data.Element("RemoteFilePath"));
      // A file without the FileNotFoundOption attribute loads as None, while a newly built command
      // starts as HaltProjectExecution.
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
        // Names written here must match the ones Read looks up: the RemoteFilePath element and the
        // FileNotFoundOption attribute.
        return new XElement(name,
                          RemoteFilePath.Save("RemoteFilePath"),
                          XmlUtil.CreateAttribute("FileNotFoundOption", FileNotFoundOption)
                         );
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <param name="action">The owning action.</param>
    /// <returns> new Clone of this command object.</returns>
    public override SharePointCommandBase Clone(SharePointCommandAction action)
    {
      // RemoteFilePath is cloned so the copy holds its own TypifiedText. The option is an enum and
      // is copied by value.
      return new SharePointCommandDeleteFile(action)
             {
               RemoteFilePath = this.RemoteFilePath.Clone(),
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
      // The documentation is one paragraph: the path, a full stop, then the not-found message.
      var p = new Paragraph("Delete file ");
      RemoteFilePath.AddAsPathToDocumentation(p, encloseInQuotes: false);
      p.AddText(".");
      // The message wording follows FileNotFoundOption. The phrase passed names the situation the
      // option handles.
      DocumentationUtil.AddFileNotFoundAction(p, FileNotFoundOption, " If remote file doesn’t exist, ", true);

      step.AddParagraph(p);
    }
  }
}
