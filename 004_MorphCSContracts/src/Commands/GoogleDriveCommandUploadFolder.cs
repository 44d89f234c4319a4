/*
 * Describes a Google Drive step that uploads one local folder into a remote folder, with an option
 * for a folder that already exists at the destination. The local path is a typified path and the
 * destination is typified text. Read and Save store both as child elements and the option as an
 * attribute, and Clone copies all three. Validation covers only the local folder, and only
 * CollectParameterNames also consults the base class.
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
    /// A description of a command to upload a single Google Drive folder.
    /// </summary>
    [HelpTopic("googledrivecommand-uploadfolder")]
    [ActionCapability(ActionCapability.UploadFolder)]
    public class GoogleDriveCommandUploadFolder : GoogleDriveCommandBase
    {
        /// <summary>
        /// This field has no initializer, so a new command holds the enum's zero value until Read
        /// runs; Read defaults a missing attribute to Fail.
        /// </summary>
        private UploadFolderExistsOption uploadFolderExistsOption;
        private TypifiedPath localFolderPath = new TypifiedPath();
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);

        public GoogleDriveCommandUploadFolder(GoogleDriveCommandAction action) : base(action)
        { }

        public TypifiedPath LocalFolderPath
        {
            get { return this.localFolderPath; }
            set { this.localFolderPath = value; }
        }

        public TypifiedText RemoteFolderPath
        {
            get { return this.remoteFolderPath; }
            set { this.remoteFolderPath = value; }
        }

        public UploadFolderExistsOption UploadFolderExistsOption
        {
            get { return this.uploadFolderExistsOption; }
            set { this.uploadFolderExistsOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.LocalFolderPath.CollectColumnNames(refColumnNames);
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Base parameters are gathered first, then the local and remote ones; CollectColumnNames
        /// does not call the base.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            base.CollectParameterNames(refParameterNames);
            this.LocalFolderPath.CollectParameterNames(refParameterNames);
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Only the local folder is checked; the last flag here is false, where the single-file
        /// upload passes true to the same call, so the two path checks are not identical.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Validate the properties.
            this.LocalFolderPath.ValidateProperties(res, Resources.LocalFolderPathText, true, this.Project, parameters, FirstInput, false);
        }

        public override string GetDescription()
        {
            // The description names only the local folder, with the no-path text passed as its
            // fallback.
            return Resources.UploadFolderText + this.LocalFolderPath.ToString(true, Resources.NoPathSpecifiedText);
        }

        public override void Read(XElement data)
        {
            this.LocalFolderPath.Read(data.Element(Resources.LocalFolderPathElementText));
            this.RemoteFolderPath.Read(data.Element(Resources.RemoteFolderPathText));
            this.UploadFolderExistsOption = data.GetXAttributeEnumValue<UploadFolderExistsOption>(Resources.UploadFolderExistsOptionText, UploadFolderExistsOption.Fail);
        }

        public override XElement Save(string name)
        {
            // The empty element is created first, then both children and the attribute are added
            // in one call, under the names Read looks up.
            XElement res = new XElement(name);

            res.Add(
                this.LocalFolderPath.Save(Resources.LocalFolderPathElementText),
                this.RemoteFolderPath.Save(Resources.RemoteFolderPathText),
                XmlUtil.CreateAttribute(Resources.UploadFolderExistsOptionText, this.UploadFolderExistsOption)
                );

            return res;
        }

        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            GoogleDriveCommandUploadFolder res = new GoogleDriveCommandUploadFolder(action);
            // Path and folder text are replaced by their own clones; the enum option copies by
            // value.
            res.LocalFolderPath = this.LocalFolderPath.Clone();
            res.RemoteFolderPath = this.RemoteFolderPath.Clone();
            res.UploadFolderExistsOption = this.UploadFolderExistsOption;
            return res;
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph r = new Paragraph(Resources.UploadFolderParagraphText);
            this.LocalFolderPath.AddToDocumentation(r, Resources.NotSpecifiedText, string.Empty);

            // Trimming first means "  /  " counts as the root, while "/Backups" is printed as a
            // file name after the folder lead-in.
            string remoteFolderPath = this.RemoteFolderPath.ToString(string.Empty, Resources.NotSpecifiedText, false).Trim();
            // The root is recognized by the exact root directory resource text, an empty value or a
            // plain slash. Every other value is printed as a folder path.
            if (remoteFolderPath == Resources.CaseSensitiveRootDirectory || string.IsNullOrEmpty(remoteFolderPath) || remoteFolderPath == "/")
            {
                r.AddText(Resources.ToRootFolderOnTheGoogleDrive);
            }
            else
            {
                r.AddText(Resources.ToFolderPathText);
                r.AddFileName(remoteFolderPath);
            }

            // A full stop closes the single sentence, and the paragraph is added to the step only
            // after that.
            r.AddText(Resources.DotText);
            step.AddParagraph(r);
        }

    }
}
