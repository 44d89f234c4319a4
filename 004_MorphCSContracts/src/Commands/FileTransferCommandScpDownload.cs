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
    /// Contract for FileTransferAction / CommandType - SCPDownload.
    /// </summary>
    [HelpTopic("filetransfer-scpdownload")]
    [ActionCapability(ActionCapability.ScpDownload)]
    public class FileTransferCommandScpDownload : FileTransferCommandBase
    {
        /// <summary>
        /// A new instance holds the enum's default value until Read runs. Read uses Overwrite when
        /// the attribute is missing, so a new command and one loaded from XML without the attribute
        /// can start with different values.
        /// </summary>
        private FileExistsOption fileExistsOption;

        /// <summary>
        /// The remote side is a TypifiedText, not a TypifiedPath, so it is validated, described and
        /// documented through the text overloads used below.
        /// </summary>
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Built with true, while the local file path in the SCP upload command uses the
        /// parameterless constructor.
        /// </summary>
        private TypifiedPath localFolderPath = new TypifiedPath(true);

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandScpDownload"/> class.
        /// </summary>
        public FileTransferCommandScpDownload(FileTransferAction action)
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
            // Names are appended to the caller's list, remote path first and then local folder.
            // Nothing here removes duplicates.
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
            // Errors go into res rather than being thrown, so problems in both paths are reported
            // in one pass.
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
            return "SCP 'get' or download '" + RemoteFilePath.ToString(Strings.File, Strings.Path, false, string.Empty) + "' to '" + LocalFolderPath.ToString(true, Strings.Folder) + "'";
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Read(XElement data)
        {
            // The element names Source and Target must stay the same as in Save, or saved steps no
            // longer load their paths.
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
            // Both paths become child elements and the exists option becomes an attribute of the
            // same element. Read looks for each one under these exact names.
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
            // Both paths are cloned rather than assigned, so each copy gets its own objects. The
            // option is an enum value and is copied directly.
            return new FileTransferCommandScpDownload(action)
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

            // Action Description
            var description = step.AddParagraph("Download ");
            // The remote file is added as a path with the File label, and the local folder uses
            // the TypifiedPath overload with the Path label.
            this.RemoteFilePath.AddAsPathToDocumentation(description, Strings.File);

            description.AddText(" to ");
            this.LocalFolderPath.AddToDocumentation(description, Strings.Path);
            description.AddText(".");

            // The file-exists behaviour is written into the same description paragraph after the
            // closing full stop.
            DocumentationUtil.GetDocumentation(description, this.FileExistsOption);
        }

        #endregion
    }
}
