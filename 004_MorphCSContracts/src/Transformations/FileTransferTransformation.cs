namespace Morph.CSContracts.Transformations
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Commands;

    /// <summary>
    /// This type provides a transformation that downloads or uploads
    /// files over SFTP or SCP.
    /// </summary>
    [DisplayName("File transfer")]
    [ActionCategory("Workflow", new string[] { "External" })]
    [HelpTopic("filetransfer")]
    [MiniHelp("Download/upload files over SFTP/SCP.")]
    public class FileTransferTransformation : ActionBase
    {
        private FileTransferProtocol _fileTransferProtocol;
        private DataConnectorDefinition _dataConnectorDefinition = new DataConnectorDefinition();
        private FileTransferDirection _fileTransferDirection;
        private FileTransferCommandBase _command;
        // Each of the four protocol and direction pairs has its own command object, so switching
        // keeps each one's settings.
        private FileTransferCommandSftpDownload _commandSftpDownload = new FileTransferCommandSftpDownload();
        private FileTransferCommandSftpUpload _commandSftpUpload = new FileTransferCommandSftpUpload();
        private FileTransferCommandScpDownload _commandScpDownload = new FileTransferCommandScpDownload();
        private FileTransferCommandScpUpload _commandScpUpload = new FileTransferCommandScpUpload();
        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Morph.CSContracts.Transformations.FileTransferTransformation"/> class.
        /// </summary>
        public FileTransferTransformation() : base(1, 1)
        {
            // Setting Direction also runs SetCommand; Protocol is still its enum default, so
            // Command starts as the matching download command.
            Direction = FileTransferDirection.Download;
        }
        #endregion
        #region public properties

        /// <summary>
        /// Gets or sets the data connector to be used to read data from.
        /// </summary>
        /// <value>The data connector.</value>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return _dataConnectorDefinition; }
            set { _dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public FileTransferCommandBase Command
        {
            get { return _command; }
            set { _command = value; }
        }

        /// <summary>
        /// File transfer over SFTP (Secure File Transfer Protocol).
        /// </summary>
        /// <value>CommandSftpDownload.</value>
        public FileTransferCommandSftpDownload CommandSftpDownload
        {
            get { return _commandSftpDownload; }
            private set { _commandSftpDownload = value; }
        }

        /// <summary>
        /// File transfer over SFTP (Secure File Transfer Protocol).
        /// </summary>
        /// <value>CommandSftpUpload.</value>
        public FileTransferCommandSftpUpload CommandSftpUpload
        {
            get { return _commandSftpUpload; }
            private set { _commandSftpUpload = value; }
        }

        /// <summary>
        /// File transfer over SCP (Secure CoPy).
        /// </summary>
        /// <value>The CommandScpDownload.</value>
        public FileTransferCommandScpDownload CommandScpDownload
        {
            get { return _commandScpDownload; }
            private set { _commandScpDownload = value; }
        }

        /// <summary>
        /// File transfer over SCP (Secure CoPy).
        /// </summary>
        /// <value>The CommandScpUpload.</value>
        public FileTransferCommandScpUpload CommandScpUpload
        {
            get { return _commandScpUpload; }
            private set { _commandScpUpload = value; }
        }

        /// <summary>
        /// Gets or sets the protocol used for file transfer.
        /// </summary>
        /// <value>SFTP, by default.</value>
        public FileTransferProtocol Protocol
        {
            get
            {
                return _fileTransferProtocol;
            }
            set
            {
                _fileTransferProtocol = value;
                // Command is chosen again from both protocol and direction whenever either one
                // changes.
                SetCommand();
            }
        }

        /// <summary>
        /// Gets or sets the direction of transfer.
        /// </summary>
        /// <value>The file transfer direction.</value>
        public FileTransferDirection Direction
        {
            get
            {
                return _fileTransferDirection;
            }
            set
            {
                _fileTransferDirection = value;
                SetCommand();
            }
        }

        // A protocol or direction that matches no branch leaves Command as it was instead of
        // clearing it.
        private void SetCommand()
        {
            if (_fileTransferProtocol == FileTransferProtocol.Sftp)
            {
                if (_fileTransferDirection == FileTransferDirection.Download)
                {
                    Command = CommandSftpDownload;
                }
                else if (_fileTransferDirection == FileTransferDirection.Upload)
                {
                    Command = CommandSftpUpload;
                }
            }
            else if (_fileTransferProtocol == FileTransferProtocol.Scp)
            {
                if (_fileTransferDirection == FileTransferDirection.Download)
                {
                    Command = CommandScpDownload;
                }
                else if (_fileTransferDirection == FileTransferDirection.Upload)
                {
                    Command = CommandScpUpload;
                }
            }
        }

        #endregion
        /// <summary>
        /// Actual implementation of ValidateProperties method.
        /// </summary>
        /// <param name="proj">The proj.</param>
        /// <param name="res">The res.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, DATA_CONNECTOR);
            // Only the command for the current protocol and direction is validated.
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
                if (this.ArePropertiesValid == false)
                {
                    return null;
                }
                return Command.GetDescription() + FRM_WITH_CONNECTION + DataConnectorDefinition.Description + END_WITH_DOT;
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
        /// Actual implementation of target object reading.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReadOverride(XElement data)
        {
            // Protocol and direction must both be set before Command.Read, since together they
            // pick the command that reads the COMMAND element.
            Protocol = XmlUtil.GetXAttributeEnumValue(data, FILE_TRANSFER_PROTOCOL, FileTransferProtocol.Sftp);
            DataConnectorDefinition.Read(data.Element(DATA_CONNECTOR));
            // Reading the connector between protocol and direction does not affect the choice of
            // command, which depends only on those two values.
            Direction = XmlUtil.GetXAttributeEnumValue(data, FILE_TRANSFER_DIRECTION, FileTransferDirection.Download);
            Command.Read(data.Element(XML_WRAPPER.COMMAND));
        }

        /// <summary>
        /// Write this instance to an XML element.
        /// </summary>
        /// <param name="name">The name.</param>
        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(new XAttribute(FILE_TRANSFER_PROTOCOL, Protocol));
            result.Add(DataConnectorDefinition.Save(DATA_CONNECTOR));
            result.Add(new XAttribute(FILE_TRANSFER_DIRECTION, Direction));
            // Only the active command is saved; the other three keep only their in-memory
            // settings.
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
            DataConnectorDefinition.GenerateDocumentation<MorphServerDataConnector>(
                step.Description, Project, FRM_WITH_CONNECTION, SQLITE_REFERENCE);
            Command.GenerateDocumentation(step);
        }
    }
}
