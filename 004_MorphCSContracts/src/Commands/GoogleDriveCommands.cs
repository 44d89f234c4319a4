using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// The <i>Delete File</i> Google Drive command.
    /// This command deletes a file from Google Drive.
    /// </summary>
    [HelpTopic("googledrivecommand-deletefile")]
    [ActionCapability(ActionCapability.DeleteFile)]
    public class GoogleDriveCommandDeleteFile : GoogleDriveCommandBase
    {
        /// <summary>
        /// The remote file path.
        /// </summary>
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Option to determine what happens if the file is not found.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandDeleteFile"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandDeleteFile(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the remote file path.
        /// </summary>
        /// <value>The remote file path.</value>
        public TypifiedText RemoteFilePath
        {
            get { return remoteFilePath; }
            set { remoteFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the file not found option.
        /// </summary>
        /// <value>The file not found option.</value>
        public FileNotFoundOption FileNotFoundOption
        {
            get { return fileNotFoundOption; }
            set { fileNotFoundOption = value; }
        }

        /// <summary>
        /// Collects the column names used in this instance.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Only the remote path can reference columns; the not-found option is a fixed value.
            RemoteFilePath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the parameter names used in this instance.
        /// </summary>
        /// <param name="refParameterNames">Referenced list containing the parameter names collected so far.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Only the remote path can reference parameters.
            RemoteFilePath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path is checked against the project parameters and this step's FirstInput.
            RemoteFilePath.ValidateProperties(res, Resources.StringResources.GoogleDriveDeleteFileRemoteFilePath, true, parameters, this.FirstInput);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            // This is the one-line summary. GenerateDocumentation builds a longer text from the
            // same description resource.
            return Resources.StringResources.GoogleDriveDeleteFileDescription
                + RemoteFilePath.ToString(Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePath
                , Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix
                , false, string.Empty);
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            RemoteFilePath.Read(data.Element(Resources.StringResources.GoogleDriveDeleteFileXmlTagRemoteFilePath));
            // When the attribute is absent, the option reads as None. It does not fall back to
            // HaltProjectExecution, which a newly created instance starts with.
            FileNotFoundOption = XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>(data, Resources.StringResources.GoogleDriveDeleteFileXmlTagFileNotFoundOption, FileNotFoundOption.None);
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            // The path is saved under the same tag constant that Read looks up, and the option is
            // saved through XmlUtil.CreateAttribute. Read finds the child by name, so its position
            // among the contents does not matter.
            return new XElement(name,
                RemoteFilePath.Save(Resources.StringResources.GoogleDriveDeleteFileXmlTagRemoteFilePath),
                XmlUtil.CreateAttribute(Resources.StringResources.GoogleDriveDeleteFileXmlTagFileNotFoundOption, FileNotFoundOption));
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            // The path is copied through Clone, so edits to the copy leave this step unchanged.
            // The enum option is copied by value. The copy belongs to the action passed in, not to
            // this instance's action.
            return new GoogleDriveCommandDeleteFile(action)
            {
            RemoteFilePath = RemoteFilePath.Clone(),
            FileNotFoundOption = FileNotFoundOption
            };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The sentence is assembled as the description, then the remote path, then a period.
            // The not-found sentence is appended after that period.
            Paragraph par = new Paragraph(Resources.StringResources.GoogleDriveDeleteFileDescription);
            RemoteFilePath.AddAsPathToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, string.Empty, false);
            // The period closes the path sentence before the option sentence begins. Without it,
            // the two sentences would run together.
            par.AddText(Resources.StringResources.DotMarkSentence);
            DocumentationUtil.AddFileNotFoundAction(par, FileNotFoundOption, Resources.StringResources.GoogleDriveCommandTemplateFileNotFoundOption, false);
            step.AddParagraph(par);
        }
    }

    /// <summary>
    /// The <i>Delete Files</i> Google Drive command.
    /// This command deletes multiple files from Google Drive.
    /// It reads the file list from a multi-value variable.
    /// </summary>
    [HelpTopic("googledrivecommand-deletefiles")]
    [ActionCapability(ActionCapability.DeleteFiles)]
    public class GoogleDriveCommandDeleteFiles : GoogleDriveCommandBase
    {
        /// <summary>
        /// The file list column name.
        /// </summary>
        private string fileListColumnName = string.Empty;

        /// <summary>
        /// Option to determine what happens if the file is not found.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandDeleteFiles"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandDeleteFiles(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the name of the file list column.
        /// </summary>
        /// <value>The action's file list column name.</value>
        public string FileListColumnName
        {
            get { return fileListColumnName; }
            set { fileListColumnName = value; }
        }

        /// <summary>
        /// Gets or sets the file not found option.
        /// </summary>
        /// <value>The file not found option.</value>
        public FileNotFoundOption FileNotFoundOption
        {
            get { return fileNotFoundOption; }
            set { fileNotFoundOption = value; }
        }

        /// <summary>
        /// Collects the column names used in this instance.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The column name is added as it is, even when empty, and without checking whether the
            // list already holds it. Callers may therefore see empty or repeated entries.
            refColumnNames.Add(FileListColumnName);
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The file list column name must not be empty.
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, Resources.StringResources.FileListColumnName, false);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            return Resources.StringResources.GoogleDriveDeleteFilesDescription
                + ContractsUtil.ColumnName(FileListColumnName);
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            FileListColumnName = XmlUtil.GetXAttributeValue(data, Resources.StringResources.GoogleDriveDeleteFilesXmlTagFileListColumnName, true, false);
            // This reads the not-found option under the same tag constant as the single-file
            // delete. A missing attribute yields None, while a new instance starts at
            // HaltProjectExecution.
            FileNotFoundOption = XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>(data, Resources.StringResources.GoogleDriveDeleteFileXmlTagFileNotFoundOption, FileNotFoundOption.None);
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            XElement res = new XElement(
                name,
                XmlUtil.CreateAttribute(Resources.StringResources.GoogleDriveDeleteFileXmlTagFileNotFoundOption, FileNotFoundOption));
            // An empty column name writes no attribute at all. An unset column therefore saves an
            // element that carries only the not-found option.
            XmlUtil.AddStringAttributeIfNotEmpty(
                res,
                Resources.StringResources.GoogleDriveDeleteFilesXmlTagFileListColumnName,
                FileListColumnName,
                false);
            return res;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            // Sharing the column name string is fine because strings are immutable. The copy is
            // bound to the given action.
            return new GoogleDriveCommandDeleteFiles(action)
            {
                FileListColumnName = FileListColumnName,
                FileNotFoundOption = FileNotFoundOption
            };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The description, column name and period form the first sentence. The not-found
            // sentence is then appended to the same paragraph.
            Paragraph par = new Paragraph(
                Resources.StringResources.GoogleDriveDeleteFilesDescription
                + ContractsUtil.ColumnName(FileListColumnName)
                + Resources.StringResources.DotMarkSentence);
            DocumentationUtil.AddFileNotFoundAction(par, FileNotFoundOption, Resources.StringResources.GoogleDriveDeleteFilesTemplateFileNotFoundOption, true);
            step.AddParagraph(par);
        }
    }

    /// <summary>
    /// Google Drive Command - Delete Folder.
    /// </summary>
    [HelpTopic("googledrivecommand-deletefolder")]
    [ActionCapability(ActionCapability.DeleteFolder)]
    public class GoogleDriveCommandDeleteFolder : GoogleDriveCommandBase
    {
        /// <summary>
        /// The folder path
        /// </summary>
        private TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// The folder not found option.
        /// </summary>
        private FolderNotFoundOption folderNotFoundOption;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandDeleteFolder"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandDeleteFolder(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the folder path.
        /// </summary>
        /// <value>The folder path.</value>
        public TypifiedText FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        /// <summary>
        /// Gets or sets the folder not found option.
        /// </summary>
        /// <value>The folder not found option.</value>
        public FolderNotFoundOption FolderNotFoundOption
        {
            get { return folderNotFoundOption; }
            set { folderNotFoundOption = value; }
        }

        /// <summary>
        /// Collects the column names used in this instance.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Only the folder path can reference columns; the not-found option is a fixed value.
            FolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the parameter names used in this instance.
        /// </summary>
        /// <param name="refParameterNames">Referenced list containing the parameter names collected so far.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            FolderPath.ValidateProperties(res, Resources.StringResources.GoogleDriveDeleteFolderFolderPath, true, parameters, this.FirstInput);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            return Resources.StringResources.GoogleDriveDeleteFolderDescription
                + FolderPath.ToString(
                Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePath,
                Resources.StringResources.GoogleDriveCommandTemplateRemoteFolderPath,
                false,
                string.Empty);
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            FolderPath.Read(data.Element(Resources.StringResources.GoogleDriveCommandXmlTagRemoteFolderPath));
            // A missing attribute yields None. A newly created instance instead holds the enum's
            // default value, because the field has no initializer.
            FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue<FolderNotFoundOption>(data, Resources.StringResources.GoogleDriveDeleteFolderXmlTagFolderNotFoundOption, FolderNotFoundOption.None);
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            return new XElement(
                name,
                FolderPath.Save(Resources.StringResources.GoogleDriveCommandXmlTagRemoteFolderPath),
                XmlUtil.CreateAttribute(Resources.StringResources.GoogleDriveDeleteFolderXmlTagFolderNotFoundOption, FolderNotFoundOption));
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            return new GoogleDriveCommandDeleteFolder(action)
                {
                    FolderPath = FolderPath.Clone(),
                    FolderNotFoundOption = FolderNotFoundOption
                };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // This command writes its first sentence into step.Description, not into a new
            // paragraph. The not-found option then goes into a separate paragraph of its own.
            step.Description.AddText(Resources.StringResources.GoogleDriveDeleteFolderDescription);
            FolderPath.AddAsPathToDocumentation(step.Description, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, string.Empty, false);
            step.Description.AddText(Resources.StringResources.DotMarkSentence);
            // The enum description is lowercased so that it reads correctly inside the template
            // sentence that ends with a period.
            step.AddParagraph(
                Resources.StringResources.GoogleDriveDeleteFolderTemplateFolderNotFoundOption
                + EnumUtil.GetEnumDescription(FolderNotFoundOption).ToLower()
                + Resources.StringResources.DotMarkSentence);
        }
    }


    /// <summary>
    /// The Download File Google Drive action.
    /// This action downloads a file from Google Drive.
    /// </summary>
    [HelpTopic("googledrivecommand-downloadfile")]
    [ActionCapability(ActionCapability.DownloadFile)]
    public class GoogleDriveCommandDownloadFile : GoogleDriveCommandBase
    {
        /// <summary>
        /// The remote file path.
        /// </summary>
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// The local folder path.
        /// </summary>
        private TypifiedPath localFolderPath = new TypifiedPath(true);

        /// <summary>
        /// Option to determine what happens if the local file already exists.
        /// </summary>
        private FileExistsOption fileExistsOption = FileExistsOption.HaltProjectExecution;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandDownloadFile"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandDownloadFile(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the remote file path.
        /// </summary>
        /// <value>The remote file path.</value>
        public TypifiedText RemoteFilePath
        {
            get { return remoteFilePath; }
            set { remoteFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the local folder path.
        /// </summary>
        /// <value>The local folder path.</value>
        public TypifiedPath LocalFolderPath
        {
            get { return localFolderPath; }
            set { localFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the file exists option.
        /// </summary>
        /// <value>The file exists option.</value>
        public FileExistsOption FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        /// <summary>
        /// Collects the column names used in this instance.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Both the remote path and the local folder may reference columns, so both contribute.
            RemoteFilePath.CollectColumnNames(refColumnNames);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the parameter names used in this instance.
        /// </summary>
        /// <param name="refParameterNames">Referenced list containing the parameter names collected so far.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Both paths may reference parameters, and both are collected.
            RemoteFilePath.CollectParameterNames(refParameterNames);
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            RemoteFilePath.ValidateProperties(res, Resources.StringResources.GoogleDriveDeleteFileRemoteFilePath, true, parameters, this.FirstInput);
            // The local folder is checked against the project, the parameters and FirstInput, in
            // addition to the remote path above.
            LocalFolderPath.ValidateProperties(res, Resources.StringResources.GoogleDriveCommandFtpLocalFolderPath, true, this.Project, parameters, this.FirstInput, false);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            return Resources.StringResources.GoogleDriveDownloadFileDescription
                + RemoteFilePath.ToString(Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePath, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, false, string.Empty);
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            // The remote path shares the Delete File tag constant with
            // GoogleDriveCommandDeleteFile. Changing that constant changes the stored format of
            // both commands, and Save below must keep using the same constant.
            RemoteFilePath.Read(data.Element(Resources.StringResources.GoogleDriveDeleteFileXmlTagRemoteFilePath));
            LocalFolderPath.Read(data.Element(Resources.StringResources.GoogleDriveDownloadFileXmlTagLocalFolderPath));
            // A missing attribute yields Overwrite. A newly created instance starts at
            // HaltProjectExecution, so a step loaded without the attribute behaves differently
            // from a fresh one.
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, Resources.StringResources.GoogleDriveDownloadFileXmlTagFileExistsOption, FileExistsOption.Overwrite);
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            // Each value is written under the same constant that Read uses for it. The child
            // elements are located by name on load, so their order does not matter.
            return new XElement(
                name,
                RemoteFilePath.Save(Resources.StringResources.GoogleDriveDeleteFileXmlTagRemoteFilePath),
                LocalFolderPath.Save(Resources.StringResources.GoogleDriveDownloadFileXmlTagLocalFolderPath),
                XmlUtil.CreateAttribute(Resources.StringResources.GoogleDriveDownloadFileXmlTagFileExistsOption, FileExistsOption)
                );
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            // Both path objects are cloned so that the copy and the original can be edited
            // independently. The option is copied by value.
            return new GoogleDriveCommandDownloadFile(action)
                {
                    RemoteFilePath = RemoteFilePath.Clone(),
                    LocalFolderPath = LocalFolderPath.Clone(),
                    FileExistsOption = FileExistsOption
                };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The sentence is built as description, remote path, linking text, local folder and
            // period. The file-exists sentence follows in the same paragraph.
            Paragraph par = new Paragraph(Resources.StringResources.GoogleDriveDownloadFileDescription);
            RemoteFilePath.AddAsPathToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, string.Empty, false);
            par.AddText(Resources.StringResources.GoogleDriveDownloadFileText);
            LocalFolderPath.AddToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, string.Empty);
            par.AddText(Resources.StringResources.DotMarkSentence);
            DocumentationUtil.AddFileExistsAction(par, FileExistsOption);
            step.AddParagraph(par);
        }
    }

    /// <summary>
    /// The Download Files Google drive action.
    /// This action downloads multiple files from Google Drive.
    /// It reads the file list from a multi-value variable.
    /// </summary>
    [HelpTopic("googledrivecommand-downloadfiles")]
    [ActionCapability(ActionCapability.DownloadFiles)]
    public class GoogleDriveCommandDownloadFiles : GoogleDriveCommandBase
    {
        /// <summary>
        /// The file list column name.
        /// </summary>
        private string fileListColumnName = string.Empty;

        /// <summary>
        /// The local folder path.
        /// </summary>
        private TypifiedPath localFolderPath = new TypifiedPath(true);

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandDownloadFiles"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandDownloadFiles(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the name of the file list column.
        /// </summary>
        /// <value>The action's file list column name.</value>
        public string FileListColumnName
        {
            get { return fileListColumnName; }
            set { fileListColumnName = value; }
        }

        /// <summary>
        /// Gets or sets the local folder path.
        /// </summary>
        /// <value>The local folder path.</value>
        public TypifiedPath LocalFolderPath
        {
            get { return localFolderPath; }
            set { localFolderPath = value; }
        }

        /// <summary>
        /// Collects the parameter names used in this instance.
        /// </summary>
        /// <param name="refParameterNames">Referenced list containing the parameter names collected so far.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Only the local folder contributes parameters. The file list column name is a plain
            // column reference, and CollectColumnNames reports it.
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Collects the column names used in this instance.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The file list column is added unchanged, even when empty. The local folder path may
            // also refer to a column.
            refColumnNames.Add(FileListColumnName);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both the column name and the local folder are validated, and each adds its own
            // errors.
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, Resources.StringResources.FileListColumnName, false);
            LocalFolderPath.ValidateProperties(res, Resources.StringResources.GoogleDriveCommandFtpLocalFolderPath, true, this.Project, parameters, this.FirstInput, false);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            return Resources.StringResources.GoogleDriveDownloadFilesDescription
                + ContractsUtil.ColumnName(FileListColumnName);
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            // The column name and the local folder use the Delete Files and Download File tag
            // constants. Save writes under the same two constants, and changing either one also
            // affects the command it is named after.
            FileListColumnName = XmlUtil.GetXAttributeValue(data, Resources.StringResources.GoogleDriveDeleteFilesXmlTagFileListColumnName, true, false);
            LocalFolderPath.Read(data.Element(Resources.StringResources.GoogleDriveDownloadFileXmlTagLocalFolderPath));
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            XElement res = new XElement(name, LocalFolderPath.Save(Resources.StringResources.GoogleDriveDownloadFileXmlTagLocalFolderPath));
            // An empty column name writes no attribute, so the element then holds only the local
            // folder.
            XmlUtil.AddStringAttributeIfNotEmpty(
                res,
                Resources.StringResources.GoogleDriveDeleteFilesXmlTagFileListColumnName,
                FileListColumnName,
                false);
            return res;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            // The local folder is cloned so the copy does not share it. The string column name can
            // be shared as it is.
            return new GoogleDriveCommandDownloadFiles(action)
                {
                    FileListColumnName = FileListColumnName,
                    LocalFolderPath = LocalFolderPath.Clone()
                };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The description, column name and linking text are joined into one string. The local
            // folder and the period are then appended to that paragraph.
            Paragraph par = new Paragraph(
                Resources.StringResources.GoogleDriveDownloadFilesDescription
                + ContractsUtil.ColumnName(FileListColumnName)
                + Resources.StringResources.GoogleDriveDownloadFileText);
            LocalFolderPath.AddToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, string.Empty);
            par.AddText(Resources.StringResources.DotMarkSentence);
            step.AddParagraph(par);
        }
    }

    /// <summary>
    /// Download Google Drive Folder.
    /// </summary>
    [HelpTopic("googledrivecommand-downloadfolder")]
    [ActionCapability(ActionCapability.DownloadFolder)]
    public class GoogleDriveCommandDownloadFolder : GoogleDriveCommandBase
    {
        /// <summary>
        /// Remote folder path.
        /// </summary>
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// The local folder path.
        /// </summary>
        private TypifiedPath localFolderPath = new TypifiedPath(true);

        /// <summary>
        /// the Download folder exists option.
        /// </summary>
        private DownloadFolderExistsOption downloadFolderExistsOption;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandDownloadFolder"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandDownloadFolder(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the remote folder path.
        /// </summary>
        /// <value>The remote folder path.</value>
        public TypifiedText RemoteFolderPath
        {
            get { return remoteFolderPath; }
            set { remoteFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the local folder path.
        /// </summary>
        /// <value>The local folder path.</value>
        public TypifiedPath LocalFolderPath
        {
            get { return localFolderPath; }
            set { localFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the download folder exists option.
        /// </summary>
        /// <value>The download folder exists option.</value>
        public DownloadFolderExistsOption DownloadFolderExistsOption
        {
            get { return downloadFolderExistsOption; }
            set { downloadFolderExistsOption = value; }
        }

        /// <summary>
        /// Collects the column names used for the action.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects the parameter names used in this instance.
        /// </summary>
        /// <param name="refParameterNames">Referenced list containing the parameter names collected so far.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The base collection runs first, so the base's parameter names come before those of
            // the two paths. This is the only command in this file that calls the base here.
            base.CollectParameterNames(refParameterNames);
            RemoteFolderPath.CollectParameterNames(refParameterNames);
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Base validation runs first, so its errors are added to res before the errors for the
            // two paths.
            base.ValidateProperties(res, parameters);

            RemoteFolderPath.ValidateProperties(res, Resources.StringResources.ProjectDownloadFilesSourceFolder_Limited, true, parameters, this.FirstInput);
            LocalFolderPath.ValidateProperties(res, Resources.StringResources.GoogleDriveCommandFtpLocalFolderPath, true, this.Project, parameters, this.FirstInput, false);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            return Resources.StringResources.GoogleDriveDownloadFolderDescription
                + RemoteFolderPath.ToString(
                Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePath,
                Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, false, string.Empty);
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            RemoteFolderPath.Read(data.Element(Resources.StringResources.GoogleDrivdeDownloadFolderXmlTagRemoteFolderPath));
            LocalFolderPath.Read(data.Element(Resources.StringResources.GoogleDriveDownloadFileXmlTagLocalFolderPath));
            // A missing attribute yields Fail. A newly created instance holds the enum's default
            // value, because the field has no initializer.
            DownloadFolderExistsOption = XmlUtil.GetXAttributeEnumValue<DownloadFolderExistsOption>(data, Resources.StringResources.GoogleDriveDownloadFolderXmlTagDownloadFolderExistsOption, DownloadFolderExistsOption.Fail);
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            // The element is built step by step. Read finds both paths by element name, so the
            // order of the children here does not affect loading.
            XElement res = new XElement(name);
            res.Add(RemoteFolderPath.Save(Resources.StringResources.GoogleDrivdeDownloadFolderXmlTagRemoteFolderPath));
            res.Add(LocalFolderPath.Save(Resources.StringResources.GoogleDriveDownloadFileXmlTagLocalFolderPath));
            res.Add(XmlUtil.CreateAttribute(Resources.StringResources.GoogleDriveDownloadFolderXmlTagDownloadFolderExistsOption, DownloadFolderExistsOption));
            return res;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            // Both paths are cloned, and the folder-exists option is copied by value. The copy is
            // attached to the given action.
            return new GoogleDriveCommandDownloadFolder(action)
                {
                    RemoteFolderPath = RemoteFolderPath.Clone(),
                    LocalFolderPath = LocalFolderPath.Clone(),
                    DownloadFolderExistsOption = DownloadFolderExistsOption
                };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The remote folder is rendered with an empty first template and the trimmed text is
            // compared with the literal "Root" using ordinary string equality. An exact match
            // selects the root description and leaves the path out of the paragraph. Any other
            // text, such as "root" or "Root folder", is documented as a normal folder path.
            bool isroot = RemoteFolderPath.ToString(string.Empty, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, false, string.Empty).Trim() == "Root";
            Paragraph par = new Paragraph(isroot ? Resources.StringResources.GoogleDriveDownloadFolderDocumentationDescriptionRoot : Resources.StringResources.GoogleDriveDownloadFolderDescription);
            if (!isroot)
            {
                RemoteFolderPath.AddAsPathToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, string.Empty, false);
            }
            // The linking text and the local folder are added in both cases. In the root case they
            // follow the root description directly.
            par.AddText(Resources.StringResources.GoogleDriveDownloadFileText);
            LocalFolderPath.AddToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, string.Empty);
            par.AddText(Resources.StringResources.DotMarkSentence);
            step.AddParagraph(par);
        }
    }

    /// <summary>
    /// The list files Google Drive action.
    /// This action gets a list of files from a folder on Google Drive.
    /// </summary>
    [HelpTopic("googledrivecommand-listfiles")]
    [ActionCapability(ActionCapability.ListFiles)]
    public class GoogleDriveCommandListFiles : GoogleDriveCommandBase
    {
        /// <summary>
        /// The remote folder path.
        /// </summary>
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// The columns to add to the results file.
        /// </summary>
        private FileColumnCollection columns = new FileColumnCollection() { FileColumn.FileNameWithPath };

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandListFiles"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandListFiles(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the remote folder path.
        /// </summary>
        /// <value>The remote file path.</value>
        public TypifiedText RemoteFolderPath
        {
            get { return remoteFolderPath; }
            set { remoteFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the files columns.
        /// </summary>
        /// <value>The columns to include.</value>
        public FileColumnCollection Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // At least one column must be selected. An empty selection adds an error but does not
            // stop the check that follows.
            if (!Columns.Any())
            {
                res.Add(Resources.StringResources.ProjectListFilesColumns);
            }

            // These four columns are reported as not supported for Drive. A single shared error is
            // added no matter how many of them are selected. This check runs independently of the
            // empty check above, so both errors can be reported together.
            if (Columns.Contains(FileColumn.ReadOnly) ||
               Columns.Contains(FileColumn.URL) ||
               Columns.Contains(FileColumn.CreatedBy) ||
               Columns.Contains(FileColumn.ModifiedBy))
            {
                res.Add(Resources.StringResources.GoogleDriveListFilesDriveFieldsNotSupported);
            }
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            return Resources.StringResources.GoogleDriveListFilesDescription
                + RemoteFolderPath.ToString(Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePath
                , Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix
                , false, string.Empty);
        }

        /// <summary>
        /// Collects the parameter names used in this instance.
        /// </summary>
        /// <param name="refParameterNames">Referenced list containing the parameter names collected so far.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Collects the column names used in this instance.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);

            // The descriptions of the selected columns are added after the path's own references.
            // A null or empty description set adds nothing.
            if (!CollectionUtil.IsEnumerableNullOrEmpty(Columns.Descriptions))
            {
                refColumnNames.AddRange(Columns.Descriptions);
            }
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            // The list-files and list-folders commands read the remote path and the columns under
            // the same two tag constants. Save must use identical constants, or saved projects
            // will no longer load.
            RemoteFolderPath.Read(data.Element(Resources.StringResources.GoogleDrivdeDownloadFolderXmlTagRemoteFolderPath));
            // The columns are read into the existing collection instance rather than assigned a
            // new one.
            Columns.Read(data.Element(Resources.StringResources.GoogleDrivdeListFilesXmlTagColumns));

            // Loading stops with an exception when the saved columns include ReadOnly, URL or
            // CreatedBy. By that point the remote path and the columns have already been assigned,
            // so the instance is left partly read when the exception escapes.
            if (Columns.Contains(FileColumn.ReadOnly) ||
            Columns.Contains(FileColumn.URL) ||
            Columns.Contains(FileColumn.CreatedBy))
            {
                throw new Exception(Resources.StringResources.GoogleDriveListFilesDriveFieldsNotSupported);
            }
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            // The path and the columns are saved under the constants that Read expects. The column
            // collection serializes itself under its own tag.
            return new XElement(name, RemoteFolderPath.Save(Resources.StringResources.GoogleDrivdeDownloadFolderXmlTagRemoteFolderPath), Columns.Save(Resources.StringResources.GoogleDrivdeListFilesXmlTagColumns));
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            // The path and the column collection are both cloned. Editing the column selection of
            // the copy therefore leaves this step's columns unchanged.
            return new GoogleDriveCommandListFiles(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                Columns = Columns.Clone()
            };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The trimmed rendering of the remote folder is tested against "Root", "Root folder"
            // and the empty string. Any of these selects the root-folder sentence, so a blank
            // folder path is documented as a listing of the root. Any other value gets the
            // description followed by the folder.
            if (!HelperUtil.IsOneOf(RemoteFolderPath.ToString(string.Empty, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, false, string.Empty).Trim(), new object[] { "Root", "Root folder", string.Empty }))
            {
                Paragraph par = step.AddParagraph(Resources.StringResources.GoogleDriveListFilesDescription);
                RemoteFolderPath.AddAsFolderToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix);
                par.AddText(Resources.StringResources.DotMarkSentence);
            }
            else
            {
                step.AddParagraph(Resources.StringResources.FTPListFileRootFolderDocumentation);
            }

            // The column heading and the column list are always added after the folder sentence,
            // even when no column is selected.
            step.Items.Add(new Paragraph(Resources.StringResources.FTPListFilesDocumentationColumns));

            // The list items are the column descriptions in the collection's order.
            step.Items.Add(new List(Documentation.ListType.Unordered, Columns.Descriptions));
        }
    }

    /// <summary>
    /// the List Folders Google Drive action.
    /// This action gets a list of folders from Google Drive.
    /// </summary>
    [HelpTopic("googledrivecommand-listfolders")]
    [ActionCapability(ActionCapability.ListFolders)]
    public class GoogleDriveCommandListFolders : GoogleDriveCommandBase
    {
        /// <summary>
        /// The remote folder path.
        /// </summary>
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// The columns to add to the results file.
        /// </summary>
        private FolderColumnCollection columns = new FolderColumnCollection { FolderColumn.FolderNameWithPath };

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveCommandListFolders"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public GoogleDriveCommandListFolders(GoogleDriveCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets the remote folder path.
        /// </summary>
        /// <value>The remote file path.</value>
        public TypifiedText RemoteFolderPath
        {
            get { return remoteFolderPath; }
            set { remoteFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the files columns.
        /// </summary>
        /// <value>The columns to include.</value>
        public FolderColumnCollection Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        /// <summary>
        /// Validates the properties of this instance.
        /// </summary>
        /// <param name="res">Error collection.</param>
        /// <param name="parameters">Parameters of the project.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // At least one folder column must be selected. This is the only rule checked for
            // folder listings; no column is rejected.
            if (!Columns.Any())
            {
                res.Add(Resources.StringResources.ProjectListFilesColumns);
            }
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents this instance.</returns>
        public override string GetDescription()
        {
            return Resources.StringResources.GoogleDriveListFolderDescription
                + RemoteFolderPath.ToString(Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePath
                , Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix
                , false, string.Empty);
        }

        /// <summary>
        /// Collects the parameter names used in this instance.
        /// </summary>
        /// <param name="refParameterNames">Referenced list containing the parameter names collected so far.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Collects the column names used in this instance.
        /// </summary>
        /// <param name="refColumnNames">Referenced list containing the column names collected so far.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);

            // The selected folder columns are added as descriptions after the path's references. A
            // null or empty set adds nothing.
            if (!CollectionUtil.IsEnumerableNullOrEmpty(Columns.Descriptions))
            {
                refColumnNames.AddRange(Columns.Descriptions);
            }
        }

        /// <summary>
        /// Read all data from the project XML file.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void Read(XElement data)
        {
            RemoteFolderPath.Read(data.Element(Resources.StringResources.GoogleDrivdeDownloadFolderXmlTagRemoteFolderPath));
            // The folder columns are read into the existing collection rather than replaced.
            Columns.Read(data.Element(Resources.StringResources.GoogleDrivdeListFilesXmlTagColumns));
        }

        /// <summary>
        /// Save all data to the project XML file.
        /// </summary>
        /// <param name="name">The tag used for the name of the XElement.</param>
        /// <returns>XML data.</returns>
        public override XElement Save(string name)
        {
            return new XElement(name, RemoteFolderPath.Save(Resources.StringResources.GoogleDrivdeDownloadFolderXmlTagRemoteFolderPath), Columns.Save(Resources.StringResources.GoogleDrivdeListFilesXmlTagColumns));
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A copy of this instance.</returns>
        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            // The path and the folder columns are cloned so that the copy's selection can change
            // independently.
            return new GoogleDriveCommandListFolders(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                Columns = Columns.Clone()
            };
        }

        /// <summary>
        /// Generate documentation of this instance.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="proj">The project.</param>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph par;
            // This uses the same root test as the file listing. Both branches assign par, so the
            // column sentences below always have a paragraph to append to.
            if (!HelperUtil.IsOneOf(RemoteFolderPath.ToString(string.Empty, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix, false, string.Empty).Trim(), new object[] { "Root", "Root folder", string.Empty }))
            {
                par = step.AddParagraph(Resources.StringResources.GoogleDriveListFolderDocumentationRemoteFolderPath);
                RemoteFolderPath.AddAsFolderToDocumentation(par, Resources.StringResources.GoogleDriveCommandTemplateRemoteFilePathPrefix);
                par.AddText(Resources.StringResources.DotMarkSentence);
            }
            else
            {
                par = step.AddParagraph(Resources.StringResources.GoogleDriveListFolderDocumentationRoot);
            }

            // Only these two columns produce documentation text. The full-path sentence is added
            // before the name sentence.
            if (Columns.Contains(FolderColumn.FolderNameWithPath))
            {
                par.AddText(Resources.StringResources.FTPListFilesFolderNameWithPathDocumentation);
            }

            if (Columns.Contains(FolderColumn.FolderName))
            {
                par.AddText(Resources.StringResources.FTPListFilesFolderNameDocumentation);
            }
        }
    }
}
