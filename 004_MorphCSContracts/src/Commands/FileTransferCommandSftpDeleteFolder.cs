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
    /// Contract for FileTransferAction / CommandType - SFTPDeleteFolder.
    /// </summary>
    [HelpTopic("filetransfer-deletefolder")]
    [ActionCapability(ActionCapability.SftpDeleteFolder)]
    public class FileTransferCommandSftpDeleteFolder : FileTransferCommandBase
    {
        /// <summary>
        /// The property is named FolderNotExists, but the enum type and XML key are
        /// FolderNotFoundOption. Renaming the property does not change the saved XML.
        /// </summary>
        private FolderNotFoundOption folderNotExistsOption;

        /// <summary>
        /// The path is plain text and uses the TypifiedText overloads.
        /// </summary>
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandSftpDeleteFolder"/> class.
        /// </summary>
        public FileTransferCommandSftpDeleteFolder(FileTransferAction action) : base(action)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the remote folder path.
        /// </summary>
        /// <value>The remote folder path.</value>
        public TypifiedText RemoteFolderPath
        {
            get { return this.remoteFolderPath; }
            set { this.remoteFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the folder not exists option.
        /// </summary>
        /// <value>The folder not exists option.</value>
        public FolderNotFoundOption FolderNotExistsOption
        {
            get { return this.folderNotExistsOption; }
            set { this.folderNotExistsOption = value; }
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
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the name of all parameter.
        /// </summary>
        /// <param name="refParameterNames">The reference parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <param name="parameters">The parameters.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Errors are labelled FolderToDelete rather than Source.
            RemoteFolderPath.ValidateProperties(res, Strings.FolderToDelete, true, parameters, FirstInput);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>Returns the description.</returns>
        public override string GetDescription()
        {
            // Names the connector the folder is deleted from.
            return "SFTP delete '" + RemoteFolderPath.ToString(Strings.Folder, Strings.Path, false, string.Empty) + "' from '" + Action.DataConnectorDefinition.Name;
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Read(XElement data)
        {
            // Uses the RemoteFolder element name, the same one used by the upload and list
            // commands.
            RemoteFolderPath.Read(data.Element(Constant.Xml.RemoteFolder));
            // If the attribute is missing, the value is None.
            this.FolderNotExistsOption = data.GetXAttributeEnumValue<FolderNotFoundOption>(Constant.Xml.FolderNotFoundOption, FolderNotFoundOption.None);
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The saved XML element.</returns>
        public override XElement Save(string name)
        {
            // The element and attribute names must stay the same as in Read, or saved steps lose
            // their settings.
            return new XElement(name,
                                this.RemoteFolderPath.Save(Constant.Xml.RemoteFolder),
                                XmlUtil.CreateAttribute(Constant.Xml.FolderNotFoundOption, this.FolderNotExistsOption));
        }

        /// <summary>
        /// Clones this file transfer instance.
        /// </summary>
        /// <returns>Returns the cloned instance.</returns>
        public override FileTransferCommandBase Clone(FileTransferAction action)
        {
            // The path is cloned, and the option is copied by value.
            return new FileTransferCommandSftpDeleteFolder(action)
                   {
                       RemoteFolderPath = this.RemoteFolderPath.Clone(),
                       FolderNotExistsOption = this.FolderNotExistsOption
                   };
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="sharedDataConnectors">The shared data connectors.</param>
        public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
        {
            // The text is written straight into step.Description, so the connector text below
            // continues the same sentence.
            Paragraph description = step.Description;

            // The sentence reads "Delete <folder> on <connector>.", with the rest supplied by the
            // connector call.
            description.AddText("Delete ");
            RemoteFolderPath.AddAsFolderToDocumentation(description, Strings.Folder);

            // Connection description
            this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors,
                this.Module.Parameters, Strings.On, ".");

            // The enum description is lower-cased so it reads as part of the sentence.
            step.AddParagraph("If folder does not exist then " + this.FolderNotExistsOption.GetEnumDescription().ToLower() + ".");
        }

        #endregion
    }
}
