/*
 * Sets up a workflow action that sends one of fourteen server commands. Each command is a separate
 * object built once and owned by the action. Setting CommandType picks which of them the Command
 * property points to. Validation, description, parameter and column collection, documentation and
 * XML read and save all go through that selected command, together with the data connector
 * definition. CausesSideEffects, DependencyKind and CollectPathDependencies classify the action by
 * its command type. Clone copies every command object, gives each copy the clone as its owner, and
 * then reapplies CommandType so the clone's Command points at its own copy.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

/// <summary>
/// This action can run a task on Morph Server or manipulate files on the server.
/// </summary>
[HelpTopic("morphservercommand")]
[MiniHelp("Trigger a task, or upload/download/delete a file on a remote TordaNix Hub.")]
[DisplayName("TordaNix Hub command")]
[ActionCategory("Workflow", "App/Cloud")]
public class MorphServerCommandAction : ActionBase, IActionWithDataConnector<MorphServerDataConnector>, IActionWithPathDependencies, IActionWithCommands
{
    /// <summary>
    /// Starts as an empty definition, so SetDataConnectorReference, validation and ReadOverride can
    /// run on a new action before any definition is assigned.
    /// </summary>
    private DataConnectorDefinition dataConnectorDefinition = new();
    /// <summary>
    /// Gets or sets the DataConnectorDefinition.
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition
    {
        get => dataConnectorDefinition;
        set => dataConnectorDefinition = value;
    }

    /// <summary>
    /// Sets/assign references an external data connector object
    /// </summary>
    /// <param name="name">Name of a data connector</param>
    /// <param name="isShared">Data connector is shared so it should be referenced accordingly</param>
    public void SetDataConnectorReference(string name, bool isShared)
    {
        // The reference is stored on the definition object held at the time of the call, so
        // assigning a new DataConnectorDefinition afterwards replaces it.
        DataConnectorDefinition.SetReference(name, isShared);
    }

    /// <summary>
    /// All command objects are built before CommandType is set. The CommandType setter reads them
    /// through the accessor properties, and setting it earlier would assign a null Command.
    /// </summary>
    public MorphServerCommandAction() : base(1,1)
    {
        mCommandRunTask = new MorphServerCommandRunTask(this);
        mCommandEnableDisableTask = new MorphServerCommandEnableDisableTask(this);
        mCommandUploadFile = new MorphServerCommandUploadFile(this);
        mCommandDownloadFile = new MorphServerCommandDownloadFile(this);
        mCommandDeleteFile = new MorphServerCommandDeleteFile(this);
        mCommandListFiles = new MorphServerCommandListFiles(this);
        mCommandListFolders = new MorphServerCommandListFolders(this);
        mCommandListTasks = new MorphServerCommandListTasks(this);
        mCommandListConnectors = new MorphServerCommandListConnectors(this);
        mCommandDeleteFolder = new MorphServerCommandDeleteFolder(this);
        mCommandCreateFolder = new MorphServerCommandCreateFolder(this);
        mCommandRenameFolder = new MorphServerCommandRenameFolder(this);
        mCommandRenameFile = new MorphServerCommandRenameFile(this);
        mCommandFindFilesRecursively = new MorphServerCommandFindFilesRecursively(this);
        // set defaults
        CommandType = MorphServerCommandType.RunTask;
    }

    /// <summary>
    /// Command to run without specific data connector
    /// </summary>
    public MorphServerCommandBase Command { get; set; }

    /// <summary>
    /// Write this only through the CommandType setter, which keeps Command in step with it.
    /// CollectPathDependencies reads the field directly.
    /// </summary>
    private MorphServerCommandType mCommandType;
    /// <summary>
    /// Each command object lives as long as the action. Switching CommandType away and back keeps
    /// the settings already entered on that command in memory.
    /// </summary>
    private MorphServerCommandRunTask mCommandRunTask;
    private MorphServerCommandEnableDisableTask mCommandEnableDisableTask;
    private MorphServerCommandUploadFile mCommandUploadFile;
    private MorphServerCommandDownloadFile mCommandDownloadFile;
    private MorphServerCommandDeleteFile mCommandDeleteFile;
    private MorphServerCommandListFiles mCommandListFiles;
    private MorphServerCommandListFolders mCommandListFolders;
    private MorphServerCommandListTasks mCommandListTasks;
    private MorphServerCommandListConnectors mCommandListConnectors;
    private MorphServerCommandDeleteFolder mCommandDeleteFolder;
    private MorphServerCommandCreateFolder mCommandCreateFolder;
    private MorphServerCommandRenameFolder mCommandRenameFolder;
    private MorphServerCommandRenameFile mCommandRenameFile;
    private MorphServerCommandFindFilesRecursively mCommandFindFilesRecursively;

    /// <summary>
    /// These accessors return the owned instances that the CommandType setter chooses from and that
    /// Clone copies.
    /// </summary>
    public MorphServerCommandRunTask CommandRunTask => mCommandRunTask;
    public MorphServerCommandEnableDisableTask CommandEnableDisableTask => mCommandEnableDisableTask;
    public MorphServerCommandUploadFile CommandUploadFile => mCommandUploadFile;
    public MorphServerCommandDownloadFile CommandDownloadFile => mCommandDownloadFile;
    public MorphServerCommandDeleteFile CommandDeleteFile => mCommandDeleteFile;
    public MorphServerCommandListFiles CommandListFiles => mCommandListFiles;
    public MorphServerCommandListFolders CommandListFolders => mCommandListFolders;
    public MorphServerCommandListTasks CommandListTasks => mCommandListTasks;
    public MorphServerCommandListConnectors CommandListConnectors => mCommandListConnectors;
    public MorphServerCommandDeleteFolder CommandDeleteFolder => mCommandDeleteFolder;
    public MorphServerCommandCreateFolder CommandCreateFolder => mCommandCreateFolder;
    public MorphServerCommandRenameFolder CommandRenameFolder => mCommandRenameFolder;
    public MorphServerCommandRenameFile CommandRenameFile => mCommandRenameFile;
    public MorphServerCommandFindFilesRecursively CommandFindFilesRecursively => mCommandFindFilesRecursively;

    /// <summary>
    /// The connector is checked under the label "Data connector", and then only the selected
    /// command is checked. Settings held in unselected commands are not validated.
    /// </summary>
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data connector");
        Command.ValidateProperties(res, Module.Parameters);
    }

    /// <summary>
    /// Returns null while properties are invalid. Otherwise nameof yields the literal text
    /// "CommandType: ", not the enum value, and the selected command's description follows it,
    /// built with the connector definition.
    /// </summary>
    public override string Description =>
        ArePropertiesValid
        ? $"{nameof(CommandType)}: " + $"{Command.GetDescription(DataConnectorDefinition)}"
        : null;

    /// <summary>
    /// Returns true it the action causes some side effects.
    /// </summary>
    public override bool CausesSideEffects => 
            CommandType != MorphServerCommandType.ListFiles
        &&  CommandType != MorphServerCommandType.ListTasks
        &&  CommandType != MorphServerCommandType.ListFolders
        &&  CommandType != MorphServerCommandType.ListConnectors
        &&  CommandType != MorphServerCommandType.FindFilesRecursively;

    /// <summary>
    /// Commands that change state on the server map to Command, commands that bring data back map
    /// to Inbound, and upload maps to Outbound. Any new enum value must be added here, or the
    /// getter throws.
    /// </summary>
    public DependencyKind DependencyKind
    {
        get
        {
            switch (CommandType)
            {
                case MorphServerCommandType.EnableDisableTask: 
                case MorphServerCommandType.RunTask: 
                case MorphServerCommandType.DeleteFile:
                case MorphServerCommandType.DeleteFolder:
                case MorphServerCommandType.CreateFolder:
                case MorphServerCommandType.RenameFolder:
                case MorphServerCommandType.RenameFile:
                    return DependencyKind.Command;
                case MorphServerCommandType.DownloadFile: 
                case MorphServerCommandType.ListFiles:
                case MorphServerCommandType.ListFolders:
                case MorphServerCommandType.ListTasks:
                case MorphServerCommandType.ListConnectors:
                case MorphServerCommandType.FindFilesRecursively:
                    return DependencyKind.Inbound;
                case MorphServerCommandType.UploadFile: 
                    return DependencyKind.Outbound;
                default: throw new ArgumentOutOfRangeException("Unsupported "+nameof(MorphServerCommandType)+": " + CommandType.ToString());
            }
        }
    }

    /// <summary>
    /// Only upload and download touch local paths. Upload reports a read of the local file.
    /// Download reports a write of a file path that PathInfo.Combined builds from the local folder
    /// and the server file path. Every other command returns an empty array, not null.
    /// </summary>
    public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
    {
        switch (mCommandType)
        {
            case MorphServerCommandType.UploadFile:
                return new PathInfo[] {PathInfo.FromTypifiedPath(CommandUploadFile.LocalFilePath, Project, parameters, FirstInput, false, DependencyKind.Read)};
            case MorphServerCommandType.DownloadFile:
                return new PathInfo[] {PathInfo.Combined(
                    CommandDownloadFile.LocalFolderPath,
                    CommandDownloadFile.ServerFilePath,
                    Project, parameters,
                    FirstInput,
                    DependencyKind.Write, isFolder: false)};
            default:
                return Array.Empty<PathInfo>();
        }
    }

    /// <summary>
    /// Connector parameter names are added first, then those of the selected command, both into the
    /// shared RefParameterNames list.
    /// </summary>
    public override void CollectParameterNames()
    {
        DataConnectorDefinition.CollectParameterNames(RefParameterNames);
        Command.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Only the selected command adds column names; the connector definition is not asked for any.
    /// </summary>
    public override void CollectColumnNames()
    {
        Command.CollectColumnNames(RefColumnNames);
    }

    /// <summary>
    /// The order matters. CommandType must be set before Command.Read, because the setter decides
    /// which command object receives the "Command" element. When the attribute is missing, RunTask
    /// is used. The other commands keep their constructor defaults.
    /// </summary>
    public override void ReadOverride(XElement data)
    {
        DataConnectorDefinition.Read(data.Element("DataConnector"));
        CommandType = XmlUtil.GetXAttributeEnumValue(data, nameof(CommandType), MorphServerCommandType.RunTask);
        Command.Read(data.Element("Command"));
    }

    /// <summary>
    /// Writes the connector element, the CommandType attribute and only the selected command's
    /// element, under the same names ReadOverride looks for. Settings held in unselected commands
    /// are not saved.
    /// </summary>
    public override XElement Save(string name)
    {
        var result = base.Save(name);
        result.Add(DataConnectorDefinition.Save("DataConnector"));
        result.Add(XmlUtil.CreateAttribute(nameof(CommandType), CommandType));
        result.Add(Command.Save("Command"));
        return result;
    }

    /// <summary>
    /// Each command is copied with the clone as its new owner. CommandType is assigned last so the
    /// setter points the clone's Command at the clone's own copy. Run before the copies, it would
    /// pick whatever objects the fields held before they were replaced.
    /// </summary>
    public override ActionBase Clone()
    {
        var cloned = base.Clone<MorphServerCommandAction>();
        cloned.DataConnectorDefinition = DataConnectorDefinition.Clone();
        cloned.mCommandRunTask = (MorphServerCommandRunTask)CommandRunTask.Clone(cloned);
        cloned.mCommandEnableDisableTask = (MorphServerCommandEnableDisableTask)CommandEnableDisableTask.Clone(cloned);
        cloned.mCommandUploadFile = (MorphServerCommandUploadFile)CommandUploadFile.Clone(cloned);
        cloned.mCommandDownloadFile = (MorphServerCommandDownloadFile)CommandDownloadFile.Clone(cloned);
        cloned.mCommandDeleteFile = (MorphServerCommandDeleteFile)CommandDeleteFile.Clone(cloned);
        cloned.mCommandListFiles = (MorphServerCommandListFiles)CommandListFiles.Clone(cloned);
        cloned.mCommandListFolders = (MorphServerCommandListFolders)CommandListFolders.Clone(cloned);
        cloned.mCommandListTasks = (MorphServerCommandListTasks)CommandListTasks.Clone(cloned);
        cloned.mCommandListConnectors = (MorphServerCommandListConnectors)CommandListConnectors.Clone(cloned);
        cloned.mCommandDeleteFolder = (MorphServerCommandDeleteFolder)CommandDeleteFolder.Clone(cloned);
        cloned.mCommandCreateFolder = (MorphServerCommandCreateFolder)CommandCreateFolder.Clone(cloned);
        cloned.mCommandRenameFolder = (MorphServerCommandRenameFolder)CommandRenameFolder.Clone(cloned);
        cloned.mCommandRenameFile = (MorphServerCommandRenameFile)CommandRenameFile.Clone(cloned);
        cloned.mCommandFindFilesRecursively = (MorphServerCommandFindFilesRecursively)CommandFindFilesRecursively.Clone(cloned);
        cloned.CommandType = CommandType;
        return cloned;
    }

    /// <summary>
    /// Documents the connector under the given heading texts first, then lets the selected command
    /// add its own part to the same step.
    /// </summary>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        DataConnectorDefinition.GenerateDocumentation<MorphServerDataConnector>(
            step.Description, 
            Project,
            sharedDataConnectors,
            Module.Parameters, 
            "Command contains",
            "Connection information for the command");
        Command.GenerateDocumentation(step);
    }

    /// <summary>
    /// Type of command
    /// </summary>
    public MorphServerCommandType CommandType
    {
        get => mCommandType;
        // mCommandType is assigned before the switch. On an unsupported value, the exception
        // leaves the field holding that value while Command still refers to the previously
        // selected object.
        set
        {
            mCommandType = value;
            switch (mCommandType)
            {
                case MorphServerCommandType.RunTask: Command = CommandRunTask; break;
                case MorphServerCommandType.EnableDisableTask: Command = CommandEnableDisableTask; break;
                case MorphServerCommandType.UploadFile: Command = CommandUploadFile; break;
                case MorphServerCommandType.DownloadFile: Command = CommandDownloadFile; break;
                case MorphServerCommandType.DeleteFile: Command = CommandDeleteFile; break;
                case MorphServerCommandType.ListFiles: Command = CommandListFiles; break;
                case MorphServerCommandType.ListFolders: Command = CommandListFolders; break;
                case MorphServerCommandType.ListTasks: Command = CommandListTasks; break;
                case MorphServerCommandType.ListConnectors: Command = CommandListConnectors; break;
                case MorphServerCommandType.DeleteFolder: Command = CommandDeleteFolder; break;
                case MorphServerCommandType.CreateFolder: Command = CommandCreateFolder; break;
                case MorphServerCommandType.RenameFolder: Command = CommandRenameFolder; break;
                case MorphServerCommandType.RenameFile: Command = CommandRenameFile; break;
                case MorphServerCommandType.FindFilesRecursively: Command = CommandFindFilesRecursively; break;
                default: throw new ArgumentOutOfRangeException($"Unsupported {nameof(MorphServerCommandType)}: " + mCommandType.ToString());
            }
        }
    }

    /// <summary>
    /// Turns a command class into its enum value and goes through the CommandType setter, so
    /// Command switches to the matching owned instance. An unknown type throws ArgumentException
    /// from GetCommandType.
    /// </summary>
    public void SetCommand(Type commandType)
    {
        CommandType = GetCommandType(commandType);
    }

    /// <summary>
    /// Returns the text that GetEnumDescription gives for the mapped enum value, for example the
    /// RunTask value when passed typeof(MorphServerCommandRunTask).
    /// </summary>
    public string GetCommandDisplayName(Type commandType)
    {
        return GetCommandType(commandType).GetEnumDescription();
    }

    /// <summary>
    /// Compares exact types only. A subclass of a command class does not match, and neither does
    /// null; both reach the ArgumentException at the end.
    /// </summary>
    public static MorphServerCommandType GetCommandType(Type commandType)
    {
        if (commandType == typeof(MorphServerCommandRunTask))
            return MorphServerCommandType.RunTask;
        if (commandType == typeof(MorphServerCommandEnableDisableTask))
            return MorphServerCommandType.EnableDisableTask;
        if (commandType == typeof(MorphServerCommandUploadFile))
            return MorphServerCommandType.UploadFile;
        if (commandType == typeof(MorphServerCommandDownloadFile))
            return MorphServerCommandType.DownloadFile;
        if (commandType == typeof(MorphServerCommandDeleteFile))
            return MorphServerCommandType.DeleteFile;
        if (commandType == typeof(MorphServerCommandListFiles))
            return MorphServerCommandType.ListFiles;
        if (commandType == typeof(MorphServerCommandListFolders))
            return MorphServerCommandType.ListFolders;
        if (commandType == typeof(MorphServerCommandListTasks))
            return MorphServerCommandType.ListTasks;
        if (commandType == typeof(MorphServerCommandListConnectors))
            return MorphServerCommandType.ListConnectors;
        if (commandType == typeof(MorphServerCommandDeleteFolder))
            return MorphServerCommandType.DeleteFolder;
        if (commandType == typeof(MorphServerCommandCreateFolder))
            return MorphServerCommandType.CreateFolder;
        if (commandType == typeof(MorphServerCommandRenameFolder))
            return MorphServerCommandType.RenameFolder;
        if (commandType == typeof(MorphServerCommandRenameFile))
            return MorphServerCommandType.RenameFile;
        if (commandType == typeof(MorphServerCommandFindFilesRecursively))
            return MorphServerCommandType.FindFilesRecursively;
        throw new ArgumentException($"{nameof(commandType)} is invalid");
    }
}
