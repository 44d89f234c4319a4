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
    /// Contract for FileTransferAction / CommandType - SCPUpload.
    /// </summary>
    [HelpTopic("filetransfer-scpupload")]
    [ActionCapability(ActionCapability.ScpUpload)]
    public class FileTransferCommandScpUpload : FileTransferCommandBase
    {
        /// <summary>
        /// Parameterless, while the download commands build their local folder with
        /// TypifiedPath(true).
        /// </summary>
        private TypifiedPath localFilePath = new TypifiedPath();
        /// <summary>
        /// The remote folder is plain text and uses the TypifiedText validation and description
        /// overloads.
        /// </summary>
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandScpUpload"/> class.
        /// </summary>
        public FileTransferCommandScpUpload(FileTransferAction action)
            : base(action)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the local file path.
        /// </summary>
        /// <value>The local source file path.</value>
        public TypifiedPath LocalFilePath
        {
            get { return this.localFilePath; }
            set { this.localFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the remote folder path.
        /// </summary>
        /// <value>The remote target folder path.</value>
        public TypifiedText RemoteFolderPath
        {
            get { return this.remoteFolderPath; }
            set { this.remoteFolderPath = value; }
        }

        #endregion

        #region FileTransferCommandBase Implementation

        /// <summary>
        /// Collects the name of all column.
        /// </summary>
        /// <param name="refColumnNames">The reference column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Local file first, then remote folder. Names are appended to the caller's list as
            // they come.
            this.LocalFilePath.CollectColumnNames(refColumnNames);
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the name of all parameter.
        /// </summary>
        /// <param name="refParameterNames">The reference parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.LocalFilePath.CollectParameterNames(refParameterNames);
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <param name="parameters">The parameters.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The last argument is true here, while the download commands pass false for their
            // local folder.
            this.LocalFilePath.ValidateProperties(res, Strings.Source, true, this.Project, parameters, FirstInput, true);
            this.RemoteFolderPath.ValidateProperties(res, Strings.Target, true, parameters, FirstInput);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>Returns the description.</returns>
        public override string GetDescription()
        {
            // The local path comes first because this command moves data from the local side to
            // the remote side.
            return "SCP 'put' or upload '" + this.LocalFilePath.ToString(true, Strings.File) + "' to '" + this.RemoteFolderPath.ToString(Strings.Folder, Strings.Path, false, string.Empty);
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Read(XElement data)
        {
            // The element names LocalFile and RemoteFolder differ from the Source and Target names
            // the download commands use. Changing them here breaks loading saved uploads.
            this.LocalFilePath.Read(data.Element(Constant.Xml.LocalFile));
            this.RemoteFolderPath.Read(data.Element(Constant.Xml.RemoteFolder));
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The saved XML element.</returns>
        public override XElement Save(string name)
        {
            // Only the two paths are written. This command carries no exists option, so Read
            // expects none.
            return new XElement(name,
                                this.LocalFilePath.Save(Constant.Xml.LocalFile),
                                this.RemoteFolderPath.Save(Constant.Xml.RemoteFolder));
        }

        /// <summary>
        /// Clones this file transfer instance.
        /// </summary>
        /// <returns>Returns the cloned instance.</returns>
        public override FileTransferCommandBase Clone(FileTransferAction action)
        {
            // Both paths are cloned so the copy and the original do not share path objects.
            return new FileTransferCommandScpUpload(action)
            {                
                LocalFilePath = this.LocalFilePath.Clone(),
                RemoteFolderPath = this.RemoteFolderPath.Clone()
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
            var description = step.AddParagraph("Upload ");
            // The local side is documented with the Path label and the remote side with the Folder
            // label.
            LocalFilePath.AddToDocumentation(description, Strings.Path);

            description.AddText(" to ");
            this.RemoteFolderPath.AddAsPathToDocumentation(description, Strings.Folder);
            description.AddText(".");
        }

        #endregion
    }
}
