/*
 * Defines a one-input, one-output workflow action that runs one Google Drive command chosen from
 * seven prebuilt command objects: list files, download one or many, upload one or many, and delete
 * one or many. The constructor creates all seven and stores each one through a typed
 * RegisterCommand overload. It then sets CommandType, whose setter points Command at the matching
 * object. Validation, description, parameter and column collection, XML persistence and
 * documentation are delegated to the connector definition and the active Command. ListFiles is the
 * only command type treated as free of side effects.
 */
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
  [HelpTopic("googledrivecommand")]
  [ActionCategory("Workflow", "External")]
  [MiniHelp("Perform a Google Drive command.")]
  [DisplayName("Google Drive command")]
  public class GoogleDriveCommandTransformation : ActionBase,
    IActionWithDataConnector
  {
    public GoogleDriveCommandTransformation()
      : base(1, 1)
    {
      // Each call resolves by argument type to the overload that fills the matching field. All
      // seven must run before CommandType is set, because its setter reads these fields.
      RegisterCommand(new GoogleDriveCommandListFiles(this));

      RegisterCommand(new GoogleDriveCommandDownloadFile(this));
      RegisterCommand(new GoogleDriveCommandDownloadFiles(this));

      RegisterCommand(new GoogleDriveCommandUploadFile(this));
      RegisterCommand(new GoogleDriveCommandUploadFiles(this));

      RegisterCommand(new GoogleDriveCommandDeleteFile(this));
      RegisterCommand(new GoogleDriveCommandDeleteFiles(this));

      // Command is still null at this point, so the setter's early return is bypassed even if
      // ListFiles equals the field's current value, and Command gets assigned.
      CommandType = GoogleDriveCommandType.ListFiles;
    }

    DataConnectorDefinition m_dataConnectorDefinition = new DataConnectorDefinition();
    public DataConnectorDefinition DataConnectorDefinition
    {
      get => m_dataConnectorDefinition;
      set => m_dataConnectorDefinition = value;
    }

    GoogleDriveCommandBase m_command;
    public GoogleDriveCommandBase Command
    {
      get => m_command;
      set => m_command = value;
    }

    GoogleDriveCommandListFiles m_commandListFiles;
    public GoogleDriveCommandListFiles CommandListFiles
    {
      get => m_commandListFiles;
    }
    /// <summary>
    /// The overloads of this name differ only by parameter type. A new command type needs its own
    /// field, getter, overload, constructor call and setter branch.
    /// </summary>
    void RegisterCommand(GoogleDriveCommandListFiles _value)
    {
      m_commandListFiles = _value;
    }

    GoogleDriveCommandDownloadFile m_commandDownloadFile;
    public GoogleDriveCommandDownloadFile CommandDownloadFile
    {
      get => m_commandDownloadFile;
    }
    void RegisterCommand(GoogleDriveCommandDownloadFile _value)
    {
      m_commandDownloadFile = _value;
    }

    GoogleDriveCommandDownloadFiles m_commandDownloadFiles;
    public GoogleDriveCommandDownloadFiles CommandDownloadFiles
    {
      get => m_commandDownloadFiles;
    }
    void RegisterCommand(GoogleDriveCommandDownloadFiles _value)
    {
      m_commandDownloadFiles = _value;
    }

    GoogleDriveCommandUploadFile m_commandUploadFile;
    public GoogleDriveCommandUploadFile CommandUploadFile
    {
      get => m_commandUploadFile;
    }
    void RegisterCommand(GoogleDriveCommandUploadFile _value)
    {
      m_commandUploadFile = _value;
    }

    GoogleDriveCommandUploadFiles m_commandUploadFiles;
    public GoogleDriveCommandUploadFiles CommandUploadFiles
    {
      get => m_commandUploadFiles;
    }
    void RegisterCommand(GoogleDriveCommandUploadFiles _value)
    {
      m_commandUploadFiles = _value;
    }

    GoogleDriveCommandDeleteFile m_commandDeleteFile;
    public GoogleDriveCommandDeleteFile CommandDeleteFile
    {
      get => m_commandDeleteFile;
    }
    void RegisterCommand(GoogleDriveCommandDeleteFile _value)
    {
      m_commandDeleteFile = _value;
    }

    GoogleDriveCommandDeleteFiles m_commandDeleteFiles;
    public GoogleDriveCommandDeleteFiles CommandDeleteFiles
    {
      get => m_commandDeleteFiles;
    }
    void RegisterCommand(GoogleDriveCommandDeleteFiles _value)
    {
      m_commandDeleteFiles = _value;
    }

    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      DataConnectorDefinition.ValidateProperties(res, proj.Parameters, ErrorIssueNames.ConnectionString);
      Command.ValidateProperties(proj, res);
    }

    public override string Description
    { get {
        if (ArePropertiesValid)
          return Command.GetDescription();
        return null;
      } }

    /// <summary>
    /// ListFiles is the only command type that reports no side effects; every other type reports
    /// them unless the action is skipped.
    /// </summary>
    public override bool CausesSideEffects =>
      !IsSkipped
      && CommandType != GoogleDriveCommandType.ListFiles;


    public override void CollectParameterNames()
    {
      DataConnectorDefinition.CollectParameterNames(RefParameterNames);
      Command.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
      Command.CollectColumnNames(RefColumnNames);
    }

    public override void ReadOverride(XElement data)
    {
      DataConnectorDefinition.Read(data.Element(XName.Get("DataConnectorDefinition")));
      // CommandType is set before Command.Read so the XML goes into the command object that the
      // type selects; a missing attribute falls back to ListFiles.
      CommandType = XmlUtil.GetXAttributeEnumValue(data, "CommandType", GoogleDriveCommandType.ListFiles);
      Command.Read(data.Element(XName.Get("Command")));
    }

    public override XElement Save(string name)
    {
      var x = base.Save(name);
      x.Add(DataConnectorDefinition.Save("DataConnectorDefinition"));
      x.Add(new XAttribute("CommandType", CommandType));
      // Only the active command is saved; the other six command objects are not written.
      x.Add(Command.Save("Command"));
      return x;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices)
    {
      DataConnectorDefinition.GenerateDocumentation<AmazonS3DataConnector>(step.Description,
        Project, "Connect to Google Drive and authorize the connection to import",
        "importing from");
      Command.GenerateDocumentation(step, Project);
    }

    GoogleDriveCommandType m_commandType;
    public GoogleDriveCommandType CommandType
    {
      get => m_commandType;
      set
      {
        // Skips reassignment when the type is unchanged and a command is already chosen; the
        // Command != null test lets the first assignment in the constructor through.
        if (m_commandType == value && Command != null) return;
        m_commandType = value;
        // An enum value with no branch here leaves Command pointing at the previously selected
        // command.
        if (m_commandType == GoogleDriveCommandType.ListFiles) Command = CommandListFiles;
        else if (m_commandType == GoogleDriveCommandType.DownloadFile) Command = CommandDownloadFile;
        else if (m_commandType == GoogleDriveCommandType.DownloadFiles) Command = CommandDownloadFiles;
        else if (m_commandType == GoogleDriveCommandType.UploadFile) Command = CommandUploadFile;
        else if (m_commandType == GoogleDriveCommandType.UploadFiles) Command = CommandUploadFiles;
        else if (m_commandType == GoogleDriveCommandType.DeleteFile) Command = CommandDeleteFile;
        else if (m_commandType == GoogleDriveCommandType.DeleteFiles) Command = CommandDeleteFiles;
      }
    }
  }
}
