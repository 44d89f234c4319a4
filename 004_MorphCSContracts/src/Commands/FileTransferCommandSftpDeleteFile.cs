using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Contract for FileTransferAction / CommandType - SFTPDeleteFile.
    /// </summary>
    [HelpTopic("filetransfer-sftpdeletefile")]
    [ActionCapability(ActionCapability.SftpDeleteFile)]
    public class FileTransferCommandSftpDeleteFile : FileTransferCommandBase
    {
        /// <summary>
        /// The path is plain text resolved on the remote side, so it uses the TypifiedText
        /// overloads.
        /// </summary>
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// A new instance starts at HaltProjectExecution. Read uses None when the attribute is
        /// missing, so a command loaded from XML without the attribute does not keep this value.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandSftpDeleteFile"/> class.
        /// </summary>
        public FileTransferCommandSftpDeleteFile(FileTransferAction action)
            : base(action)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the remote file path.
        /// </summary>
        /// <value>The remote file path.</value>
        public TypifiedText RemoteFilePath
        {
            get { return this.remoteFilePath; }
            set { this.remoteFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the file not found option.
        /// </summary>
        /// <value>The file not found option.</value>
        public FileNotFoundOption FileNotFoundOption
        {
            get { return this.fileNotFoundOption; }
            set { this.fileNotFoundOption = value; }
        }

        #endregion

        #region FileTransferCommandBase Implementation

        /// <summary>
        /// Collects the name of all column.
        /// </summary>
        /// <param name="refColumnNames">The reference column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Only one path is involved, so only its names are collected.
            this.RemoteFilePath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the name of all parameter.
        /// </summary>
        /// <param name="refParameterNames">The reference parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.RemoteFilePath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <param name="parameters">The parameters.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Errors are added to res under the Source label.
            RemoteFilePath.ValidateProperties(res, Strings.Source, true, parameters, FirstInput);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>Returns the description.</returns>
        public override string GetDescription()
        {
            // Names the connector rather than a folder, because the command holds only the file
            // path.
            return "SFTP delete '" + RemoteFilePath.ToString(Strings.File, Strings.Path, false, string.Empty) + "' from '" + Action.DataConnectorDefinition.Name;
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Read(XElement data)
        {
            // Uses the same Source element name as the download commands.
            RemoteFilePath.Read(data.Element(Constant.Xml.Source));
            // If the attribute is missing, the value is None, not the field initializer's
            // HaltProjectExecution.
            this.FileNotFoundOption = data.GetXAttributeEnumValue<FileNotFoundOption>(Constant.Xml.FileNotFoundOption, FileNotFoundOption.None);
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The saved XML element.</returns>
        public override XElement Save(string name)
        {
            // The path becomes a child element and the option becomes an attribute. Read expects
            // exactly these names.
            return new XElement(name,
                                RemoteFilePath.Save(Constant.Xml.Source),
                                XmlUtil.CreateAttribute(Constant.Xml.FileNotFoundOption, this.FileNotFoundOption));
        }

        /// <summary>
        /// Clones this file transfer instance.
        /// </summary>
        /// <returns>Returns the cloned instance.</returns>
        public override FileTransferCommandBase Clone(FileTransferAction action)
        {
            // The path is cloned, and the option is copied by value.
            return new FileTransferCommandSftpDeleteFile(action)
            {
                RemoteFilePath = this.RemoteFilePath.Clone(),
                FileNotFoundOption = this.FileNotFoundOption
            };
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="sharedDataConnectors">The shared data connectors.</param>
        public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
        {
            // This paragraph is added to the step as an item of its own, not written into step.Description.
            var description = step.AddParagraph("Delete ");
            RemoteFilePath.AddAsPathToDocumentation(description, Strings.File);

            // Connection description
            this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors,
                this.Module.Parameters, Strings.On, ".");

            // The prefix text starts the sentence that describes the option. The null and false
            // arguments are passed through to DocumentationUtil.
            step.AddParagraph(DocumentationUtil.GetDocumentation(null, this.FileNotFoundOption, "File to be deleted does not exist: ", false));
        }

        #endregion
    }
}
