/*
 * Describes a Google Drive step that uploads the files whose local paths are listed in one input
 * column, all into a single remote folder. The column name is a plain string stored as an
 * attribute, and the folder is typified text stored as a child element. Read, Save and Clone keep
 * the two in step. Validation checks only the column name, and the documentation reuses the
 * root-or-folder wording of the single-file upload.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// A description of a command to upload a collection of Google Drive files.
    /// </summary>
    [HelpTopic("googledrivecommand-uploadfiles")]
    [ActionCapability(ActionCapability.UploadFiles)]
    public class GoogleDriveCommandUploadFiles : GoogleDriveCommandBase
    {
        /// <summary>
        /// Stays empty until set or read; while it is empty, Save writes no attribute for it.
        /// </summary>
        private string fileListColumnName = string.Empty;
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

        public GoogleDriveCommandUploadFiles(GoogleDriveCommandAction action) : base(action)
        { }

        public string FileListColumnName
        {
            get { return fileListColumnName; }
            set { fileListColumnName = value; }
        }

        public TypifiedText RemoteFolderPath
        {
            get { return this.remoteFolderPath; }
            set { this.remoteFolderPath = value; }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// The list column is appended unconditionally, after any columns the remote folder
        /// references.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
            refColumnNames.Add(this.FileListColumnName);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Validate the properties.
            ValidationUtil.ValidateRequiredStringProperty(res, this.FileListColumnName, Resources.ColumnWithPathsPropertyText, false);
        }

        /// <summary>
        /// Unlike the single-file command, the description names the list column through
        /// ContractsUtil.ColumnName and never mentions the folder.
        /// </summary>
        public override string GetDescription()
        {
            return Resources.UploadFilesText + ContractsUtil.ColumnName(this.FileListColumnName);
        }

        public override void Read(XElement data)
        {
            this.FileListColumnName = data.GetXAttributeValue(Resources.ColumnWithPathsAttributeText, true, false);
            this.RemoteFolderPath.Read(data.Element(Resources.RemoteFolderPathText));
        }

        public override XElement Save(string name)
        {
            // The folder element is always written, but the column attribute is written only when
            // the name is not empty, so Read must handle the attribute being absent.
            XElement res = new XElement(name, this.RemoteFolderPath.Save(Resources.RemoteFolderPathText));
            res.AddStringAttributeIfNotEmpty(Resources.ColumnWithPathsAttributeText, this.FileListColumnName);
            return res;
        }

        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            GoogleDriveCommandUploadFiles res = new GoogleDriveCommandUploadFiles(action);
            res.FileListColumnName = this.FileListColumnName;
            res.RemoteFolderPath = this.RemoteFolderPath.Clone();
            return res;
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph r = new Paragraph(Resources.UploadFilesText + ContractsUtil.ColumnName(this.FileListColumnName));

            // The same root test as the single-file upload: after trimming, the value is compared
            // with the root resource text, "/" and the empty string, and any other value is
            // printed as a folder path.
            string remoteFolderPath = this.RemoteFolderPath.ToString(string.Empty, Resources.NotSpecifiedText, false).Trim();
            if (HelperUtil.IsOneOf(remoteFolderPath, Resources.CaseSensitiveRootDirectory, "/", string.Empty))
            {
                r.AddText(Resources.ToRootFolderOnTheGoogleDrive);
            }
            else
            {
                r.AddText(Resources.ToFolderPathText);
                r.AddFileName(remoteFolderPath);
            }

            r.AddText(Resources.DotText);
            step.AddParagraph(r);
        }

    }
}
