/*
 * Defines three workflow actions that describe project steps and round-trip them through XML:
 * downloading a file over HTTP or FTP, running one of fourteen Dropbox commands, and choosing
 * between the current table and a second table. Each action follows the same cycle from
 * ActionBase: ReadOverride loads settings, ValidatePropertiesOverride checks them, Description
 * stays null until properties are valid, Save persists, Clone copies and GenerateDocumentation
 * renders a step. The Dropbox action keeps one instance of every command class alive at once and
 * points Command at the one selected by CommandType, so switching type keeps each command's own
 * settings in memory. Path, column and parameter collectors report what each action reads or
 * writes.
 */
namespace Morph.CSContracts.Actions
{
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using System;

    /// <summary>
    /// Downloads from a URL expression into a local path, optionally with credentials; passes (1,
    /// 1) to the base constructor like the Dropbox action, while EitherTableAction passes (2, 1)
    /// and fills a second input.
    /// </summary>
    [HelpTopic("downloadfile"), MiniHelp("Download a file from the internet over HTTP or FTP and save it."), LogicOwner(CodeOwners.Andrew_Wellazo), DisplayName("Download file"), ActionCategory("Workflow", "External"), ActionCapability(ActionCapability.DownloadFile), SystemAttribute(new KnownSystem[] { KnownSystem.FtpFtps })]
    public class DownloadFileAction : ActionBase, IActionWithPathDependencies
    {
        private bool useCredentials;
        // Starts as a constant-type expression; GenerateDocumentation checks Type against Constant
        // to decide how the URL is shown.
        private TypifiedExpression url = new TypifiedExpression(TypifiedExpressionType.Constant);
        // Local destination path; it is the only path this action reports as a dependency, and it
        // is reported as a write.
        private TypifiedPath fileName = new TypifiedPath();
        // Both credential strings start empty and are only read from or written to XML while
        // useCredentials is true.
        private string userName = string.Empty;
        private string password = string.Empty;
        // Same default that ReadOverride falls back to when the FileExistsOptionExt attribute is
        // absent.
        private FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        public DownloadFileAction() : base(1, 1)
        {
        }

        public TypifiedExpression Url
        {
            get => 
                this.url;
            set => 
                this.url = value;
        }

        public TypifiedPath FileName
        {
            get => 
                this.fileName;
            set => 
                this.fileName = value;
        }

        public bool UseCredentials
        {
            get => 
                this.useCredentials;
            set => 
                this.useCredentials = value;
        }

        public string UserName
        {
            get => 
                this.userName;
            set => 
                this.userName = value;
        }

        public string Password
        {
            get => 
                this.password;
            set => 
                this.password = value;
        }

        public FileExistsOptionWithRename FileExistsOption
        {
            get => 
                this.fileExistsOption;
            set => 
                this.fileExistsOption = value;
        }

        protected override void ValidatePropertiesOverride(Morph.CSContracts.Errors.ErrorCollection res)
        {
            // Both checks report into the same collection under their property names, so errors
            // point at the property that failed; only the FileName check is given the project,
            // module parameters and first input.
            this.Url.ValidateProperties(res, "Url", true, null);
            this.FileName.ValidateProperties(res, "FileName", true, base.Project, base.Module.Parameters, base.FirstInput, true);
        }

        public override string Description
        {
            get
            {
                // Example: if FileName renders as "C:\in\a.csv", this yields "Download a file into
                // C:\in\a.csv"; while properties are invalid it yields null instead of a partial
                // text.
                return (!base.ArePropertiesValid ? null : ("Download a file into " + this.FileName.ToString(true, "File name")));
            }
        }

        // Constant true: every run writes a local file.
        public override bool CausesSideEffects =>
            true;

        // Reports only the local target as a Write dependency; the URL is not a local path and is
        // not listed.
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters) => 
            new PathInfo[] { PathInfo.FromTypifiedPath(this.FileName, this.Project, parameters, base.FirstInput, false, DependencyKind.Write) };

