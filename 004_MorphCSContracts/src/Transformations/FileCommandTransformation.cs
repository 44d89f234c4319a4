namespace Morph.CSContracts.Transformations
{
    using System.Xml.Linq;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Commands;

    /// <summary>
    /// This type provides a transformation that performs file operations.
    /// </summary>
    [DisplayName("File command")]
    [HelpTopic("filecommand")]
    [ActionCategory("Workflow", new string[] { "External" })]
    [MiniHelp("Perform a file operation such as file copying, moving, deleting, or unzipping.")]
    public class FileCommandTransformation : ActionBase
    {
        #region private fields

        // Starts as the enum's default, which the constructor's setter still switches on because
        // Command is null at that point, so the early return in the setter does not skip the first
        // assignment.
        FileCommandType _commandType;
        private FileCommandBase _command;
        private FileCommandCopyMove _commandCopyMove;
        private FileCommandCopyMoveFiles _commandCopyMoveFiles;
        private FileCommandRename _commandRename;
        private FileCommandRenameFiles _commandRenameFiles;
        private FileCommandDelete _commandDelete;
        private FileCommandDeleteFiles _commandDeleteFiles;
        private FileCommandCreateFolder _commandCreateFolder;
        private FileCommandCleanFolder _commandCleanFolder;
        private FileCommandDeleteFolder _commandDeleteFolder;
        private FileCommandZipFile _commandZipFile;
        private FileCommandZipFolder _commandZipFolder;
        private FileCommandUnzip _commandUnzip;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="FileCommandTransformation"/> class.
        /// </summary>
        public FileCommandTransformation()
            : base(1, 1)
        {
            // All command objects are built up front and kept for the life of the action, so
            // switching CommandType back and forth keeps each command's own settings instead of
            // starting over.
            CommandCopyMove = new FileCommandCopyMove(this);
            CommandCopyMoveFiles = new FileCommandCopyMoveFiles(this);
            CommandRename = new FileCommandRename(this);
            CommandRenameFiles = new FileCommandRenameFiles(this);
            CommandDelete = new FileCommandDelete(this);
            CommandDeleteFiles = new FileCommandDeleteFiles(this);
            CommandCreateFolder = new FileCommandCreateFolder(this);
            CommandCleanFolder = new FileCommandCleanFolder(this);
            CommandDeleteFolder = new FileCommandDeleteFolder(this);
            CommandZipFile = new FileCommandZipFile(this);
            CommandZipFolder = new FileCommandZipFolder(this);
            CommandUnzip = new FileCommandUnzip(this);
            // Must run after every command field is set, since the setter copies one of those
            // fields into Command; if it ran first, Command would be left null.
            CommandType = FileCommandType.CopyMove;
        }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public FileCommandBase Command
        {
            get { return _command; }
            set { _command = value; }
        }

        /// <summary>
        /// Command which performs copy/move operations on files or folders.
        /// </summary>
        /// <value>The CommandCopyMove.</value>
        public FileCommandCopyMove CommandCopyMove
        {
            get { return _commandCopyMove; }
            private set { _commandCopyMove = value; }
        }

        /// <summary>
        /// Command which performs copy/move operations on multiple files.
        /// </summary>
        /// <value>The CommandCopyMovedFiles.</value>
        public FileCommandCopyMoveFiles CommandCopyMoveFiles
        {
            get { return _commandCopyMoveFiles; }
            private set { _commandCopyMoveFiles = value; }
        }

        /// <summary>
        /// Command which performs rename operations on files or folders.
        /// </summary>
        /// <value>The CommandRename.</value>
        public FileCommandRename CommandRename
        {
            get { return _commandRename; }
            private set { _commandRename = value; }
        }

        /// <summary>
        /// Command which performs rename operations on multiple files.
        /// </summary>
        /// <value>The CommandRenameFiles.</value>
        public FileCommandRenameFiles CommandRenameFiles
        {
            get { return _commandRenameFiles; }
            private set { _commandRenameFiles = value; }
        }

        /// <summary>
        /// Command which deletes a file.
        /// </summary>
        /// <value>The CommandDelete.</value>
        public FileCommandDelete CommandDelete
        {
            get { return _commandDelete; }
            private set { _commandDelete = value; }
        }

        /// <summary>
        /// Command which deletes multiple files.
        /// </summary>
        /// <value>The CommandDeleteFiles.</value>
        public FileCommandDeleteFiles CommandDeleteFiles
        {
            get { return _commandDeleteFiles; }
            private set { _commandDeleteFiles = value; }
        }

        /// <summary>
        /// Command which creates a folder.
        /// </summary>
        /// <value>The CommandCreateFolder.</value>
        public FileCommandCreateFolder CommandCreateFolder
        {
            get { return _commandCreateFolder; }
            private set { _commandCreateFolder = value; }
        }

        /// <summary>
        /// Command which cleans a folder, removing everything inside of it.
        /// </summary>
        /// <value>The CommandCleanFolder.</value>
        public FileCommandCleanFolder CommandCleanFolder
        {
            get { return _commandCleanFolder; }
            private set { _commandCleanFolder = value; }
        }

        /// <summary>
        /// Command which deletes a folder.
        /// </summary>
        /// <value>The CommandDeleteFolder.</value>
        public FileCommandDeleteFolder CommandDeleteFolder
        {
            get { return _commandDeleteFolder; }
            private set { _commandDeleteFolder = value; }
        }

        /// <summary>
        /// Command which packages a file into a ZIP archive.
        /// </summary>
        /// <value>The CommandZipFile.</value>
        public FileCommandZipFile CommandZipFile
        {
            get { return _commandZipFile; }
            private set { _commandZipFile = value; }
        }

        /// <summary>
        /// Command which packages a folder into a ZIP archive.
        /// </summary>
        /// <value>The CommandZipFolder.</value>
        public FileCommandZipFolder CommandZipFolder
        {
            get { return _commandZipFolder; }
            private set { _commandZipFolder = value; }
        }

        /// <summary>
        /// Command which unpacks a ZIP archive into a folder.
        /// </summary>
        /// <value>The CommandUnzip.</value>
        public FileCommandUnzip CommandUnzip
        {
            get { return _commandUnzip; }
            private set { _commandUnzip = value; }
        }

        /// <summary>
        /// Actual implementation of ValidateProperties method.
        /// </summary>
        /// <param name="proj">The proj.</param>
        /// <param name="res">The res.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // Only the selected command is checked; settings held by the other, unselected
            // commands are never validated.
            Command.ValidateProperties(proj, res);
        }

        /// <summary>
        /// Gets a generic description for this object instance.
        /// </summary>
        /// <value></value>
        public override string Description
        {
            get
            {
                // Returns null rather than a partial sentence when the settings are invalid, so
                // callers must handle a null description.
                if (!this.ArePropertiesValid)
                {
                    return null;
                }
                return Command.GetDescription();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance causes side-effects.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance [causes side-effects]; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// A side-effect is a change in the application environment, external to the application,
        /// such as network activity, file modifications, database table updates, etc.
        /// An action that performs calculations locally in memory does not cause side-effects.
        /// </remarks>
        public override bool CausesSideEffects
        {
            get
            {
                // A skipped action touches nothing, so it reports no side-effects; otherwise any
                // file command is treated as changing the environment.
                return IsSkipped == false;
            }
        }

        /// <summary>
        /// Collects the parameter names used by this action.
        /// </summary>
        /// <remarks>Implementations should check for <c>Parametrizable</c> flag on controls.</remarks>
        public override void CollectParameterNames()
        {
            Command.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Collect the column names this action reads from or generates.
        /// Implementations should check for <c>ColumnNameProvider</c> flag on controls.
        /// </summary>
        public override void CollectColumnNames()
        {
            Command.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Actual implementation of target object reading.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReadOverride(XElement data)
        {
            // CommandType must be set before Command.Read, because the setter picks which command
            // object reads the COMMAND element. A missing attribute falls back to CopyMove.
            CommandType = XmlUtil.GetXAttributeEnumValue(data, COMMAND_TYPE, FileCommandType.CopyMove);
            // Only the selected command's settings are read back; the other commands keep their
            // constructor defaults.
            Command.Read(data.Element(XML_WRAPPER.COMMAND));
        }

        /// <summary>
        /// Write this instance to an XML element.
        /// </summary>
        /// <param name="name">The name.</param>
        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            // Saved before the command element so that reading can pick the right command type
            // before reading that command's data.
            result.Add(new XAttribute(COMMAND_TYPE, CommandType));
            // Only the active command is written, so settings typed into other command types are
            // lost on save and reload.
            result.Add(Command.Save(XML_WRAPPER.COMMAND));
            return result;
        }

        /// <summary>
        /// Generate automatic documentation details for this action.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="appendices">The appendices.</param>
        /// <remarks>
        /// Any descendant that has properties that affect actual run-time behavior
        /// must override this method.
        /// </remarks>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            Command.GenerateDocumentation(step);
        }

        /// <summary>
        /// Type of command performed by this object.
        /// </summary>
        /// <value>FileCommandType.CopyMove, by default.</value>
        public FileCommandType CommandType
        {
            get
            {
                return _commandType;
            }
            set
            {
                // Needs the null check: on first use _commandType already equals CopyMove, and
                // returning here would leave Command unset.
                if (_commandType == value && Command != null)
                {
                    return;
                }
                _commandType = value;
                // A value outside these branches changes _commandType but leaves Command pointing
                // at the previous command.
                if (_commandType == FileCommandType.CopyMove)
                {
                    Command = CommandCopyMove;
                }
                else if (_commandType == FileCommandType.CopyMoveFiles)
                {
                    Command = CommandCopyMoveFiles;
                }
                else if (_commandType == FileCommandType.Rename)
                {
                    Command = CommandRename;
                }
                else if (_commandType == FileCommandType.RenameFiles)
                {
                    Command = CommandRenameFiles;
                }
                else if (_commandType == FileCommandType.Delete)
                {
                    Command = CommandDelete;
                }
                else if (_commandType == FileCommandType.DeleteFiles)
                {
                    Command = CommandDeleteFiles;
                }
                else if (_commandType == FileCommandType.CreateFolder)
                {
                    Command = CommandCreateFolder;
                }
                else if (_commandType == FileCommandType.CleanFolder)
                {
                    Command = CommandCleanFolder;
                }
                else if (_commandType == FileCommandType.DeleteFolder)
                {
                    Command = CommandDeleteFolder;
                }
                else if (_commandType == FileCommandType.ZipFile)
                {
                    Command = CommandZipFile;
                }
                else if (_commandType == FileCommandType.ZipFolder)
                {
                    Command = CommandZipFolder;
                }
                else if (_commandType == FileCommandType.Unzip)
                {
                    Command = CommandUnzip;
                }
            }
        }
    }
}
