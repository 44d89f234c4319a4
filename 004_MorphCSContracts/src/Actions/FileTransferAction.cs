/*
 * Defines an action that runs one file operation over an SSH data connector, using SFTP or SCP.
 * The constructor creates one command object of every kind up front, each tied back to this
 * action. The Protocol and CommandType setters both call RefreshCommand, which points Command at
 * the matching instance, and validation, description, name collection, saving and documentation
 * all delegate to that active command. SCP supports only download and upload, and loading stored
 * XML rejects any other SCP command. The command type also decides side effects, the dependency
 * kind and which local paths are reported as dependencies.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;

namespace Morph.CSContracts.Actions
{
    [DisplayName("File transfer")]
    [HelpTopic("filetransfer")]
    [MiniHelp("Download/upload files over SFTP/SCP.")]
    [ActionCategory("Workflow", "External")]
    [SystemAttribute(SystemAttributeMode.Exclude, KnownSystem.Ssh)]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public class FileTransferAction : ActionBase, IActionWithDataConnector<SshDataConnector>, IActionWithCommands
    {
        /// <summary>
        /// Holds either inline connection settings or a reference set through
        /// SetDataConnectorReference.
        /// </summary>
        private DataConnectorDefinition _sshDefinition = new DataConnectorDefinition();

        public FileTransferAction()
            : base(1, 1)
        {
            // Every command instance must exist before CommandType is assigned below, because
            // RefreshCommand reads these properties and would otherwise select null.
            CommandSftpDownload = new FileTransferCommandSftpDownload(this);
            CommandSftpRenameFile = new FileTransferCommandSftpRenameFile(this);
            CommandSftpUpload = new FileTransferCommandSftpUpload(this);
            CommandScpDownload = new FileTransferCommandScpDownload(this);
            CommandScpUpload = new FileTransferCommandScpUpload(this);
            CommandSftpListFiles = new FileTransferCommandSftpListFiles(this);
            CommandSftpListFolders = new FileTransferCommandSftpListFolders(this);
            CommandSftpDeleteFile = new FileTransferCommandSftpDeleteFile(this);
            CommandSftpCreateFolder = new FileTransferCommandSftpCreateFolder(this);
            CommandSftpRenameFolder = new FileTransferCommandSftpRenameFolder(this);
            CommandSftpDeleteFolder = new FileTransferCommandSftpDeleteFolder(this);

            // Assigning through the property runs RefreshCommand, so Command is chosen for
            // Download with whatever protocol value the field holds at this point.
            CommandType = FileTransferCommandType.Download;
        }

        public DataConnectorDefinition DataConnectorDefinition { get => _sshDefinition; set => _sshDefinition = value; }

        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }

        #region Commands

        /// <summary>
        /// These two fields decide which command instance is active; change them only through
        /// Protocol and CommandType so that Command stays in step.
        /// </summary>
        private FileTransferProtocol _protocol;
        private FileTransferCommandType _fileTransferCommandType;

        /// <summary>
        /// Normally set by RefreshCommand to one of the instances below, never to a fresh object.
        /// </summary>
        public FileTransferCommandBase Command { get; set; }
        /// <summary>
        /// These instances live as long as the action, so values entered for one command survive
        /// switching to another command and back.
        /// </summary>
        public FileTransferCommandSftpDownload CommandSftpDownload { get; private set; }
        public FileTransferCommandSftpRenameFile CommandSftpRenameFile { get; private set; }
        public FileTransferCommandSftpUpload CommandSftpUpload { get; private set; }
        public FileTransferCommandScpDownload CommandScpDownload { get; private set; }
        public FileTransferCommandScpUpload CommandScpUpload { get; private set; }
        public FileTransferCommandSftpListFiles CommandSftpListFiles { get; private set; }
        public FileTransferCommandSftpListFolders CommandSftpListFolders { get; private set; }
        public FileTransferCommandSftpDeleteFile CommandSftpDeleteFile { get; private set; }
        public FileTransferCommandSftpCreateFolder CommandSftpCreateFolder { get; private set; }
        public FileTransferCommandSftpRenameFolder CommandSftpRenameFolder { get; private set; }
        public FileTransferCommandSftpDeleteFolder CommandSftpDeleteFolder { get; private set; }

        /// <summary>
        /// Only the active command is validated; the settings of inactive commands are never
        /// checked.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection ec)
        {
            DataConnectorDefinition.ValidateProperties(ec, Module.Parameters, "SSH Connection");
            Command.ValidateProperties(ec, Module.Parameters);
        }

        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                {
                    return null;
                }

                // The text is the active command's description followed by " on " and the
                // connector's description.
                return Command.GetDescription() + " on " + DataConnectorDefinition.Description;
            }
        }

        /// <summary>
        /// Only listing files or folders counts as free of side effects; download and every other
        /// command report side effects.
        /// </summary>
        public override bool CausesSideEffects => _fileTransferCommandType != FileTransferCommandType.ListFiles
            && _fileTransferCommandType != FileTransferCommandType.ListFolders;

        /// <summary>
        /// Upload maps to Outbound; listing and download map to Inbound; file and folder management
        /// maps to Command; any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get
            {
                switch (_fileTransferCommandType)
                {
                    case FileTransferCommandType.Upload:
                        return DependencyKind.Outbound;
                    case FileTransferCommandType.ListFiles:
                    case FileTransferCommandType.ListFolders:
                    case FileTransferCommandType.Download:
                        return DependencyKind.Inbound;
                    case FileTransferCommandType.RenameFile:
                    case FileTransferCommandType.DeleteFile:
                    case FileTransferCommandType.CreateFolder:
                    case FileTransferCommandType.RenameFolder:
                    case FileTransferCommandType.DeleteFolder:
                        return DependencyKind.Command;
                    default
                        : throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <returns>May be null.</returns>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Only upload and download report dependencies; every other command falls through to
            // null. Any protocol other than Sftp uses the SCP instance.
            if (_fileTransferCommandType == FileTransferCommandType.Upload)
            {
                if (_protocol != FileTransferProtocol.Sftp)
                {
                    // An upload reads the local file, so that path is reported with the Read kind.
                    return new[]
                    {
                        PathInfo.FromTypifiedPath(
                            CommandScpUpload.LocalFilePath, Project, parameters, FirstInput, false, DependencyKind.Read)
                    };
                }
                return new[]
                {
                    PathInfo.FromTypifiedPath(
                        CommandSftpUpload.LocalFilePath, Project, parameters, FirstInput, false, DependencyKind.Read)
                };
            }

            if (_fileTransferCommandType == FileTransferCommandType.Download)
            {
                if (_protocol != FileTransferProtocol.Sftp)
                {
                    // A download writes into the local folder, so the folder combined with the
                    // remote file path is reported with the Write kind.
                    return new[]
                    {
                        PathInfo.Combined(CommandScpDownload.LocalFolderPath, CommandScpDownload.RemoteFilePath,
                            Project, parameters, FirstInput, DependencyKind.Write, false)
                    };
                }
                return new[]
                {
                    PathInfo.Combined(CommandSftpDownload.LocalFolderPath, CommandSftpDownload.RemoteFilePath,
                        Project, parameters, FirstInput, DependencyKind.Write, false)
                };
            }

            return null;
        }

        public override void CollectParameterNames()
        {
            // Parameters come from both the connector and the active command, but columns come
            // only from the command.
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            Command.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // Protocol is set first while CommandType still holds its old value; the CommandType
            // setter then refreshes again with both final values, so Command ends up matching the
            // loaded pair. Missing attributes default to Sftp and ListFiles.
            Protocol = data.GetXAttributeEnumValue("protocol", FileTransferProtocol.Sftp);

            DataConnectorDefinition.Read(data.Element("sshConnection"));

            CommandType = data.GetXAttributeEnumValue("commandType", FileTransferCommandType.ListFiles);

            // Loading fails for SCP combined with any command other than download or upload.
            // The message shows the command's enum description.
            if (Protocol != FileTransferProtocol.Sftp &&
                CommandType.IsOneOf(FileTransferCommandType.ListFiles, FileTransferCommandType.ListFolders, FileTransferCommandType.DeleteFile,
                    FileTransferCommandType.RenameFile, FileTransferCommandType.CreateFolder, FileTransferCommandType.RenameFolder, FileTransferCommandType.DeleteFolder))
            {
                throw new Exception("SCP does not support the command '" + CommandType.GetEnumDescription() + "'.");
            }

            // The command element is read only after the check, into the instance that
            // RefreshCommand selected for the loaded protocol and type.
            Command.Read(data.Element("command"));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);

            // Only the active command is saved, so settings held by inactive command instances are
            // not persisted.
            res.Add(
                XmlUtil.CreateAttribute("protocol", Protocol),
                DataConnectorDefinition.Save("sshConnection"),
                XmlUtil.CreateAttribute("commandType", CommandType),
                Command.Save("command"));

            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<FileTransferAction>();

            // Each command is cloned with res as its owner, so the copies refer back to the clone
            // instead of the source.
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();

            res.CommandSftpDownload = (FileTransferCommandSftpDownload)CommandSftpDownload.Clone(res);
            res.CommandSftpRenameFile = (FileTransferCommandSftpRenameFile)CommandSftpRenameFile.Clone(res);
            res.CommandSftpUpload = (FileTransferCommandSftpUpload)CommandSftpUpload.Clone(res);
            res.CommandScpDownload = (FileTransferCommandScpDownload)CommandScpDownload.Clone(res);
            res.CommandScpUpload = (FileTransferCommandScpUpload)CommandScpUpload.Clone(res);
            res.CommandSftpListFiles = (FileTransferCommandSftpListFiles)CommandSftpListFiles.Clone(res);
            res.CommandSftpListFolders = (FileTransferCommandSftpListFolders)CommandSftpListFolders.Clone(res);
            res.CommandSftpDeleteFile = (FileTransferCommandSftpDeleteFile)CommandSftpDeleteFile.Clone(res);
            res.CommandSftpCreateFolder = (FileTransferCommandSftpCreateFolder)CommandSftpCreateFolder.Clone(res);
            res.CommandSftpRenameFolder = (FileTransferCommandSftpRenameFolder)CommandSftpRenameFolder.Clone(res);
            res.CommandSftpDeleteFolder = (FileTransferCommandSftpDeleteFolder)CommandSftpDeleteFolder.Clone(res);

            // The type and protocol are assigned after the command copies exist, so the
            // RefreshCommand calls in the setters point the clone's Command at its own copies.
            res.Protocol = Protocol;
            res.CommandType = CommandType;

            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            Command.GenerateDocumentation(step, sharedDataConnectors);
        }

        public FileTransferProtocol Protocol
        {
            get => _protocol;
            set
            {
                _protocol = value;
                RefreshCommand();
            }
        }

        public FileTransferCommandType CommandType
        {
            get => _fileTransferCommandType;
            set
            {
                _fileTransferCommandType = value;
                RefreshCommand();
            }
        }

        /// <summary>
        /// SFTP maps all nine command types; SCP maps only download and upload. Any other
        /// combination leaves Command on the instance it already had.
        /// </summary>
        private void RefreshCommand()
        {
            if (_protocol == FileTransferProtocol.Sftp)
            {
                switch (_fileTransferCommandType)
                {
                    case FileTransferCommandType.Download: Command = CommandSftpDownload; break;
                    case FileTransferCommandType.RenameFile: Command = CommandSftpRenameFile; break;
                    case FileTransferCommandType.Upload: Command = CommandSftpUpload; break;
                    case FileTransferCommandType.ListFiles: Command = CommandSftpListFiles; break;
                    case FileTransferCommandType.ListFolders: Command = CommandSftpListFolders; break;
                    case FileTransferCommandType.DeleteFile: Command = CommandSftpDeleteFile; break;
                    case FileTransferCommandType.CreateFolder: Command = CommandSftpCreateFolder; break;
                    case FileTransferCommandType.RenameFolder: Command = CommandSftpRenameFolder; break;
                    case FileTransferCommandType.DeleteFolder: Command = CommandSftpDeleteFolder; break;
                }
            }
            else if (_protocol == FileTransferProtocol.Scp)
            {
                switch (_fileTransferCommandType)
                {
                    case FileTransferCommandType.Download: Command = CommandScpDownload; break;
                    case FileTransferCommandType.Upload: Command = CommandScpUpload; break;
                }
            }
        }

        /// <summary>
        /// Only the command type changes; both the SFTP and SCP download classes map to Download,
        /// so the protocol is kept and RefreshCommand picks that protocol's instance.
        /// </summary>
        public void SetCommand(Type commandType)
        {
            CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
            return GetCommandType(commandType).GetEnumDescription();
        }

        /// <summary>
        /// Maps a command class to its enum value, ignoring protocol, so the SFTP and SCP classes
        /// for the same operation give the same value; unknown types throw ArgumentException.
        /// </summary>
        public static FileTransferCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(FileTransferCommandSftpDownload) || commandType == typeof(FileTransferCommandScpDownload))
            {
                return FileTransferCommandType.Download;
            }
            if (commandType == typeof(FileTransferCommandSftpUpload) || commandType == typeof(FileTransferCommandScpUpload))
            {
                return FileTransferCommandType.Upload;
            }
            if (commandType == typeof(FileTransferCommandSftpRenameFile))
            {
                return FileTransferCommandType.RenameFile;
            }
            if (commandType == typeof(FileTransferCommandSftpListFiles))
            {
                return FileTransferCommandType.ListFiles;
            }
            if (commandType == typeof(FileTransferCommandSftpListFolders))
            {
                return FileTransferCommandType.ListFolders;
            }
            if (commandType == typeof(FileTransferCommandSftpDeleteFile))
            {
                return FileTransferCommandType.DeleteFile;
            }
            if (commandType == typeof(FileTransferCommandSftpCreateFolder))
            {
                return FileTransferCommandType.CreateFolder;
            }
            if (commandType == typeof(FileTransferCommandSftpRenameFolder))
            {
                return FileTransferCommandType.RenameFolder;
            }
            if (commandType == typeof(FileTransferCommandSftpDeleteFolder))
            {
                return FileTransferCommandType.DeleteFolder;
            }

            throw new ArgumentException("Unknown file transfer command type.");
        }

        #endregion
    }
}
