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
  /// Command to download the specified SharePoint file.
  /// </summary>
  [ActionCapability(ActionCapability.DownloadFile)]
  [HelpTopic("sharepointcommand-downloadfile")]
  public class SharePointCommandDownloadFile : SharePointCommandBase
  {
    private TypifiedText _remoteFilePath = new TypifiedText(TypifiedTextType.Text);
    private TypifiedPath _localFolderPath = new TypifiedPath(true);
    private FileExistsOption _fileExistsOption = FileExistsOption.HaltProjectExecution;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointCommandDownloadFile"/> class.
    /// </summary>
    /// <param name="action">The owning action.</param>
    public SharePointCommandDownloadFile(SharePointCommandAction action)
      : base(action)
    {
    }

    /// <summary>
    /// Gets or sets the remote file path.
    /// </summary>
    /// <value>The remote file path.</value>
    public TypifiedText RemoteFilePath
    {
      get { return _remoteFilePath; }
      set { _remoteFilePath = value; }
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
    /// Gets or sets the file exists option.
    /// </summary>
    /// <value><para>
    /// File exists option. Type: <see cref="FileExistsOption"/>.
    /// </para></value>
    public FileExistsOption FileExistsOption
    {
      get { return _fileExistsOption; }
      set { _fileExistsOption = value; }
    }

    /// <summary>
    /// Collection parameter names referenced by this command.
    /// </summary>
    /// <param name="refParameterNames">List of referenced parameter names.</param>
    public override void CollectParameterNames(List<string> refParameterNames)
    {
      // Both the remote text and the local path can reference parameters. Keep this list and
      // CollectColumnNames in step.
      RemoteFilePath.CollectParameterNames(refParameterNames);
      LocalFolderPath.CollectParameterNames(refParameterNames);
    }

    /// <summary>
    /// Collection column names referenced by this command.
    /// </summary>
    /// <param name="refColumnNames">List of referenced column names.</param>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
      RemoteFilePath.CollectColumnNames(refColumnNames);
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
      RemoteFilePath.ValidateProperties(res, "RemoteFilePath", true, parameters,
                                        this.FirstInput);
      // The local folder is a TypifiedPath. Unlike the remote text, its check also receives the
      // project along with the parameters and FirstInput.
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
      return "Download file " + RemoteFilePath.ToString("<Unknown>", "\"");
    }

    /// <summary>
    /// Reads the configuration from XML.
    /// </summary>
    /// <param name="data">The XML data.</param>
    public override void Read(XElement data)
    {
      RemoteFilePath.Read(data.Element("RemoteFilePath"));
      LocalFolderPath.Read(data.Element("LocalFolderPath"));
      // The file-exists option is stored under the attribute name EvaluateAs. A file without that
      // attribute loads as Overwrite, while a new command starts as HaltProjectExecution.
      FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, "EvaluateAs", 
                                                  FileExistsOption.Overwrite);
    }

    /// <summary>
    /// Writes the configuration to XML.
    /// </summary>
    /// <param name="name">The XML node name for this command.</param>
    /// <returns>XML configuration data.</returns>
    public override XElement Save(string name)
    {
      // The attribute name EvaluateAs must stay the same as in Read, or a saved option reloads as
      // Overwrite.
      return new XElement(name,
                          RemoteFilePath.Save("RemoteFilePath"),
                          LocalFolderPath.Save("LocalFolderPath"),
                          XmlUtil.CreateAttribute("EvaluateAs", FileExistsOption)
                         );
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
      return new SharePointCommandDownloadFile(action)
             {
               RemoteFilePath = this.RemoteFilePath.Clone(),
               LocalFolderPath = this.LocalFolderPath.Clone(),
               FileExistsOption = this.FileExistsOption
             };
    }

    /// <summary>
    /// Generates documentation for this command.
    /// </summary>
    /// <param name="step">The documentation <see cref="Step" />.</param>
    /// <param name="proj">The project.</param>
    public override void GenerateDocumentation(Step step, Project proj)
    {
      var p = new Paragraph("Download file ");
      RemoteFilePath.AddAsPathToDocumentation(p, encloseInQuotes: false);
      p.AddText(" to ");
      // The local path is documented with a double quote as its quote text, while the remote path
      // is written unquoted as a path.
      LocalFolderPath.AddToDocumentation(p, "\"", string.Empty);
      p.AddText(".");

      // AddFileExistsAction takes its wording from FileExistsOption alone. Unlike the delete commands, no
      // condition phrase is passed.
      DocumentationUtil.AddFileExistsAction(p, FileExistsOption);

      step.AddParagraph(p);
    }
  }
}
