using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Contract for FileTransferAction / CommandType - SFTPCreateFolder.
    /// </summary>
    [HelpTopic("filetransfer-createfolder")]
    [ActionCapability(ActionCapability.SftpCreateFolder)]
    public class FileTransferCommandSftpCreateFolder : FileTransferCommandBase
    {
        /// <summary>
        /// A new instance holds the enum's default value. Read uses Fail when the attribute is
        /// missing.
        /// </summary>
        private FailDoNothingOption folderExistsOption;

        /// <summary>
        /// The folder name and the parent path are separate values. The folder is created under the
        /// parent rather than at a full path.
        /// </summary>
        private TypifiedText folderName = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText parentFolderPath = new TypifiedText(TypifiedTextType.Text);

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandSftpCreateFolder"/> class.
        /// </summary>
        public FileTransferCommandSftpCreateFolder(FileTransferAction action) :
            base(action)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the folder.
        /// </summary>
        /// <value>The name of the folder.</value>
        public TypifiedText FolderName
        {
            get { return this.folderName; }
            set { this.folderName = value; }
        }

        /// <summary>
        /// Gets or sets the parent folder path.
        /// </summary>
        /// <value>The parent folder path.</value>
        public TypifiedText ParentFolderPath
        {
            get { return this.parentFolderPath; }
            set { this.parentFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the folder exists option.
        /// </summary>
        /// <value>The folder exists option.</value>
        public FailDoNothingOption FolderExistsOption
        {
            get { return this.folderExistsOption; }
            set { this.folderExistsOption = value; }
        }

        #endregion

        #region FileTransferCommandBase Implementation

        /// <summary>
        /// Collects the name of all column.
        /// </summary>
        /// <param name="refColumnNames">The reference column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Folder name first, then parent path. The order only affects the order of names in
            // the caller's list.
            this.FolderName.CollectColumnNames(refColumnNames);
            this.ParentFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the name of all parameter.
        /// </summary>
        /// <param name="refParameterNames">The reference parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FolderName.CollectParameterNames(refParameterNames);
            this.ParentFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <param name="parameters">The parameters.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Each value is validated under its own label, so an error says which of the two is at
            // fault.
            FolderName.ValidateProperties(res, Strings.FolderName, true, parameters, FirstInput);
            ParentFolderPath.ValidateProperties(res, Strings.ParentFolderPath, true, parameters, FirstInput);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>Returns the description.</returns>
        public override string GetDescription()
        {
            // Only the folder name and the connector name appear here. The parent path is not part
            // of this text.
            return "SFTP create '" + FolderName.ToString(Strings.Folder, Strings.Path, false, string.Empty) + "' folder in '" + Action.DataConnectorDefinition.Name;
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Read(XElement data)
        {
            // The element names come from Strings, not Constant.Xml. Editing those strings renames
            // the XML elements, and steps saved under the old names stop loading their values.
            FolderName.Read(data.Element(Strings.FolderName));
            ParentFolderPath.Read(data.Element(Strings.ParentFolderPath));

            // If the attribute is missing, the value is Fail.
            this.FolderExistsOption = data.GetXAttributeEnumValue<FailDoNothingOption>(Constant.Xml.FolderExistsOption, FailDoNothingOption.Fail);
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The saved XML element.</returns>
        public override XElement Save(string name)
        {
            // These must use the same Strings keys as Read, or a save followed by a load loses
            // both values.
            return new XElement(name,
                                this.FolderName.Save(Strings.FolderName),
                                this.ParentFolderPath.Save(Strings.ParentFolderPath),
                                XmlUtil.CreateAttribute(Constant.Xml.FolderExistsOption, this.FolderExistsOption));
        }

        /// <summary>
        /// Clones this file transfer instance.
        /// </summary>
        /// <returns>Returns the cloned instance.</returns>
        public override Commands.FileTransferCommandBase Clone(FileTransferAction action)
        {
            // Both texts are cloned so the copy does not share them with the original. The option
            // is copied by value.
            return new FileTransferCommandSftpCreateFolder(action)
                   {
                       FolderName = this.FolderName.Clone(),
                       ParentFolderPath = this.ParentFolderPath.Clone(),
                       FolderExistsOption = this.FolderExistsOption
                   };
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="sharedDataConnectors">The shared data connectors.</param>
        public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
        {
            // The text is written straight into step.Description. The connector text added below
            // continues that same paragraph.
            Paragraph description = step.Description;

            // The sentence is built as "Create folder <name> in <parent>". The connector call then
            // appends "on <connector>."
            description.AddText("Create folder ");
            FolderName.AddAsFolderToDocumentation(description, Strings.SubFolders);

            description.AddText(" in ");
            ParentFolderPath.AddAsFolderToDocumentation(description, Strings.SubFolders);

            // Connection description
            Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors,
                this.Module.Parameters, Strings.On, ".");

            // The enum description is lower-cased so it reads as part of the sentence.
            step.AddParagraph("If a folder already exists then " + this.FolderExistsOption.GetEnumDescription().ToLower() + ".");
        }

        #endregion
    }
}
