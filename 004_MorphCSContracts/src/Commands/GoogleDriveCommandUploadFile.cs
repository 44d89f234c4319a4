/*
 * Describes a Google Drive step that uploads one local file into a remote folder. It keeps a
 * typified local path, typified remote folder text and an option for a file that already exists.
 * Persistence, cloning and the collect methods handle these fields, but validation looks only at
 * the local path. GenerateDocumentation builds one paragraph: the local file, then either the
 * Drive root or the given remote folder, then the file-exists behaviour.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// A description of a command to upload a single Google Drive file.
    /// </summary>
    [HelpTopic("googledrivecommand-uploadfile")]
    [ActionCapability(ActionCapability.UploadFile)]
    public class GoogleDriveCommandUploadFile : GoogleDriveCommandBase
    {
        private TypifiedPath localFilePath = new TypifiedPath();
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// A new command halts the project on an existing file, but Read falls back to Overwrite
        /// when the attribute is absent, so the two defaults differ.
        /// </summary>
        private FileExistsOption fileExistsOption = FileExistsOption.HaltProjectExecution;

        public GoogleDriveCommandUploadFile(GoogleDriveCommandAction action) : base(action)
        { }

        public TypifiedPath LocalFilePath
        {
            get { return this.localFilePath; }
            set { this.localFilePath = value; }
        }

        public TypifiedText RemoteFolderPath
        {
            get { return this.remoteFolderPath; }
            set { this.remoteFolderPath = value; }
        }

        public FileExistsOption FileExistsOption
        {
            get { return this.fileExistsOption; }
            set { this.fileExistsOption = value; }
        }

        /// <summary>
        /// Local path columns are appended before remote folder columns; the file-exists option
        /// contributes none.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.LocalFilePath.CollectColumnNames(refColumnNames);
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.LocalFilePath.CollectParameterNames(refParameterNames);
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Only the local file path is checked, against the project, parameters and first input; an
        /// empty remote folder passes validation, and the documentation then reports it as the
        /// root.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Validate the properties.
            this.LocalFilePath.ValidateProperties(res, Resources.LocalFilePathText, true, this.Project, parameters, FirstInput, true);
        }

        public override string GetDescription()
        {
            // The description shows the local path, with the no-path text passed as its fallback;
            // the remote folder is not part of it.
            return Resources.UploadFileText + this.LocalFilePath.ToString(true, Resources.NoPathSpecifiedText);
        }

        public override void Read(XElement data)
        {
            this.LocalFilePath.Read(data.Element(Resources.LocalFilePathElementText));
            // The remote folder element shares its resource name with Save, so the two must stay
            // in step.
            this.RemoteFolderPath.Read(data.Element(Resources.RemoteFolderPathText));
            this.FileExistsOption = data.GetXAttributeEnumValue<FileExistsOption>(Resources.FileExistsOptionText, FileExistsOption.Overwrite);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                this.LocalFilePath.Save(Resources.LocalFilePathElementText),
                this.RemoteFolderPath.Save(Resources.RemoteFolderPathText),
                XmlUtil.CreateAttribute(Resources.FileExistsOptionText, this.FileExistsOption)
                );
        }

        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            GoogleDriveCommandUploadFile res = new GoogleDriveCommandUploadFile(action);
            // Path and folder text get their own clones so the copy does not hold the same
            // objects; the enum copies by value.
            res.LocalFilePath = this.LocalFilePath.Clone();
            res.RemoteFolderPath = this.RemoteFolderPath.Clone();
            res.FileExistsOption = this.FileExistsOption;
            return res;
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph r = new Paragraph(Resources.UploadFileParagraphText);
            this.LocalFilePath.AddToDocumentation(r, Resources.NotSpecifiedText, string.Empty);

            // The folder is rendered unquoted and then trimmed, so " / " becomes "/" and joins the
            // root candidates passed below, while a value like "Reports/Monthly" is printed as a
            // file name after the folder lead-in.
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

            // The full stop closes the upload sentence before the file-exists sentence is
            // appended, and the paragraph is added to the step only once it is complete.
            r.AddText(Resources.DotText);

            DocumentationUtil.AddFileExistsAction(r, this.FileExistsOption);
            step.AddParagraph(r);
        }

    }
}
