/*
 * Configures one workflow step that runs a single SharePoint file, folder or library operation
 * through a data connector. The target library is either the default one or a typified name. The
 * constructor builds one command object per operation, all owned by this action, and the
 * CommandType setter picks which of them Command refers to. Command then drives validation,
 * description, parameter and column collection, saving and documentation. ReadOverride sets
 * CommandType before reading the command configuration, and Clone sets it after replacing the
 * command objects, so Command refers to one of the instance's own objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Holds fifteen command objects, one for each SharePointCommandType value handled in the
    /// CommandType setter, and exposes the selected one through Command.
    /// </summary>
    [DisplayName("SharePoint command")]
    [HelpTopic("sharepointcommand")]
    [MiniHelp("Perform a SharePoint command such as downloading, uploading, or deleting a file.")]
    [ActionCategory("Workflow", "App/Cloud")]
    [UiOwner(CodeOwners.Eugene_Slobodianiuk)]
    [LogicOwner(CodeOwners.Eugene_Slobodianiuk)]
    public class SharePointCommandAction : ActionBase, IActionWithDataConnector<SharePointDataConnector>, IActionWithInitializableColumn, IActionWithPathDependencies, IActionWithCommands
    {
        /// <summary>
        /// Each command is given this action as its owner. Because the command setters are private,
        /// these instances are only replaced inside this class, which Clone does on the copy.
        /// </summary>
        public SharePointCommandAction()
            : base(1, 1)
        {
            this.CommandListFiles = new SharePointCommandListFiles(this);
            this.CommandDownloadFile = new SharePointCommandDownloadFile(this);
            this.CommandDownloadFiles = new SharePointCommandDownloadFiles(this);
            this.CommandDownloadFolder = new SharePointCommandDownloadFolder(this);
            this.CommandUploadFile = new SharePointCommandUploadFile(this);
            this.CommandUploadFiles = new SharePointCommandUploadFiles(this);
            this.CommandUploadFolder = new SharePointCommandUploadFolder(this);
            this.CommandDeleteFile = new SharePointCommandDeleteFile(this);
            this.CommandDeleteFiles = new SharePointCommandDeleteFiles(this);
            this.CommandListFolders = new SharePointCommandListFolders(this);
            this.CommandCreateFolder = new SharePointCommandCreateFolder(this);
            this.CommandRenameFolder = new SharePointCommandRenameFolder(this);
            this.CommandCopyFolder = new SharePointCommandCopyFolder(this);
            this.CommandDeleteFolder = new SharePointCommandDeleteFolder(this);
            this.CommandListLibraries = new SharePointCommandListLibraries(this);
            // Assigned after every command exists because the setter reads the command properties;
            // selecting ListFiles here means Command is not null once construction finishes.
            this.CommandType = SharePointCommandType.ListFiles;
        }


        /// <summary>
        /// The connector the step sends its requests through; SetDataConnectorReference updates
        /// this object in place rather than replacing it.
        /// </summary>
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return this._dataConnectorDefinition; }
            set { this._dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Passes the name and the shared flag straight to the current definition, so it has to run
        /// after any replacement of DataConnectorDefinition, such as the one Clone does.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Only consulted by validation, description and documentation when UseDefaultLibrary is
        /// false, but its parameter and column names are collected in every case.
        /// </summary>
        private TypifiedText _library = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// The typified library name, as a text, column, or expression.
        /// </summary>
        public TypifiedText Library
        {
            get { return this._library; }
            set { this._library = value; }
        }

        /// <summary>
        /// Starts true for a new action, but ReadOverride falls back to false when the saved data
        /// has no UseDefaultLibrary attribute.
        /// </summary>
        private bool _useDefaultLibrary = true;
        /// <summary>
        /// Use the default library instead of a custom one.
        /// </summary>
        public bool UseDefaultLibrary
        {
            get { return this._useDefaultLibrary; }
            set { this._useDefaultLibrary = value; }
        }

        /// <summary>
        /// Normally one of the Command* instances below, chosen by the CommandType setter.
        /// Assigning it directly bypasses CommandType, so DependencyKind, CausesSideEffects and
        /// CollectPathDependencies would then describe a different operation than Command.
        /// </summary>
        private SharePointCommandBase _command;
        /// <summary>
        /// The typified command.
        /// </summary>
        public SharePointCommandBase Command
        {
            get { return this._command; }
            set { this._command = value; }
        }

        private SharePointCommandListFiles _commandListFiles;
        /// <summary>
        /// The List Files command.
        /// </summary>
        public SharePointCommandListFiles CommandListFiles
        {
            get { return this._commandListFiles; }
            private set { this._commandListFiles = value; }
        }

        private SharePointCommandDownloadFile _commandDownloadFile;
        /// <summary>
        /// The Download File command.
        /// </summary>
        public SharePointCommandDownloadFile CommandDownloadFile
        {
            get { return this._commandDownloadFile; }
            private set { this._commandDownloadFile = value; }
        }

        private SharePointCommandDownloadFiles _commandDownloadFiles;
        /// <summary>
        /// The Download Files command.
        /// </summary>
        public SharePointCommandDownloadFiles CommandDownloadFiles
        {
            get { return this._commandDownloadFiles; }
            private set { this._commandDownloadFiles = value; }
        }

        private SharePointCommandDownloadFolder _commandDownloadFolder;
        /// <summary>
        /// The Download Folder command.
        /// </summary>
        public SharePointCommandDownloadFolder CommandDownloadFolder
        {
            get { return this._commandDownloadFolder; }
            private set { this._commandDownloadFolder = value; }
        }

        private SharePointCommandUploadFile _commandUploadFile;
        /// <summary>
        /// The Upload File command.
        /// </summary>
        public SharePointCommandUploadFile CommandUploadFile
        {
            get { return this._commandUploadFile; }
            private set { this._commandUploadFile = value; }
        }

        private SharePointCommandUploadFiles _commandUploadFiles;
        /// <summary>
        /// The Upload Files command.
        /// </summary>
        public SharePointCommandUploadFiles CommandUploadFiles
        {
            get { return this._commandUploadFiles; }
            private set { this._commandUploadFiles = value; }
        }

        private SharePointCommandUploadFolder _commandUploadFolder;
        /// <summary>
        /// The Upload Folder command.
        /// </summary>
        public SharePointCommandUploadFolder CommandUploadFolder
        {
            get { return this._commandUploadFolder; }
            private set { this._commandUploadFolder = value; }
        }

        private SharePointCommandDeleteFile _commandDeleteFile;
        /// <summary>
        /// The Delete File command.
        /// </summary>
        public SharePointCommandDeleteFile CommandDeleteFile
        {
            get { return this._commandDeleteFile; }
            private set { this._commandDeleteFile = value; }
        }

        private SharePointCommandDeleteFiles _commandDeleteFiles;
        /// <summary>
        /// The Delete Files command.
        /// </summary>
        public SharePointCommandDeleteFiles CommandDeleteFiles
        {
            get { return this._commandDeleteFiles; }
            private set { this._commandDeleteFiles = value; }
        }

        private SharePointCommandListFolders _commandListFolders;
        /// <summary>
        /// The List Folders command.
        /// </summary>
        public SharePointCommandListFolders CommandListFolders
        {
            get { return this._commandListFolders; }
            private set { this._commandListFolders = value; }
        }

        private SharePointCommandCreateFolder _commandCreateFolder;
        /// <summary>
        /// The Create Folder command.
        /// </summary>
        public SharePointCommandCreateFolder CommandCreateFolder
        {
            get { return this._commandCreateFolder; }
            private set { this._commandCreateFolder = value; }
        }

        private SharePointCommandRenameFolder _commandRenameFolder;
        /// <summary>
        /// The Rename Folder command.
        /// </summary>
        public SharePointCommandRenameFolder CommandRenameFolder
        {
            get { return this._commandRenameFolder; }
            private set { this._commandRenameFolder = value; }
        }

        private SharePointCommandCopyFolder _commandCopyFolder;
        /// <summary>
        /// The Copy Folder command.
        /// </summary>
        public SharePointCommandCopyFolder CommandCopyFolder
        {
            get { return this._commandCopyFolder; }
            private set { this._commandCopyFolder = value; }
        }

        private SharePointCommandDeleteFolder _commandDeleteFolder;
        /// <summary>
        /// The Delete Folder command.
        /// </summary>
        public SharePointCommandDeleteFolder CommandDeleteFolder
        {
            get { return this._commandDeleteFolder; }
            private set { this._commandDeleteFolder = value; }
        }

        private SharePointCommandListLibraries _commandListLibraries;
        /// <summary>
        /// The List Libraries command.
        /// </summary>
        public SharePointCommandListLibraries CommandListLibraries
        {
            get { return this._commandListLibraries; }
            private set { this._commandListLibraries = value; }
        }

        /// <summary>
        /// Backing value for CommandType; CollectPathDependencies switches on this field directly.
        /// </summary>
        private SharePointCommandType CommandTypeField;
        /// <summary>
        /// The type of the command to perform.
        /// </summary>
        public SharePointCommandType CommandType
        {
            get { return this.CommandTypeField; }
            // Keeps the enum and the active command in step. For example, setting UploadFiles
            // makes Command return CommandUploadFiles together with whatever settings that object
            // already holds. A value the switch does not list stores the enum but leaves Command
            // on the previously selected command.
            set
            {
                this.CommandTypeField = value;
                switch (this.CommandTypeField)
                {
                    case SharePointCommandType.ListFiles:
                        {
                            this.Command = this.CommandListFiles;
                            break;
                        }
                    case SharePointCommandType.DownloadFile:
                        {
                            this.Command = this.CommandDownloadFile;
                            break;
                        }
                    case SharePointCommandType.DownloadFiles:
                        {
                            this.Command = this.CommandDownloadFiles;
                            break;
                        }
                    case SharePointCommandType.DownloadFolder:
                        {
                            this.Command = this.CommandDownloadFolder;
                            break;
                        }
                    case SharePointCommandType.UploadFile:
                        {
                            this.Command = this.CommandUploadFile;
                            break;
                        }
                    case SharePointCommandType.UploadFiles:
                        {
                            this.Command = this.CommandUploadFiles;
                            break;
                        }
                    case SharePointCommandType.UploadFolder:
                        {
                            this.Command = this.CommandUploadFolder;
                            break;
                        }
                    case SharePointCommandType.DeleteFile:
                        {
                            this.Command = this.CommandDeleteFile;
                            break;
                        }
                    case SharePointCommandType.DeleteFiles:
                        {
                            this.Command = this.CommandDeleteFiles;
                            break;
                        }
                    case SharePointCommandType.ListFolders:
                        {
                            this.Command = this.CommandListFolders;
                            break;
                        }
                    case SharePointCommandType.CreateFolder:
                        {
                            this.Command = this.CommandCreateFolder;
                            break;
                        }
                    case SharePointCommandType.RenameFolder:
                        {
                            this.Command = this.CommandRenameFolder;
                            break;
                        }
                    case SharePointCommandType.CopyFolder:
                        {
                            this.Command = this.CommandCopyFolder;
                            break;
                        }
                    case SharePointCommandType.DeleteFolder:
                        {
                            this.Command = this.CommandDeleteFolder;
                            break;
                        }
                    case SharePointCommandType.ListLibraries:
                        {
                            this.Command = this.CommandListLibraries;
                            break;
                        }
                }
            }
        }

        /// <inheritdoc cref="IActionWithPathDependencies.DependencyKind" />
        public DependencyKind DependencyKind
        {
            // Listing and download operations report Inbound and uploads report Outbound. File
            // deletes and the folder create, rename, copy and delete operations report Command.
            get
            {
                switch (this.CommandType)
                {
                    case SharePointCommandType.ListFiles:
                        return DependencyKind.Inbound;
                    case SharePointCommandType.DownloadFile:
                        return DependencyKind.Inbound;
                    case SharePointCommandType.DownloadFiles:
                        return DependencyKind.Inbound;
                    case SharePointCommandType.DownloadFolder:
                        return DependencyKind.Inbound;
                    case SharePointCommandType.UploadFile:
                        return DependencyKind.Outbound;
                    case SharePointCommandType.UploadFiles:
                        return DependencyKind.Outbound;
                    case SharePointCommandType.UploadFolder:
                        return DependencyKind.Outbound;
                    case SharePointCommandType.DeleteFile:
                        return DependencyKind.Command;
                    case SharePointCommandType.DeleteFiles:
                        return DependencyKind.Command;
                    case SharePointCommandType.ListFolders:
                        return DependencyKind.Inbound;
                    case SharePointCommandType.CreateFolder:
                        return DependencyKind.Command;
                    case SharePointCommandType.RenameFolder:
                        return DependencyKind.Command;
                    case SharePointCommandType.CopyFolder:
                        return DependencyKind.Command;
                    case SharePointCommandType.DeleteFolder:
                        return DependencyKind.Command;
                    case SharePointCommandType.ListLibraries:
                        return DependencyKind.Inbound;
                }
                // Reached only for an enum value that none of the cases above handles.
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <inheritdoc cref="IActionWithInitializableColumn.InitializeColumnName(string)" />
        public void InitializeColumnName(string columnName)
        {
            // Fills the file-list column only on the three commands that read one, and only where
            // it is null or empty, so a column already chosen is kept. For example, if
            // DownloadFiles already uses 'Paths', only UploadFiles and DeleteFiles receive
            // columnName.
            if (string.IsNullOrEmpty(this.CommandDownloadFiles.FileListColumnName))
            {
                this.CommandDownloadFiles.FileListColumnName = columnName;
            }
            if (string.IsNullOrEmpty(this.CommandUploadFiles.FileListColumnName))
            {
                this.CommandUploadFiles.FileListColumnName = columnName;
            }
            if (string.IsNullOrEmpty(this.CommandDeleteFiles.FileListColumnName))
            {
                this.CommandDeleteFiles.FileListColumnName = columnName;
            }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Errors from the connector, the active command and, for a custom library, the library
            // name all go into the same collection; inactive commands are not validated.
            this.DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Data connector");
            this.Command.ValidateProperties(res, this.Module.Parameters);
            if (!this.UseDefaultLibrary)
            {
                // Runs only for a custom library, so a default-library step never reports errors
                // from Library even when it holds an invalid value.
                this.Library.ValidateProperties(res, "Library", true, this.Module.Parameters, this.FirstInput);
            }
        }

        public override string Description
        {
            get
            {
                // Returns null while properties are invalid. Otherwise the active command's text
                // gets a library suffix: if the command describes itself as 'List files', the
                // result is 'List files in the default library'. A custom library without a value
                // adds no suffix.
                if (this.ArePropertiesValid)
                {
                    var description = this.Command.GetDescription();
                    if (this.UseDefaultLibrary)
                    {
                        description += " in the default library";
                    }
                    else if (this.Library.HasValue)
                    {
                        // The library text is only appended when HasValue is true; the else-if
                        // means this branch is never reached for the default library.
                        description += " from library " + this.Library.ToString("text", "other text");
                    }
                    return description;
                }
                return null;
            }
        }

        /// <inheritdoc cref="ActionBase.CausesSideEffects" />
        public override bool CausesSideEffects
        {
            get
            {
                // Skipped steps and the three list operations report no side effects; every other
                // operation counts as one, downloads included.
                return !this.IsSkipped && this.CommandType != SharePointCommandType.ListFiles && this.CommandType != SharePointCommandType.ListFolders && this.CommandType != SharePointCommandType.ListLibraries;
            }
        }

        /// <inheritdoc cref="IActionWithPathDependencies.CollectPathDependencies(ParameterCollection)" />
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Only single-file download and upload declare local paths. A download writes to a
            // path combined from the local folder and the remote file path, and an upload reads
            // its local file. Multi-file, folder and all other operations return an empty array.
            switch (this.CommandTypeField)
            {
                case SharePointCommandType.DownloadFile:
                    // The dependency is built from the download command's settings even though it
                    // is called for the action, using this action's first input for any
                    // column-based parts.
                    return new[] { PathInfo.Combined(this.CommandDownloadFile.LocalFolderPath, this.CommandDownloadFile.RemoteFilePath, this.Project, parameters, this.FirstInput, DependencyKind.Write) };

                case SharePointCommandType.UploadFile:
                    return new[] { PathInfo.FromTypifiedPath(this.CommandUploadFile.LocalFilePath, this.Project, parameters, this.FirstInput, false, DependencyKind.Read) };

                default:
                    return [];
            }
        }

        public override void CollectParameterNames()
        {
            // Gathers references from the connector, the library and the active command only, so
            // parameters used by inactive commands are not reported.
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.Library.CollectParameterNames(this.RefParameterNames);
            this.Command.CollectParameterNames(this.RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            this.Library.CollectColumnNames(this.RefColumnNames);
            // The library is included here even when UseDefaultLibrary is true, because only the
            // active command and Library are queried.
            this.Command.CollectColumnNames(this.RefColumnNames);
        }

        public override void ReadOverride(XElement data)
        {
            // CommandType is set before Command.Read, so the stored configuration loads into the
            // selected command and not into the ListFiles command chosen by the constructor.
            this.DataConnectorDefinition.Read(data.Element(SharePointDataConnector.DataConnectorDefinitionName));
            this.Library.Read(data.Element("LibraryName"));
            // A stored library of type None is turned into plain text, the same type a new action
            // starts with.
            if (this.Library.Type == TypifiedTextType.None)
            {
                this.Library.Type = TypifiedTextType.Text;
            }
            this.UseDefaultLibrary = XmlUtil.GetXAttributeBoolValue(data, "UseDefaultLibrary", false);
            // A missing CommandType attribute falls back to ListFiles.
            this.CommandType = XmlUtil.GetXAttributeEnumValue(data, "CommandType", SharePointCommandType.ListFiles);
            this.Command.Read(data.Element("CommandConfiguration"));
        }

        public override XElement Save(string name)
        {
            // Only the active command's configuration is written, under CommandConfiguration; the
            // settings held by the other command objects are not saved.
            var res = base.Save(name);
            res.Add(this.DataConnectorDefinition.Save(SharePointDataConnector.DataConnectorDefinitionName));
            res.Add(this.Library.Save("LibraryName"));
            res.Add(XmlUtil.CreateAttribute("UseDefaultLibrary", this.UseDefaultLibrary));
            res.Add(XmlUtil.CreateAttribute("CommandType", this.CommandType));
            res.Add(this.Command.Save("CommandConfiguration"));
            return res;
        }

        public override ActionBase Clone()
        {
            // Each command is cloned with the copy as its owner, so the cloned commands refer back
            // to the copy and not to this action.
            var copy = this.Clone<SharePointCommandAction>();
            copy.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            copy.Library = this.Library.Clone();
            copy.UseDefaultLibrary = this.UseDefaultLibrary;
            copy.CommandListFiles = (SharePointCommandListFiles)this.CommandListFiles.Clone(copy);
            copy.CommandDownloadFile = (SharePointCommandDownloadFile)this.CommandDownloadFile.Clone(copy);
            copy.CommandDownloadFiles = (SharePointCommandDownloadFiles)this.CommandDownloadFiles.Clone(copy);
            copy.CommandDownloadFolder = (SharePointCommandDownloadFolder)this.CommandDownloadFolder.Clone(copy);
            copy.CommandUploadFile = (SharePointCommandUploadFile)this.CommandUploadFile.Clone(copy);
            copy.CommandUploadFiles = (SharePointCommandUploadFiles)this.CommandUploadFiles.Clone(copy);
            copy.CommandUploadFolder = (SharePointCommandUploadFolder)this.CommandUploadFolder.Clone(copy);
            copy.CommandDeleteFile = (SharePointCommandDeleteFile)this.CommandDeleteFile.Clone(copy);
            copy.CommandDeleteFiles = (SharePointCommandDeleteFiles)this.CommandDeleteFiles.Clone(copy);
            copy.CommandListFolders = (SharePointCommandListFolders)this.CommandListFolders.Clone(copy);
            copy.CommandCreateFolder = (SharePointCommandCreateFolder)this.CommandCreateFolder.Clone(copy);
            copy.CommandRenameFolder = (SharePointCommandRenameFolder)this.CommandRenameFolder.Clone(copy);
            copy.CommandCopyFolder = (SharePointCommandCopyFolder)this.CommandCopyFolder.Clone(copy);
            copy.CommandDeleteFolder = (SharePointCommandDeleteFolder)this.CommandDeleteFolder.Clone(copy);
            copy.CommandListLibraries = (SharePointCommandListLibraries)this.CommandListLibraries.Clone(copy);
            // Assigned last so the setter points the copy's Command at its own freshly cloned
            // command. Setting it earlier would leave Command on whatever object the copy held
            // before the replacements above.
            copy.CommandType = this.CommandType;
            return copy;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Builds the phrase passed to the connector documentation: 'a default library', the
            // quoted library text when a custom name has a value, or otherwise 'a library from a
            // column'.
            var libaryName = this.UseDefaultLibrary
                                 ? "a default library"
                                 : this.Library.HasValue
                                       ? ("library '" + this.Library.ToString("text", "other text") + "'")
                                       : "a library from a column";
            // The connector part is documented first and the active command second, both against
            // the same step.
            this.DataConnectorDefinition.GenerateDocumentation<SharePointDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, "SharePoint", libaryName);
            this.Command.GenerateDocumentation(step, this.Project);
        }

        /// <summary>
        /// Selects the active command by its class; going through GetCommandType and the
        /// CommandType setter keeps Command and the enum in step.
        /// </summary>
        public void SetCommand(Type commandType)
        {
            this.CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
            // The display name is EnumUtil's description of the mapped enum value, so an unknown
            // type throws before any lookup.
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Maps a command class to its enum value by exact type equality, so a subclass of a listed
        /// command is not recognized. Any other type, including null, throws ArgumentException.
        /// </summary>
        public static SharePointCommandType GetCommandType(Type commandType)
        {
            if (commandType == typeof(SharePointCommandListFiles))
            {
                return SharePointCommandType.ListFiles;
            }
            if (commandType == typeof(SharePointCommandDownloadFile))
            {
                return SharePointCommandType.DownloadFile;
            }
            if (commandType == typeof(SharePointCommandDownloadFiles))
            {
                return SharePointCommandType.DownloadFiles;
            }
            if (commandType == typeof(SharePointCommandDownloadFolder))
            {
                return SharePointCommandType.DownloadFolder;
            }
            if (commandType == typeof(SharePointCommandUploadFile))
            {
                return SharePointCommandType.UploadFile;
            }
            if (commandType == typeof(SharePointCommandUploadFiles))
            {
                return SharePointCommandType.UploadFiles;
            }
            if (commandType == typeof(SharePointCommandUploadFolder))
            {
                return SharePointCommandType.UploadFolder;
            }
            if (commandType == typeof(SharePointCommandDeleteFile))
            {
                return SharePointCommandType.DeleteFile;
            }
            if (commandType == typeof(SharePointCommandDeleteFiles))
            {
                return SharePointCommandType.DeleteFiles;
            }
            if (commandType == typeof(SharePointCommandListFolders))
            {
                return SharePointCommandType.ListFolders;
            }
            if (commandType == typeof(SharePointCommandCreateFolder))
            {
                return SharePointCommandType.CreateFolder;
            }
            if (commandType == typeof(SharePointCommandRenameFolder))
            {
                return SharePointCommandType.RenameFolder;
            }
            if (commandType == typeof(SharePointCommandCopyFolder))
            {
                return SharePointCommandType.CopyFolder;
            }
            if (commandType == typeof(SharePointCommandDeleteFolder))
            {
                return SharePointCommandType.DeleteFolder;
            }
            if (commandType == typeof(SharePointCommandListLibraries))
            {
                return SharePointCommandType.ListLibraries;
            }
            throw new ArgumentException("Unknown command type");
        }
    }
}
