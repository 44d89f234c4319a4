/*
 * Configures a single Google Drive operation for a workflow step. It keeps one object for each of
 * the fourteen command kinds, all created in the constructor and bound to this action, and the
 * CommandType setter picks which of them becomes the active Command. Validation, description,
 * parameter and column collection, documentation and XML writing go to the active command together
 * with the data connector definition. ReadOverride sets CommandType before reading the "Command"
 * element, so the saved settings load into the command that matches the saved kind. Clone copies
 * every command object, not only the active one, and sets CommandType last so that Command points
 * at the clone's own copy.
 */
using System;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Google Drive command"), HelpTopic("googledrivecommand"), MiniHelp("Perform a Google Drive command.")]
    [ActionCategory("Workflow", "App/Cloud")]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    [Capabilities.SystemAttribute(Capabilities.SystemAttributeMode.Exclude, Capabilities.KnownSystem.GoogleSheets)]
    public class GoogleDriveCommandAction : ActionBase, IActionWithDataConnector<GoogleDriveDataConnector>, IActionWithInitializableColumn, IActionWithPathDependencies, IActionWithCommands
    {
        /// <summary>
        /// Backing field for CommandType, read directly by CollectPathDependencies.
        /// </summary>
        GoogleDriveCommandType _commandType;

        /// <summary>
        /// The command that is currently active. The CommandType setter points it at one of the
        /// per-kind objects below, and every delegating member uses whatever it holds.
        /// </summary>
        public GoogleDriveCommandBase Command { get; set; } = null!;

        public GoogleDriveCommandType CommandType
        {
            get { return _commandType; }
            // The field is stored first, then the switch repoints Command. An enum value not
            // listed in the switch updates _commandType but leaves Command on the previous object.
            set
            {
                _commandType = value;

                switch (_commandType)
                {
                    case GoogleDriveCommandType.ListFiles:
                        Command = CommandListFiles;
                        break;

                    case GoogleDriveCommandType.DownloadFile:
                        Command = CommandDownloadFile;
                        break;
                    case GoogleDriveCommandType.DownloadFiles:
                        Command = CommandDownloadFiles;
                        break;
                    case GoogleDriveCommandType.DownloadFolder:
                        Command = CommandDownloadFolder;
                        break;

                    case GoogleDriveCommandType.UploadFile:
                        Command = CommandUploadFile;
                        break;
                    case GoogleDriveCommandType.UploadFiles:
                        Command = CommandUploadFiles;
                        break;
                    case GoogleDriveCommandType.UploadFolder:
                        Command = CommandUploadFolder;
                        break;

                    case GoogleDriveCommandType.DeleteFile:
                        Command = CommandDeleteFile;
                        break;
                    case GoogleDriveCommandType.DeleteFiles:
                        Command = CommandDeleteFiles;
                        break;

                    case GoogleDriveCommandType.ListFolders:
                        Command = CommandListFolders;
                        break;
                    case GoogleDriveCommandType.CreateFolder:
                        Command = CommandCreateFolder;
                        break;
                    case GoogleDriveCommandType.RenameFolder:
                        Command = CommandRenameFolder;
                        break;
                    case GoogleDriveCommandType.CopyFolder:
                        Command = CommandCopyFolder;
                        break;
                    case GoogleDriveCommandType.DeleteFolder:
                        Command = CommandDeleteFolder;
                        break;
                }
            }
        }

        /// <summary>
        /// Created non-null, so validation and saving can run before any data connector reference
        /// is set.
        /// </summary>
        DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Passes the name and shared flag on to the definition, which records which data connector
        /// this action refers to.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// One object per command kind, with private setters so only the constructor and Clone
        /// replace them. Each object keeps its own settings when the kind changes, so switching
        /// from DownloadFile to ListFiles and back restores the earlier download settings.
        /// </summary>
        public GoogleDriveCommandListFiles CommandListFiles { get; private set; } = null!;

        public GoogleDriveCommandDownloadFile CommandDownloadFile { get; private set; } = null!;

        public GoogleDriveCommandDownloadFiles CommandDownloadFiles { get; private set; } = null!;

        public GoogleDriveCommandDownloadFolder CommandDownloadFolder { get; private set; } = null!;

        public GoogleDriveCommandUploadFile CommandUploadFile { get; private set; } = null!;

        public GoogleDriveCommandUploadFiles CommandUploadFiles { get; private set; } = null!;

        public GoogleDriveCommandUploadFolder CommandUploadFolder { get; private set; } = null!;

        public GoogleDriveCommandDeleteFile CommandDeleteFile { get; private set; } = null!;

        public GoogleDriveCommandDeleteFiles CommandDeleteFiles { get; private set; } = null!;

        public GoogleDriveCommandListFolders CommandListFolders { get; private set; } = null!;

        public GoogleDriveCommandCreateFolder CommandCreateFolder { get; private set; } = null!;

        public GoogleDriveCommandRenameFolder CommandRenameFolder { get; private set; } = null!;

        public GoogleDriveCommandCopyFolder CommandCopyFolder { get; private set; } = null!;

        public GoogleDriveCommandDeleteFolder CommandDeleteFolder { get; private set; } = null!;

        /// <summary>
        /// Each command is constructed with this action as its owner.
        /// </summary>
        public GoogleDriveCommandAction() : base(1, 1)
        {
            CommandListFiles = new GoogleDriveCommandListFiles(this);
            CommandDownloadFile = new GoogleDriveCommandDownloadFile(this);
            CommandDownloadFiles = new GoogleDriveCommandDownloadFiles(this);
            CommandDownloadFolder = new GoogleDriveCommandDownloadFolder(this);
            CommandUploadFile = new GoogleDriveCommandUploadFile(this);
            CommandUploadFiles = new GoogleDriveCommandUploadFiles(this);
            CommandUploadFolder = new GoogleDriveCommandUploadFolder(this);
            CommandDeleteFile = new GoogleDriveCommandDeleteFile(this);
            CommandDeleteFiles = new GoogleDriveCommandDeleteFiles(this);
            CommandListFolders = new GoogleDriveCommandListFolders(this);
            CommandCreateFolder = new GoogleDriveCommandCreateFolder(this);
            CommandRenameFolder = new GoogleDriveCommandRenameFolder(this);
            CommandCopyFolder = new GoogleDriveCommandCopyFolder(this);
            CommandDeleteFolder = new GoogleDriveCommandDeleteFolder(this);

            // This must come after the fourteen objects exist, because the setter copies one of
            // them into Command. Setting it earlier would make Command null.
            CommandType = GoogleDriveCommandType.ListFiles;
        }

        /// <summary>
        /// Maps each command kind to how it moves data. The list and download kinds are Inbound,
        /// the upload kinds are Outbound, and the delete, create, rename and copy kinds are
        /// Command. For example, UploadFiles yields Outbound. A kind missing from the switch throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get
            {
                switch (CommandType)
                {
                    case GoogleDriveCommandType.ListFiles:
                        return DependencyKind.Inbound;
                    case GoogleDriveCommandType.DownloadFile:
                        return DependencyKind.Inbound;
                    case GoogleDriveCommandType.DownloadFiles:
                        return DependencyKind.Inbound;
                    case GoogleDriveCommandType.DownloadFolder:
                        return DependencyKind.Inbound;
                    case GoogleDriveCommandType.UploadFile:
                        return DependencyKind.Outbound;
                    case GoogleDriveCommandType.UploadFiles:
                        return DependencyKind.Outbound;
                    case GoogleDriveCommandType.UploadFolder:
                        return DependencyKind.Outbound;
                    case GoogleDriveCommandType.DeleteFile:
                        return DependencyKind.Command;
                    case GoogleDriveCommandType.DeleteFiles:
                        return DependencyKind.Command;
                    case GoogleDriveCommandType.ListFolders:
                        return DependencyKind.Inbound;
                    case GoogleDriveCommandType.CreateFolder:
                        return DependencyKind.Command;
                    case GoogleDriveCommandType.RenameFolder:
                        return DependencyKind.Command;
                    case GoogleDriveCommandType.CopyFolder:
                        return DependencyKind.Command;
                    case GoogleDriveCommandType.DeleteFolder:
                        return DependencyKind.Command;
                }

                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Fills the file-list column only on the three multi-file commands, and only where that
        /// column is null or empty. A name the user already chose is kept. For example, with
        /// DownloadFiles set to "Files" and the other two empty, calling this with "Path" sets
        /// UploadFiles and DeleteFiles to "Path" and leaves DownloadFiles as it is.
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(CommandDownloadFiles.FileListColumnName)) { CommandDownloadFiles.FileListColumnName = columnName; }
            if (string.IsNullOrEmpty(CommandUploadFiles.FileListColumnName)) { CommandUploadFiles.FileListColumnName = columnName; }
            if (string.IsNullOrEmpty(CommandDeleteFiles.FileListColumnName)) { CommandDeleteFiles.FileListColumnName = columnName; }
        }

        /// <summary>
        /// Validates the connector definition first, then the active command, against the module's
        /// parameters. The other thirteen commands are not validated. Module is assumed to be set
        /// here.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module!.Parameters, nameof(DataConnectorDefinition));
            Command.ValidateProperties(res, Module!.Parameters);
        }

        /// <summary>
        /// Returns null while the properties are invalid; otherwise the active command supplies the
        /// text.
        /// </summary>
        public override string? Description
        {
            get
            {
                if (!ArePropertiesValid) { return null; }

                return Command.GetDescription();
            }
        }

        /// <summary>
        /// True for every kind except ListFiles and ListFolders. For example, DownloadFile counts
        /// as a side effect and ListFolders does not.
        /// </summary>
        public override bool CausesSideEffects
        {
            get { return !CommandType.IsOneOf(GoogleDriveCommandType.ListFiles, GoogleDriveCommandType.ListFolders); }
        }

        /// <summary>
        /// Parameter names come from the connector definition and the active command only.
        /// </summary>
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            Command.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Only two kinds report file-system paths. DownloadFile combines its local folder with the
        /// remote file path as a Write dependency, and UploadFile reports its local file path as a
        /// Read dependency. Every other kind returns an empty array. Project and FirstInput are
        /// assumed non-null here.
        /// </summary>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            switch (_commandType)
            {
                case GoogleDriveCommandType.DownloadFile:
                    return new PathInfo[]
                    {
                        PathInfo.Combined(CommandDownloadFile.LocalFolderPath, CommandDownloadFile.RemoteFilePath, Project!, parameters, FirstInput!, DependencyKind.Write)
                    };
                case GoogleDriveCommandType.UploadFile:
                    return new PathInfo[]
                    {
                        PathInfo.FromTypifiedPath(CommandUploadFile.LocalFilePath, Project!, parameters, FirstInput!, false, DependencyKind.Read)
                    };
            }

            return new PathInfo[0];
        }

        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// The order matters: CommandType has to be assigned before Command.Read, so the "Command"
        /// element loads into the object that matches the saved kind. Reversing the two lines would
        /// load it into whichever command was active before.
        /// </summary>
        public override void ReadOverride(System.Xml.Linq.XElement data)
        {
            DataConnectorDefinition.Read(data.Element(nameof(DataConnectorDefinition)));

            // A missing CommandType attribute falls back to ListFiles.
            CommandType = data.GetXAttributeEnumValue<GoogleDriveCommandType>("CommandType", GoogleDriveCommandType.ListFiles);

            Command.Read(data.Element("Command"));
        }

        /// <summary>
        /// Only the active command is written, so the settings of the other thirteen commands are
        /// not saved.
        /// </summary>
        public override System.Xml.Linq.XElement Save(string name)
        {
            System.Xml.Linq.XElement actionElement = base.Save(name);

            actionElement.Add(DataConnectorDefinition.Save(nameof(DataConnectorDefinition)));

            actionElement.Add(CommandType.CreateAttribute("CommandType"));

            actionElement.Add(Command.Save("Command"));

            return actionElement;
        }

        /// <summary>
        /// Each command is cloned with the new action as its owner, so its copies do not point back
        /// to this instance.
        /// </summary>
        public override ActionBase Clone()
        {
            GoogleDriveCommandAction action = Clone<GoogleDriveCommandAction>();
            action.DataConnectorDefinition = DataConnectorDefinition.Clone();
            action.CommandListFiles = (GoogleDriveCommandListFiles)CommandListFiles.Clone(action);
            action.CommandDownloadFile = (GoogleDriveCommandDownloadFile)CommandDownloadFile.Clone(action);
            action.CommandDownloadFiles = (GoogleDriveCommandDownloadFiles)CommandDownloadFiles.Clone(action);
            action.CommandDownloadFolder = (GoogleDriveCommandDownloadFolder)CommandDownloadFolder.Clone(action);
            action.CommandUploadFile= (GoogleDriveCommandUploadFile)CommandUploadFile.Clone(action);
            action.CommandUploadFiles= (GoogleDriveCommandUploadFiles)CommandUploadFiles.Clone(action);
            action.CommandUploadFolder = (GoogleDriveCommandUploadFolder)CommandUploadFolder.Clone(action);
            action.CommandDeleteFile = (GoogleDriveCommandDeleteFile)CommandDeleteFile.Clone(action);
            action.CommandDeleteFiles = (GoogleDriveCommandDeleteFiles)CommandDeleteFiles.Clone(action);
            action.CommandListFolders = (GoogleDriveCommandListFolders)CommandListFolders.Clone(action);
            action.CommandCreateFolder = (GoogleDriveCommandCreateFolder)CommandCreateFolder.Clone(action);
            action.CommandRenameFolder = (GoogleDriveCommandRenameFolder)CommandRenameFolder.Clone(action);
            action.CommandCopyFolder = (GoogleDriveCommandCopyFolder)CommandCopyFolder.Clone(action);
            action.CommandDeleteFolder = (GoogleDriveCommandDeleteFolder)CommandDeleteFolder.Clone(action);
            // Assigned after all commands are replaced, so the setter repoints Command at the
            // clone's copy. Otherwise Command would stay on the command object copied from the
            // source action.
            action.CommandType = CommandType;
            return action;
        }

        /// <summary>
        /// Adds the connector description to the step text, then lets the active command add its
        /// own documentation.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            DataConnectorDefinition.GenerateDocumentation<GoogleDriveDataConnector>(step.Description, Project, sharedDataConnectors, Module!.Parameters, "DataConnectorDefinition", "Google Drive Data Connector");
            Command.GenerateDocumentation(step, Project);
        }

        /// <summary>
        /// Selects the active command from a command class; any class not handled by GetCommandType
        /// throws.
        /// </summary>
        public void SetCommand(Type commandType)
        {
            this.CommandType = GetCommandType(commandType);
        }

        /// <summary>
        /// Returns the description of the enum value matching the given command class.
        /// </summary>
        public string GetCommandDisplayName(Type commandType)
        {
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Matches exact types only, so a subclass of a command class is not recognized. Any
        /// unmatched type, including a null one, reaches the ArgumentException.
        /// </summary>
        public static GoogleDriveCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(GoogleDriveCommandListFiles)) { return GoogleDriveCommandType.ListFiles; }

            if (commandType == typeof(GoogleDriveCommandDownloadFile)) { return GoogleDriveCommandType.DownloadFile; }
            if (commandType == typeof(GoogleDriveCommandDownloadFiles)) { return GoogleDriveCommandType.DownloadFiles; }
            if (commandType == typeof(GoogleDriveCommandDownloadFolder)) { return GoogleDriveCommandType.DownloadFolder; }

            if (commandType == typeof(GoogleDriveCommandUploadFile)) { return GoogleDriveCommandType.UploadFile; }
            if (commandType == typeof(GoogleDriveCommandUploadFiles)) { return GoogleDriveCommandType.UploadFiles; }
            if (commandType == typeof(GoogleDriveCommandUploadFolder)) { return GoogleDriveCommandType.UploadFolder; }

            if (commandType == typeof(GoogleDriveCommandDeleteFile)) { return GoogleDriveCommandType.DeleteFile; }
            if (commandType == typeof(GoogleDriveCommandDeleteFiles)) { return GoogleDriveCommandType.DeleteFiles; }

            if (commandType == typeof(GoogleDriveCommandListFolders)) { return GoogleDriveCommandType.ListFolders; }
            if (commandType == typeof(GoogleDriveCommandCreateFolder)) { return GoogleDriveCommandType.CreateFolder; }
            if (commandType == typeof(GoogleDriveCommandRenameFolder)) { return GoogleDriveCommandType.RenameFolder; }
            if (commandType == typeof(GoogleDriveCommandCopyFolder)) { return GoogleDriveCommandType.CopyFolder; }
            if (commandType == typeof(GoogleDriveCommandDeleteFolder)) { return GoogleDriveCommandType.DeleteFolder; }

            throw new ArgumentException("Command type not applicable for Google Drive command");
        }
    }
}
