using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Contract for FileTransferAction / CommandType - SFTPDownload.
    /// </summary>
    [HelpTopic("filetransfer-sftpdownload")]
    [ActionCapability(ActionCapability.SftpDownload)]
    public class FileTransferCommandSftpDownload : FileTransferCommandBase
    {
        /// <summary>
        /// A new instance holds the enum's default value until Read runs. Read uses Overwrite when
        /// the attribute is missing.
        /// </summary>
        private FileExistsOption fileExistsOption;

        /// <summary>
        /// This class mirrors the SCP download command field for field. A change to one usually
        /// needs the same change in the other.
        /// </summary>
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Built with true, matching the SCP download command's local folder.
        /// </summary>
        private TypifiedPath localFolderPath = new TypifiedPath(true);

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandSftpDownload"/> class.
        /// </summary>
        public FileTransferCommandSftpDownload(FileTransferAction action)
            : base(action)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the remote file path.
        /// </summary>
        /// <value>The remote source file path.</value>
        public TypifiedText RemoteFilePath
        {
            get { return this.remoteFilePath; }
            set { this.remoteFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the local folder path.
        /// </summary>
        /// <value>The local target folder path.</value>
        public TypifiedPath LocalFolderPath
        {
            get { return this.localFolderPath; }
            set { this.localFolderPath = value; }
        }
 
        /// <summary>
        /// Gets or sets the file exists option.
        /// </summary>
        /// <value>The file exists option.</value>
        public FileExistsOption FileExistsOption
        {
            get { return this.fileExistsOption; }
            set { this.fileExistsOption = value; }
        }

        #endregion

        #region FileTransferCommandBase Implementation

        /// <summary>
        /// Collects the name of all column.
        /// </summary>
        /// <param name="refColumnNames">The reference column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Remote path first, then local folder. Names are appended to the caller's list
            // without removing duplicates.
            this.RemoteFilePath.CollectColumnNames(refColumnNames);
            this.LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the name of all parameter.
        /// </summary>
        /// <param name="refParameterNames">The reference parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.RemoteFilePath.CollectParameterNames(refParameterNames);
            this.LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <param name="parameters">The parameters.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Errors go into res rather than being thrown, so both paths are checked in one pass.
            RemoteFilePath.ValidateProperties(res, Strings.Source, true, parameters, FirstInput);
            // The last argument is false here, while the upload command passes true for its local
            // file.
            LocalFolderPath.ValidateProperties(res, Strings.Target, true, this.Project, parameters, FirstInput, false);
       }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>Returns the description.</returns>
        public override string GetDescription()
        {
            // Only the SFTP prefix differs from the SCP download description.
            return "SFTP 'get' or download '" + RemoteFilePath.ToString(Strings.File, Strings.Path, false, string.Empty) + "' to '" + LocalFolderPath.ToString(true, Strings.Folder) + "'";
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Read(XElement data)
        {
            // The element names Source and Target match the SCP download command, so saved XML has
            // the same layout for both.
            RemoteFilePath.Read(data.Element(Constant.Xml.Source));
            LocalFolderPath.Read(data.Element(Constant.Xml.Target));
            // If the attribute is missing, the value is Overwrite.
            this.FileExistsOption = data.GetXAttributeEnumValue<FileExistsOption>(Constant.Xml.FileExistsOption, FileExistsOption.Overwrite);
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The saved XML element.</returns>
        public override XElement Save(string name)
        {
            // The paths become child elements and the option becomes an attribute. Read expects
            // exactly these names.
            return new XElement(name,
                                RemoteFilePath.Save(Constant.Xml.Source),
                                LocalFolderPath.Save(Constant.Xml.Target),
                                XmlUtil.CreateAttribute(Constant.Xml.FileExistsOption, this.FileExistsOption));
        }

        /// <summary>
        /// Clones this file transfer instance.
        /// </summary>
        /// <returns>Returns the cloned instance.</returns>
        public override FileTransferCommandBase Clone(FileTransferAction action)
        {
            // The paths are cloned so the copy has its own objects. The option is copied by value.
            return new FileTransferCommandSftpDownload(action)
            {                
                RemoteFilePath = this.RemoteFilePath.Clone(),
                LocalFolderPath = this.LocalFolderPath.Clone(),
                FileExistsOption = this.FileExistsOption                
            };
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="sharedDataConnectors">The shared data connectors.</param>
        public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
        {
            // Connection description
            this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors,
                this.Module.Parameters, Strings.From, Strings.MorphIntegrationServer);

            // Action description
            var description = step.AddParagraph("Download ");
            // The remote file is added as a path with the File label. The local folder uses the
            // TypifiedPath overload.
            this.RemoteFilePath.AddAsPathToDocumentation(description, Strings.File);

            description.AddText(" to ");
            this.LocalFolderPath.AddToDocumentation(description, Strings.Path);
            description.AddText(".");

            // The file-exists behaviour is written into the same description paragraph after its
            // full stop.
            DocumentationUtil.GetDocumentation(description, this.FileExistsOption);
        }

        #endregion
    }
}