        public override void CollectColumnNames()
        {
            // URL and file name may both reference columns; each appends to the shared
            // RefColumnNames collection rather than replacing it.
            this.Url.CollectColumnNames(this.RefColumnNames);
            this.FileName.CollectColumnNames(this.RefColumnNames);
        }

        public override void CollectParameterNames()
        {
            this.Url.CollectParameterNames(this.RefParameterNames);
            this.FileName.CollectParameterNames(this.RefParameterNames);
        }

        public override void ReadOverride(System.Xml.Linq.XElement data)
        {
            // Element and attribute names must match those written by Save; note the option is
            // stored under "FileExistsOptionExt", not the property name.
            this.Url.Read(data.Element("Url"));
            this.FileName.Read(data.Element("FileName"));
            this.FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "FileExistsOptionExt", FileExistsOptionWithRename.HaltProjectExecution);
            this.UseCredentials = XmlUtil.GetXAttributeBoolValue(data, "UseCredentials", false);
            // Credentials are read only when the flag is set; otherwise UserName and Password keep
            // whatever they held before, such as the empty defaults of a fresh instance.
            if (this.UseCredentials)
            {
                // A missing element falls back to an empty string, which matches Save skipping
                // empty values.
                this.UserName = XmlUtil.GetXElementValue(data, "UserName", "");
                this.Password = XmlUtil.GetXElementValue(data, "Password", "");
            }
        }

        public override System.Xml.Linq.XElement Save(string name)
        {
            System.Xml.Linq.XElement element = base.Save(name);
            // Url and FileName become child elements while the option and flag become attributes,
            // the same split ReadOverride expects.
            element.Add(this.Url.Save("Url"), this.FileName.Save("FileName"), XmlUtil.CreateAttribute("FileExistsOptionExt", this.FileExistsOption), XmlUtil.CreateAttribute("UseCredentials", this.UseCredentials));
            if (this.UseCredentials)
            {
                // Empty values are not written at all; ReadOverride turns a missing element back
                // into an empty string, so an empty user name round-trips unchanged.
                XmlUtil.AddStringElementIfNotEmpty(element, "UserName", this.UserName);
                XmlUtil.AddStringElementIfNotEmpty(element, "Password", this.Password);
            }
            return element;
        }

        public override ActionBase Clone()
        {
            // Url and FileName are cloned so edits on the copy do not reach the original's
            // objects; strings, the flag and the enum are assigned directly because they are
            // immutable values.
            DownloadFileAction action = base.Clone<DownloadFileAction>();
            action.Url = this.Url.Clone();
            action.FileName = this.FileName.Clone();
            action.UseCredentials = this.UseCredentials;
            action.UserName = this.UserName;
            action.Password = this.Password;
            action.FileExistsOption = this.FileExistsOption;
            return action;
        }

        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("Download a file from ", null);
            // The second argument tells the documentation whether the URL is a literal constant or
            // an expression, so each can be shown differently.
            step.Description.AddExpression(this.Url.Value, this.Url.Type == TypifiedExpressionType.Constant);
            step.Description.AddText(" then save it to ", null);
            this.FileName.AddFileToDocumentation(step.Description, "local file");
            if (this.UseCredentials)
            {
                // Only the user name is written into the documentation; the password is never
                // included.
                step.AddParagraph("with access credentials " + this.UserName + ".");
            }
            // Ends with a separate paragraph stating what happens when the target file already
            // exists.
            DocumentationUtil.AddFileExistsOption(step.AddParagraph(), this.FileExistsOption);
        }
    }

    /// <summary>
    /// Runs one Dropbox command chosen by CommandType; all fourteen command objects are created up
    /// front and share this action as owner.
    /// </summary>
    [ActionCategory("Workflow", "App/Cloud"), HelpTopic("dropboxcommand"), MiniHelp("Perform a Dropbox command such as download or upload a file."), UiOwner(CodeOwners.Eugene_Zaltezo), LogicOwner(CodeOwners.Eugene_Zaltezo), DisplayName("Dropbox command")]
    public class DropboxCommandAction : ActionBase, IActionWithDataConnector<DataConnectors.DropboxDataConnector>, IActionWithDataConnector, IActionWithInitializableColumn, IActionWithPathDependencies, IActionWithCommands
    {
        private DropboxCommandType commandType;
        /// <summary>
        /// Connection settings, read from and saved to the "DataConnector" element.
        /// </summary>
        private DataConnectors.DataConnectorDefinition dataConnectorDefinition = new DataConnectors.DataConnectorDefinition();
        /// <summary>
        /// The active command; after construction it always refers to one of the fields below,
        /// because the constructor sets CommandType.
        /// </summary>
        private Commands.DropboxCommandBase command;
        /// <summary>
        /// One field per command class; each keeps its settings while another command is active.
        /// </summary>
        private Commands.DropboxCommandListFiles commandListFiles;
        private Commands.DropboxCommandDownloadFile commandDownloadFile;
        private Commands.DropboxCommandDownloadFiles commandDownloadFiles;
        private Commands.DropboxCommandDownloadFolder commandDownloadFolder;
        private Commands.DropboxCommandUploadFile commandUploadFile;
        private Commands.DropboxCommandUploadFiles commandUploadFiles;
        private Commands.DropboxCommandUploadFolder commandUploadFolder;
        private Commands.DropboxCommandDeleteFile commandDeleteFile;
        private Commands.DropboxCommandDeleteFiles commandDeleteFiles;
        private Commands.DropboxCommandCreateFolder commandCreateFolder;
        private Commands.DropboxCommandRenameFolder commandRenameFolder;
        private Commands.DropboxCommandCopyFolder commandCopyFolder;
        private Commands.DropboxCommandDeleteFolder commandDeleteFolder;
        private Commands.DropboxCommandListFolders commandListFolders;

        public DropboxCommandAction() : base(1, 1)
        {
            // Each command gets this action as its owner; the private AssignCommand overloads
            // route each object to its field by its compile-time type.
            this.AssignCommand(new Commands.DropboxCommandListFiles(this));
            this.AssignCommand(new Commands.DropboxCommandDownloadFile(this));
            this.AssignCommand(new Commands.DropboxCommandDownloadFiles(this));
            this.AssignCommand(new Commands.DropboxCommandDownloadFolder(this));
            this.AssignCommand(new Commands.DropboxCommandUploadFile(this));
            this.AssignCommand(new Commands.DropboxCommandUploadFiles(this));
            this.AssignCommand(new Commands.DropboxCommandUploadFolder(this));
            this.AssignCommand(new Commands.DropboxCommandDeleteFile(this));
            this.AssignCommand(new Commands.DropboxCommandDeleteFiles(this));
            this.AssignCommand(new Commands.DropboxCommandCreateFolder(this));
            this.AssignCommand(new Commands.DropboxCommandRenameFolder(this));
            this.AssignCommand(new Commands.DropboxCommandCopyFolder(this));
            this.AssignCommand(new Commands.DropboxCommandDeleteFolder(this));
            this.AssignCommand(new Commands.DropboxCommandListFolders(this));
            // Must run after every AssignCommand call: the CommandType setter copies the matching
            // field into Command, and before assignment that field would still be null.
            this.CommandType = DropboxCommandType.ListFiles;
            // Marks a new action as edited from the start, unlike EitherTableAction, which does so
            // only when a second table is set.
            this.IsEdited = true;
        }

        public DataConnectors.DataConnectorDefinition DataConnectorDefinition
        {
            get => 
                this.dataConnectorDefinition;
            set => 
                this.dataConnectorDefinition = value;
        }

        public void SetDataConnectorReference(string name, bool isShared)
        {
            // Name and shared flag are passed straight to the connector definition, which holds
            // the reference.
            this.DataConnectorDefinition.SetReference(name, isShared);
        }

        public Commands.DropboxCommandBase Command
        {
            get => 
                this.command;
            // Setting Command directly leaves commandType unchanged; the CommandType setter is the
            // path that keeps both in step.
            set => 
                this.command = value;
        }

        public Commands.DropboxCommandListFiles CommandListFiles =>
            this.commandListFiles;

        /// <summary>
        /// Private overloads picked by parameter type; Clone casts each cloned command so the call
        /// resolves to the right field.
        /// </summary>
        private void AssignCommand(Commands.DropboxCommandListFiles value)
        {
            this.commandListFiles = value;
        }

        public Commands.DropboxCommandDownloadFile CommandDownloadFile =>
            this.commandDownloadFile;

        private void AssignCommand(Commands.DropboxCommandDownloadFile value)
        {
            this.commandDownloadFile = value;
        }

        public Commands.DropboxCommandDownloadFiles CommandDownloadFiles =>
            this.commandDownloadFiles;

        private void AssignCommand(Commands.DropboxCommandDownloadFiles value)
        {
            this.commandDownloadFiles = value;
        }

        public Commands.DropboxCommandDownloadFolder CommandDownloadFolder =>
            this.commandDownloadFolder;

        private void AssignCommand(Commands.DropboxCommandDownloadFolder value)
        {
            this.commandDownloadFolder = value;
        }

        public Commands.DropboxCommandUploadFile CommandUploadFile =>
            this.commandUploadFile;

        private void AssignCommand(Commands.DropboxCommandUploadFile value)
        {
            this.commandUploadFile = value;
        }

        public Commands.DropboxCommandUploadFiles CommandUploadFiles =>
            this.commandUploadFiles;

        private void AssignCommand(Commands.DropboxCommandUploadFiles value)
        {
            this.commandUploadFiles = value;
        }

        public Commands.DropboxCommandUploadFolder CommandUploadFolder =>
            this.commandUploadFolder;

        private void AssignCommand(Commands.DropboxCommandUploadFolder value)
        {
            this.commandUploadFolder = value;
        }

        public Commands.DropboxCommandDeleteFile CommandDeleteFile =>
            this.commandDeleteFile;

        private void AssignCommand(Commands.DropboxCommandDeleteFile value)
        {
            this.commandDeleteFile = value;
        }

        public Commands.DropboxCommandDeleteFiles CommandDeleteFiles =>
            this.commandDeleteFiles;

        private void AssignCommand(Commands.DropboxCommandDeleteFiles value)
        {
            this.commandDeleteFiles = value;
        }

        public Commands.DropboxCommandCreateFolder CommandCreateFolder =>
            this.commandCreateFolder;

        private void AssignCommand(Commands.DropboxCommandCreateFolder value)
        {
            this.commandCreateFolder = value;
        }

        public Commands.DropboxCommandRenameFolder CommandRenameFolder =>
            this.commandRenameFolder;

        private void AssignCommand(Commands.DropboxCommandRenameFolder value)
        {
            this.commandRenameFolder = value;
        }

        public Commands.DropboxCommandCopyFolder CommandCopyFolder =>
            this.commandCopyFolder;

        private void AssignCommand(Commands.DropboxCommandCopyFolder value)
        {
            this.commandCopyFolder = value;
        }

        public Commands.DropboxCommandDeleteFolder CommandDeleteFolder =>
            this.commandDeleteFolder;

        private void AssignCommand(Commands.DropboxCommandDeleteFolder value)
        {
            this.commandDeleteFolder = value;
        }

        public Commands.DropboxCommandListFolders CommandListFolders =>
            this.commandListFolders;

        private void AssignCommand(Commands.DropboxCommandListFolders value)
        {
            this.commandListFolders = value;
        }

        /// <summary>
        /// Classifies the active command: downloads and both listings are Inbound, uploads
        /// Outbound, and deletes, folder creation, renaming and copying are Command. Example:
        /// UploadFolder gives Outbound.
        /// </summary>
        public DependencyKind DependencyKind
        {
            get
            {
                switch (this.CommandType)
                {
                    case DropboxCommandType.ListFiles:
                    case DropboxCommandType.DownloadFile:
                    case DropboxCommandType.DownloadFiles:
                    case DropboxCommandType.DownloadFolder:
                        return DependencyKind.Inbound;

                    case DropboxCommandType.UploadFile:
                    case DropboxCommandType.UploadFiles:
                    case DropboxCommandType.UploadFolder:
                        return DependencyKind.Outbound;

                    case DropboxCommandType.DeleteFile:
                    case DropboxCommandType.DeleteFiles:
                    case DropboxCommandType.CreateFolder:
                    case DropboxCommandType.RenameFolder:
                    case DropboxCommandType.CopyFolder:
                    case DropboxCommandType.DeleteFolder:
                        return DependencyKind.Command;

                    case DropboxCommandType.ListFolders:
                        return DependencyKind.Inbound;
                }
                // Reached only for a value outside the fourteen listed cases, for example an
                // integer cast to DropboxCommandType.
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Fills the file-list column of the three multi-file commands only where none is set yet.
        /// Example: DownloadFiles has "Files" and the others are empty; calling with "Path" leaves
        /// DownloadFiles at "Files" and gives the other two "Path".
        /// </summary>
        public void InitializeColumnName(string columnName)
        {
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

        protected override void ValidatePropertiesOverride(Morph.CSContracts.Errors.ErrorCollection res)
        {
            // The connector is validated under "DataConnector", then only the active command;
            // settings of inactive commands are not checked.
            this.DataConnectorDefinition.ValidateProperties(res, base.Module.Parameters, "DataConnector");
            this.Command.ValidateProperties(res, this.Module.Parameters);
        }

        public override string Description
        {
            get
            {
                string description;
                if (base.ArePropertiesValid)
                {
                    // Text comes from the active command, so it changes with CommandType.
                    description = this.Command.GetDescription();
                }
                else
                {
                    description = null;
                }
                return description;
            }
        }

        /// <summary>
        /// Only ListFiles and ListFolders are treated as side-effect free; every other command,
        /// including downloads, returns true.
        /// </summary>
        public override bool CausesSideEffects =>
            !HelperUtil.IsOneOf(this.CommandType, new object[] { DropboxCommandType.ListFiles, DropboxCommandType.ListFolders });

        public override void CollectParameterNames()
        {
            // Parameter names come from the connector and from the active command only.
            this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            this.Command.CollectParameterNames(this.RefParameterNames);
        }

        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Switches on the field directly; only single-file download and upload yield a path,
            // every other command returns an empty array.
            switch (this.commandType)
            {
                case DropboxCommandType.DownloadFile:
                    // The written file is described by combining the local folder with the remote
                    // file path, reported as a Write.
                    return new PathInfo[] { PathInfo.Combined(this.CommandDownloadFile.LocalFolderPath, this.CommandDownloadFile.RemoteFilePath, base.Project, parameters, base.FirstInput, DependencyKind.Write, false) };

                case DropboxCommandType.UploadFile:
                    // Upload reads the local file, so it is reported as a Read dependency.
                    return new PathInfo[] { PathInfo.FromTypifiedPath(this.CommandUploadFile.LocalFilePath, base.Project, parameters, base.FirstInput, false, DependencyKind.Read) };
            }
            return Array.Empty<PathInfo>();
        }

        public override void CollectColumnNames()
        {
            // Only the active command contributes column names.
            this.Command.CollectColumnNames(this.RefColumnNames);
        }

        public override void ReadOverride(System.Xml.Linq.XElement data)
        {
            this.DataConnectorDefinition.Read(data.Element("DataConnector"));
            // CommandType must be set before Command.Read: the setter switches Command to the
            // matching object, so the "Command" element is read into the right command. A missing
            // attribute gives ListFiles.
            this.CommandType = XmlUtil.GetXAttributeEnumValue<DropboxCommandType>(data, "DropboxCommandType", DropboxCommandType.ListFiles);
            // Only one Command element is stored, so commands other than the active one keep their
            // constructor defaults after loading.
            this.Command.Read(data.Element("Command"));
        }

        public override System.Xml.Linq.XElement Save(string name)
        {
            System.Xml.Linq.XElement element = base.Save(name);
            // Writes the connector, then the command type as an attribute, then only the active
            // command, the same pieces ReadOverride reads back.
            element.Add(this.DataConnectorDefinition.Save("DataConnector"));
            element.Add(XmlUtil.CreateAttribute("DropboxCommandType", this.CommandType));
            element.Add(this.Command.Save("Command"));
            return element;
        }

        public override ActionBase Clone()
        {
            // Each command is cloned with the new action as its owner, so the copies refer to the
            // copy rather than to this action.
            DropboxCommandAction action = base.Clone<DropboxCommandAction>();
            action.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            action.AssignCommand((Commands.DropboxCommandListFiles) this.CommandListFiles.Clone(action));
            action.AssignCommand((Commands.DropboxCommandDownloadFile) this.CommandDownloadFile.Clone(action));
            action.AssignCommand((Commands.DropboxCommandDownloadFiles) this.CommandDownloadFiles.Clone(action));
            action.AssignCommand((Commands.DropboxCommandDownloadFolder) this.CommandDownloadFolder.Clone(action));
            action.AssignCommand((Commands.DropboxCommandUploadFile) this.CommandUploadFile.Clone(action));
            action.AssignCommand((Commands.DropboxCommandUploadFiles) this.CommandUploadFiles.Clone(action));
            action.AssignCommand((Commands.DropboxCommandUploadFolder) this.CommandUploadFolder.Clone(action));
            action.AssignCommand((Commands.DropboxCommandDeleteFile) this.CommandDeleteFile.Clone(action));
            action.AssignCommand((Commands.DropboxCommandDeleteFiles) this.CommandDeleteFiles.Clone(action));
            action.AssignCommand((Commands.DropboxCommandCreateFolder) this.CommandCreateFolder.Clone(action));
            action.AssignCommand((Commands.DropboxCommandRenameFolder) this.CommandRenameFolder.Clone(action));
            action.AssignCommand((Commands.DropboxCommandCopyFolder) this.CommandCopyFolder.Clone(action));
            action.AssignCommand((Commands.DropboxCommandDeleteFolder) this.CommandDeleteFolder.Clone(action));
            action.AssignCommand((Commands.DropboxCommandListFolders) this.CommandListFolders.Clone(action));
            // Set after the AssignCommand calls so the copy's Command points at its own cloned
            // command rather than at whatever base.Clone left in that slot.
            action.CommandType = this.CommandType;
            return action;
        }

        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // The whole step text comes from the active command, given the project.
            this.Command.GenerateDocumentation(step, base.Project);
        }

        public DropboxCommandType CommandType
        {
            get => 
                this.commandType;
            // Stores the type and swaps Command to the matching field; a value outside the listed
            // cases stores the type but leaves Command unchanged.
            set
            {
                this.commandType = value;
                switch (this.commandType)
                {
                    case DropboxCommandType.ListFiles:
                        this.Command = this.CommandListFiles;
                        break;

                    case DropboxCommandType.DownloadFile:
                        this.Command = this.CommandDownloadFile;
                        break;

                    case DropboxCommandType.DownloadFiles:
                        this.Command = this.CommandDownloadFiles;
                        break;

                    case DropboxCommandType.DownloadFolder:
                        this.Command = this.CommandDownloadFolder;
                        break;

                    case DropboxCommandType.UploadFile:
                        this.Command = this.CommandUploadFile;
                        break;

                    case DropboxCommandType.UploadFiles:
                        this.Command = this.CommandUploadFiles;
                        break;

                    case DropboxCommandType.UploadFolder:
                        this.Command = this.CommandUploadFolder;
                        break;

                    case DropboxCommandType.DeleteFile:
                        this.Command = this.CommandDeleteFile;
                        break;

                    case DropboxCommandType.DeleteFiles:
                        this.Command = this.CommandDeleteFiles;
                        break;

                    case DropboxCommandType.CreateFolder:
                        this.Command = this.CommandCreateFolder;
                        break;

                    case DropboxCommandType.RenameFolder:
                        this.Command = this.CommandRenameFolder;
                        break;

                    case DropboxCommandType.CopyFolder:
                        this.Command = this.CommandCopyFolder;
                        break;

                    case DropboxCommandType.DeleteFolder:
                        this.Command = this.CommandDeleteFolder;
                        break;

                    case DropboxCommandType.ListFolders:
                        this.Command = this.CommandListFolders;
                        break;
                }
            }
        }

        public void SetCommand(Type commandType)
        {
            // Maps a command class to its enum value and goes through the CommandType setter, so
            // Command follows; an unknown class throws before anything changes.
            this.CommandType = GetCommandType(commandType);
        }

        public string GetCommandDisplayName(Type commandType)
        {
            // The display name is the description attached to the matching enum value.
            return EnumUtil.GetEnumDescription(GetCommandType(commandType));
        }

        /// <summary>
        /// Matches by exact type equality, so a subclass of a command class does not match.
        /// Example: typeof(DropboxCommandUploadFiles) gives UploadFiles.
        /// </summary>
        public static DropboxCommandType GetCommandType(Type commandType)
        {
            DropboxCommandType type;
            if (commandType == typeof(Commands.DropboxCommandListFiles))
            {
                type = DropboxCommandType.ListFiles;
            }
            else if (commandType == typeof(Commands.DropboxCommandDownloadFile))
            {
                type = DropboxCommandType.DownloadFile;
            }
            else if (commandType == typeof(Commands.DropboxCommandDownloadFiles))
            {
                type = DropboxCommandType.DownloadFiles;
            }
            else if (commandType == typeof(Commands.DropboxCommandDownloadFolder))
            {
                type = DropboxCommandType.DownloadFolder;
            }
            else if (commandType == typeof(Commands.DropboxCommandUploadFile))
            {
                type = DropboxCommandType.UploadFile;
            }
            else if (commandType == typeof(Commands.DropboxCommandUploadFiles))
            {
                type = DropboxCommandType.UploadFiles;
            }
            else if (commandType == typeof(Commands.DropboxCommandUploadFolder))
            {
                type = DropboxCommandType.UploadFolder;
            }
            else if (commandType == typeof(Commands.DropboxCommandDeleteFile))
            {
                type = DropboxCommandType.DeleteFile;
            }
            else if (commandType == typeof(Commands.DropboxCommandDeleteFiles))
            {
                type = DropboxCommandType.DeleteFiles;
            }
            else if (commandType == typeof(Commands.DropboxCommandCreateFolder))
            {
                type = DropboxCommandType.CreateFolder;
            }
            else if (commandType == typeof(Commands.DropboxCommandRenameFolder))
            {
                type = DropboxCommandType.RenameFolder;
            }
            else if (commandType == typeof(Commands.DropboxCommandCopyFolder))
            {
                type = DropboxCommandType.CopyFolder;
            }
            else if (commandType == typeof(Commands.DropboxCommandDeleteFolder))
            {
                type = DropboxCommandType.DeleteFolder;
            }
            else
            {
                // Final branch: any type other than DropboxCommandListFolders ends in an
                // ArgumentException.
                if (!(commandType == typeof(Commands.DropboxCommandListFolders)))
                {
                    throw new ArgumentException("Unexpected command type");
                }
                type = DropboxCommandType.ListFolders;
            }
            return type;
        }
    }

    /// <summary>
    /// Joins two tables and passes on one of them, chosen by which one is empty; the second table
    /// comes from OtherTable.
    /// </summary>
    [ActionCapability(ActionCapability.WorkflowJunction), DisplayName("Either table"), HelpTopic("either"), MiniHelp("Between the current table and another table choose the one that is not empty."), ActionCategory("Workflow", "Internal")]
    public class EitherTableAction : ActionBase
    {
        /// <summary>
        /// The linked second table; its setter also wires or clears the second input.
        /// </summary>
        private Table otherTable;
        /// <summary>
        /// Defaults to true; it selects the wording used by Description and GenerateDocumentation.
        /// </summary>
        private bool primaryPriority = true;
        /// <summary>
        /// Name kept for when no table object is linked; TableName falls back to it.
        /// </summary>
        private string tableName = string.Empty;

        /// <summary>
        /// Two inputs and one output, the second input being the other table's output.
        /// </summary>
        public EitherTableAction() : base(2, 1)
        {
        }

        public bool PrimaryPriority
        {
            get => 
                this.primaryPriority;
            set => 
                this.primaryPriority = value;
        }

        public Table OtherTable
        {
            get => 
                this.otherTable;
            set
            {
                // Setting null clears SecondInput; setting a table connects its Output and copies
                // its name into tableName, so the name remains if the table is later unlinked.
                this.otherTable = value;
                if (this.OtherTable == null)
                {
                    base.SecondInput = null;
                }
                else
                {
                    base.SecondInput = this.OtherTable.Output;
                    this.TableName = this.OtherTable.Name;
                }
            }
        }

        public string TableName
        {
            // Prefers the live table's name. Example: a linked table saved as "Orders" and renamed
            // "Sales" reads back as "Sales" even while tableName still holds "Orders".
            get => 
                (this.OtherTable == null) ? this.tableName : this.OtherTable.Name;
            set => 
                this.tableName = value;
        }

        public override Table SecondTable
        {
            // SecondTable and SecondTableName forward the base-class slots to OtherTable and
            // TableName, so setting either goes through the same logic.
            get => 
                this.OtherTable;
            set => 
                this.OtherTable = value;
        }

        public override string SecondTableName
        {
            get => 
                this.TableName;
            set => 
                this.TableName = value;
        }

        /// <summary>
        /// Must match the TableName property name exactly.
        /// </summary>
        public override string SecondTablePropertyName =>
            "TableName";

        public override string SecondTablePropertyDisplayName =>
            "Table name";

        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Reference equality: only a rename of the very table object linked here updates the
            // name, never another table that shares the old name.
            if (ReferenceEquals(table, this.SecondTable))
            {
                this.TableName = newName;
            }
        }

        public override void InitializeProperties(Table table)
        {
            base.InitializeProperties(table);
            // After base initialization, the action counts as edited only if a second table is
            // already linked.
            base.IsEdited = this.SecondTable != null;
        }

        public override string Description
        {
            get
            {
                if (!base.ArePropertiesValid)
                {
                    return null;
                }
                // Example: with PrimaryPriority false and TableName "B", this returns "Chosen from
                // " + ContractsUtil.TableName("B") + " if other table is empty.".
                if (!this.PrimaryPriority)
                {
                    return ("Chosen from " + ContractsUtil.TableName(this.TableName) + " if other table is empty.");
                }
                return ("Chosen from current table if " + ContractsUtil.TableName(this.TableName));
            }
        }

        public override void ReadOverride(System.Xml.Linq.XElement data)
        {
            // Only the priority flag is read here, and a missing attribute gives false, while a
            // new instance starts with true.
            this.PrimaryPriority = XmlUtil.GetXAttributeBoolValue(data, "PrimaryPriority", false);
        }

        public override System.Xml.Linq.XElement Save(string name)
        {
            System.Xml.Linq.XElement element = base.Save(name);
            // Adds only the priority flag to what base.Save writes.
            element.Add(XmlUtil.CreateAttribute("PrimaryPriority", this.PrimaryPriority));
            return element;
        }

        public override ActionBase Clone()
        {
            EitherTableAction action = base.Clone<EitherTableAction>();
            // Only PrimaryPriority is copied in this override; the second-table link is not set
            // here.
            action.PrimaryPriority = this.PrimaryPriority;
            return action;
        }

        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Morph.CSContracts.Documentation.Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // Same choice as Description, with the table name added as a marked table reference.
            if (this.PrimaryPriority)
            {
                step.Description.AddText("Chosen from current table if ", null);
                step.Description.AddTableName(this.TableName, true);
                step.Description.AddText(".", null);
            }
            else
            {
                step.Description.AddText("Chosen from ", null);
                step.Description.AddTableName(this.TableName, true);
                step.Description.AddText(" if the selected table is empty.", null);
            }
        }
    }
}
