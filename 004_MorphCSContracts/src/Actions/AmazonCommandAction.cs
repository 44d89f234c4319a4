/*
 * Configures a workflow step that runs one of ten Amazon S3 commands, such as listing, uploading
 * or downloading files and folders. One instance of every command class is kept for the life of
 * the action, and validation, description, parameter and column collection, persistence and
 * documentation are all forwarded to whichever instance is currently selected. Setting CommandType
 * is what selects it: the setter points Command at the matching instance. The constructor must
 * therefore build every instance before it assigns CommandType. Path dependencies, side effects
 * and the dependency kind are worked out from the command type alone.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Action type operating on Amazon S3 service files and folders.
/// </summary>
[DisplayName("Amazon S3 command")]
[HelpTopic("amazoncommand")]
[MiniHelp("Perform an AWS S3 command such as upload or download a file.")]
[ActionCategory("Workflow", "App/Cloud")]
public class AmazonCommandAction : ActionBase,
    IActionWithDataConnector<AmazonS3CompatibleDataConnector>, IActionWithPathDependencies, IActionWithCommands
{
    /// <summary>
    /// Backing field for CommandType; assign it through the property so that Command is switched
    /// along with it.
    /// </summary>
    private AmazonCommandType _commandType;

    /// <summary>
    /// The active command is a reference to one of the ten instances below, not a separate copy;
    /// every forwarding member reaches the command's settings through it.
    /// </summary>
    private AmazonCommandBase _command;

    /// <summary>
    /// Each command type keeps its own instance, so switching CommandType back and forth keeps the
    /// settings entered for each one in memory.
    /// </summary>
    private AmazonCommandListFiles _commandListFiles;
    private AmazonCommandListFolders _commandListFolders;
    private AmazonCommandDownloadFile _commandDownloadFile;
    private AmazonCommandDownloadFolder _commandDownloadFolder;
    private AmazonCommandUploadFile _commandUploadFile;
    private AmazonCommandUploadFolder _commandUploadFolder;
    private AmazonCommandDeleteFile _commandDeleteFile;
    private AmazonCommandCreateFolder _commandCreateFolder;
    private AmazonCommandCopyFolder _commandCopyFolder;
    private AmazonCommandDeleteFolder _commandDeleteFolder;

    public AmazonCommandAction()
        : base(1, 1)
    {
        // Each command is constructed with this action as its owner.
        CommandListFiles = new AmazonCommandListFiles(this);
        CommandListFolders = new AmazonCommandListFolders(this);
        CommandDownloadFile = new AmazonCommandDownloadFile(this);
        CommandDownloadFolder = new AmazonCommandDownloadFolder(this);
        CommandUploadFile = new AmazonCommandUploadFile(this);
        CommandUploadFolder = new AmazonCommandUploadFolder(this);
        CommandCreateFolder = new AmazonCommandCreateFolder(this);
        CommandDeleteFile = new AmazonCommandDeleteFile(this);
        CommandCopyFolder = new AmazonCommandCopyFolder(this);
        CommandDeleteFolder = new AmazonCommandDeleteFolder(this);

        // This has to come after all instances exist, because the setter copies one of them into
        // Command; a new action therefore starts on ListFiles with Command set.
        CommandType = AmazonCommandType.ListFiles;
    }

    /// <summary>
    /// Normally assigned by the CommandType setter; assigning Command directly leaves CommandType
    /// unchanged.
    /// </summary>
    public AmazonCommandBase Command
    {
        get => _command;
        set => _command = value;
    }

    public AmazonCommandListFiles CommandListFiles
    {
        get => _commandListFiles;
        // The setter is private, so only the constructor and Clone can replace the instance.
        private set => _commandListFiles = value;
    }

    public AmazonCommandListFolders CommandListFolders
    {
        get => _commandListFolders;
        private set => _commandListFolders = value;
    }

    public AmazonCommandDownloadFile CommandDownloadFile
    {
        get => _commandDownloadFile;
        private set => _commandDownloadFile = value;
    }

    public AmazonCommandDownloadFolder CommandDownloadFolder
    {
        get => _commandDownloadFolder;
        private set => _commandDownloadFolder = value;
    }

    public AmazonCommandUploadFile CommandUploadFile
    {
        get => _commandUploadFile;
        private set => _commandUploadFile = value;
    }

    public AmazonCommandUploadFolder CommandUploadFolder
    {
        get => _commandUploadFolder;
        private set => _commandUploadFolder = value;
    }

    public AmazonCommandDeleteFile CommandDeleteFile
    {
        get => _commandDeleteFile;
        private set => _commandDeleteFile = value;
    }

    public AmazonCommandCreateFolder CommandCreateFolder
    {
        get => _commandCreateFolder;
        private set => _commandCreateFolder = value;
    }

    public AmazonCommandCopyFolder CommandCopyFolder
    {
        get => _commandCopyFolder;
        private set => _commandCopyFolder = value;
    }

    public AmazonCommandDeleteFolder CommandDeleteFolder
    {
        get => _commandDeleteFolder;
        private set => _commandDeleteFolder = value;
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Only the active command is validated; settings held in the other instances are not
        // checked.
        Command.ValidateProperties(res, Module.Parameters);
    }

    public override string? Description => ArePropertiesValid ? Command.GetDescription() : null;

    /// <summary>
    /// Only the two listing commands count as free of side effects; for example, DownloadFile
    /// writes local files and DeleteFile changes the bucket, so both report true.
    /// </summary>
    public override bool CausesSideEffects => CommandType != AmazonCommandType.ListFiles &&
                                              CommandType != AmazonCommandType.ListFolders;

    /// <summary>
    /// Maps the active type to the local paths it reads or writes. Commands without a local path
    /// (list, delete, create and copy) return an empty array rather than null.
    /// </summary>
    public PathInfo[]? CollectPathDependencies(ParameterCollection parameters)
    {
        switch (CommandType)
        {
            // Uploads read a local source: a folder for UploadFolder and a single file for
            // UploadFile.
            case AmazonCommandType.UploadFolder:
                return [
                    PathInfo.FromTypifiedPath(CommandUploadFolder.LocalFolderPath,
                        Project, parameters, FirstInput, isFolder: true, DependencyKind.Read)
                ];
            case AmazonCommandType.UploadFile:
                return [
                    PathInfo.FromTypifiedPath(CommandUploadFile.LocalFilePath,
                        Project, parameters, FirstInput, isFolder: false, DependencyKind.Read)
                ];
            // Downloads write locally, so the dependency is Write and its path is built by
            // PathInfo.Combined from the local folder and the remote path.
            case AmazonCommandType.DownloadFile:
                return [
                    PathInfo.Combined(CommandDownloadFile.LocalFolderPath, CommandDownloadFile.RemoteFilePath,
                        Project, parameters, FirstInput, DependencyKind.Write, isFolder: false)
                ];
            case AmazonCommandType.DownloadFolder:
                return [
                    PathInfo.Combined(CommandDownloadFolder.LocalFolderPath, CommandDownloadFolder.RemoteFolderPath,
                        Project, parameters, FirstInput, DependencyKind.Write, isFolder: true)
                ];
            default: return [];
        }
    }

    public override void CollectParameterNames()
    {
        Command.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
        Command.CollectColumnNames(RefColumnNames);
    }

    /// <summary>
    /// Reads the properties of the action from a given element.
    /// </summary>
    /// <param name="data"></param>
    public override void ReadOverride(XElement data)
    {
        // The type is read first, with ListFiles as the default, so that the setter selects the
        // right instance before its element is loaded; in the reverse order the data would go into
        // the previously selected command.
        CommandType = data.GetXAttributeEnumValue("CommandType", AmazonCommandType.ListFiles);

        // Only the selected command reads its element; the other instances keep the values set by
        // their constructors.
        Command.Read(data.Element("Command"));
    }


    /// <summary>
    /// Saves the properties of the action to an Xml element.
    /// </summary>
    /// <param name="name"></param>
    public override XElement Save(string name)
    {
        var res = base.Save(name);

        // Only the active command is written, so settings entered in the other instances do not
        // survive a save and read.
        res.Add(XmlUtil.CreateAttribute("CommandType", CommandType), Command.Save("Command"));

        return res;
    }

    /// <summary>
    /// The connector belongs to the active command, so changing CommandType also changes which
    /// connector definition is returned and referenced.
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition => Command.DataConnectorDefinition;

    /// <summary>
    /// This method is used internaly by the designer service to set the data connector
    /// name and its source (shared or not).
    /// </summary>
    /// <param name="name"></param>
    /// <param name="isShared"></param>
    public void SetDataConnectorReference(string? name, bool isShared)
        => DataConnectorDefinition.ReferenceName(name, isShared);

    /// <summary>
    /// Uploads are Outbound, listings and downloads are Inbound, and delete, create and copy are
    /// Command. Any enum value not listed throws ArgumentOutOfRangeException.
    /// </summary>
    public DependencyKind DependencyKind
    {
        get
        {
            return CommandType switch
            {
                AmazonCommandType.ListFiles => DependencyKind.Inbound,
                AmazonCommandType.ListFolders => DependencyKind.Inbound,
                AmazonCommandType.DownloadFile => DependencyKind.Inbound,
                AmazonCommandType.DownloadFolder => DependencyKind.Inbound,
                AmazonCommandType.UploadFile => DependencyKind.Outbound,
                AmazonCommandType.UploadFolder => DependencyKind.Outbound,
                AmazonCommandType.DeleteFile => DependencyKind.Command,
                AmazonCommandType.CreateFolder => DependencyKind.Command,
                AmazonCommandType.CopyFolder => DependencyKind.Command,
                AmazonCommandType.DeleteFolder => DependencyKind.Command,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }

    /// <summary>
    /// Returns a deep copy of this ActionBase object.
    /// </summary>
    /// <returns></returns>
    public override ActionBase Clone()
    {
        // Each instance is cloned with the new action as its owner, so the copies hang off the
        // clone rather than this action.
        var res = Clone<AmazonCommandAction>();

        res.CommandListFiles = (AmazonCommandListFiles)CommandListFiles.Clone(res);
        res.CommandListFolders = (AmazonCommandListFolders)CommandListFolders.Clone(res);
        res.CommandDownloadFile = (AmazonCommandDownloadFile)CommandDownloadFile.Clone(res);
        res.CommandDownloadFolder = (AmazonCommandDownloadFolder)CommandDownloadFolder.Clone(res);
        res.CommandUploadFile = (AmazonCommandUploadFile)CommandUploadFile.Clone(res);
        res.CommandUploadFolder = (AmazonCommandUploadFolder)CommandUploadFolder.Clone(res);
        res.CommandDeleteFile = (AmazonCommandDeleteFile)CommandDeleteFile.Clone(res);
        res.CommandCreateFolder = (AmazonCommandCreateFolder)CommandCreateFolder.Clone(res);
        res.CommandCopyFolder = (AmazonCommandCopyFolder)CommandCopyFolder.Clone(res);
        res.CommandDeleteFolder = (AmazonCommandDeleteFolder)CommandDeleteFolder.Clone(res);

        // This must come after the clones above: the setter then points the clone's Command at its
        // own copy instead of at an instance that still belongs to this action.
        res.CommandType = CommandType;

        return res;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices,
        DataConnectorCollection sharedDataConnectors)
    {
        // Documentation is delegated entirely to the active command; the appendices argument is
        // not passed on.
        Command.GenerateDocumentation(step, Project, sharedDataConnectors);
    }

    public AmazonCommandType CommandType
    {
        get => _commandType;
        set
        {
            _commandType = value;

            // This is an if/else chain with no final else, so a value that matches none of the
            // cases stores the type but leaves Command pointing at the previous instance.
            if (_commandType == AmazonCommandType.ListFiles)
                Command = CommandListFiles;
            else if (_commandType == AmazonCommandType.ListFolders)
                Command = CommandListFolders;
            else if (_commandType == AmazonCommandType.DownloadFile)
                Command = CommandDownloadFile;
            else if (_commandType == AmazonCommandType.DownloadFolder)
                Command = CommandDownloadFolder;
            else if (_commandType == AmazonCommandType.UploadFile)
                Command = CommandUploadFile;
            else if (_commandType == AmazonCommandType.UploadFolder)
                Command = CommandUploadFolder;
            else if (_commandType == AmazonCommandType.DeleteFile)
                Command = CommandDeleteFile;
            else if (_commandType == AmazonCommandType.CreateFolder)
                Command = CommandCreateFolder;
            else if (_commandType == AmazonCommandType.CopyFolder)
                Command = CommandCopyFolder;
            else if (_commandType == AmazonCommandType.DeleteFolder)
                Command = CommandDeleteFolder;
        }
    }

    /// <summary>
    /// Goes through the CommandType setter, so Command is switched as well.
    /// </summary>
    public void SetCommand(Type commandType)
    {
        CommandType = GetCommandType(commandType);
    }

    /// <summary>
    /// The display name is the description of the enum value mapped from the class.
    /// </summary>
    public string GetCommandDisplayName(Type commandType)
    {
        return GetCommandType(commandType).GetEnumDescription();
    }

    /// <summary>
    /// Reverse mapping from a command class to its enum value, used by SetCommand and
    /// GetCommandDisplayName. The comparison is by exact type, so a subclass or any other type
    /// throws ArgumentException.
    /// </summary>
    public static AmazonCommandType GetCommandType(Type commandType)
    {
        if (commandType == typeof(AmazonCommandListFiles)) return AmazonCommandType.ListFiles;
        if (commandType == typeof(AmazonCommandListFolders)) return AmazonCommandType.ListFolders;
        if (commandType == typeof(AmazonCommandDownloadFile)) return AmazonCommandType.DownloadFile;
        if (commandType == typeof(AmazonCommandDownloadFolder)) return AmazonCommandType.DownloadFolder;
        if (commandType == typeof(AmazonCommandUploadFile)) return AmazonCommandType.UploadFile;
        if (commandType == typeof(AmazonCommandUploadFolder)) return AmazonCommandType.UploadFolder;
        if (commandType == typeof(AmazonCommandDeleteFile)) return AmazonCommandType.DeleteFile;
        if (commandType == typeof(AmazonCommandCreateFolder)) return AmazonCommandType.CreateFolder;
        if (commandType == typeof(AmazonCommandCopyFolder)) return AmazonCommandType.CopyFolder;
        if (commandType == typeof(AmazonCommandDeleteFolder)) return AmazonCommandType.DeleteFolder;
        throw new ArgumentException("Invalid command type.");
    }
}
