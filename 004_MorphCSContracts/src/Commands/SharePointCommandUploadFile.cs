/*
 * Holds the settings of a SharePoint command that uploads one local file to a remote folder, along
 * with the choice of what happens if the file already exists. The local file is a path value
 * validated against the project, and the target folder is a text value; both report the parameter
 * and column names they use. Read and Save keep the local path under the FilePath element, the
 * folder under RemoteFolderPath, and the option as an attribute. GenerateDocumentation builds a
 * single paragraph naming the file, the target folder and the exists handling.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("sharepointcommand-uploadfile")]
    [ActionCapability(ActionCapability.UploadFile)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "<Pending>")]
    public class SharePointCommandUploadFile : SharePointCommandBase
    {
        public SharePointCommandUploadFile(SharePointCommandAction action)
            : base(action)
        { }

        private TypifiedPath _localFilePath = new TypifiedPath();
        public TypifiedPath LocalFilePath { get { return _localFilePath; } set { _localFilePath = value; } }

        private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText RemoteFolderPath { get { return _remoteFolderPath; } set { _remoteFolderPath = value; } }

        /// <summary>
        /// A new command halts the project by default, but Read falls back to Overwrite when the
        /// attribute is missing.
        /// </summary>
        private FileExistsOption _fileExistsOption = FileExistsOption.HaltProjectExecution;
        public FileExistsOption FileExistsOption { get { return _fileExistsOption; } set { _fileExistsOption = value; } }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            LocalFilePath.CollectParameterNames(refParameterNames);
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            LocalFilePath.CollectColumnNames(refColumnNames);
            RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The local path is validated with the project and extra flags, while the remote
            // folder uses the shorter text overload.
            LocalFilePath.ValidateProperties(res, Resources.file_to_upload, true, Project, parameters, FirstInput, true);
            RemoteFolderPath.ValidateProperties(res, Resources.remote_folder_top, false, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // The description names only the local file, not the target folder.
            return Resources.Upload_file + LocalFilePath.ToString(true, Resources.local_file_lower);
        }

        public override void Read(XElement data)
        {
            // The local file is stored under the FilePath element, and Save writes the same name.
            LocalFilePath.Read(data.Element(XmlElement.FilePath));
            RemoteFolderPath.Read(data.Element(XmlElement.RemoteFolderPath));
            // A saved command without this attribute loads with Overwrite, not the field's
            // default.
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, XmlAttribute.FileExistsOption, FileExistsOption.Overwrite);
        }

        public override XElement Save(string name)
        {
            return new XElement(name, LocalFilePath.Save(XmlElement.FilePath), RemoteFolderPath.Save(XmlElement.RemoteFolderPath), XmlUtil.CreateAttribute(XmlAttribute.FileExistsOption, FileExistsOption));
        }

        public override SharePointCommandBase Clone(SharePointCommandAction action)
        {
            var result = new SharePointCommandUploadFile(action);
            result.LocalFilePath = LocalFilePath.Clone();
            result.RemoteFolderPath = RemoteFolderPath.Clone();
            result.FileExistsOption = FileExistsOption;
            return result;
        }

        public override void GenerateDocumentation(Documentation.Step step, Project proj)
        {
            var para = new Documentation.Paragraph(Resources.Upload_local_file);
            LocalFilePath.AddToDocumentation(para, Resources._file_path, string.Empty);
            // The folder is rendered without a prefix and trimmed, then compared with the
            // root-folder, all-sites and empty texts. A match prints the top-folder phrase; any
            // other value is printed as a file name after the within phrase.
            var remoteFolder = RemoteFolderPath.ToString(string.Empty, Resources._folder_path, false, string.Empty).Trim();
            if (remoteFolder.IsOneOf(Resources.root_folder, Resources.all_sites, string.Empty))
                para.AddText(Resources.top_folder);
            else
            {
                para.AddText(Resources.top_folder_within);
                para.AddFileName(remoteFolder);
            }
            para.AddText(Resources.column_lower);
            // The exists handling is added after the folder sentence, so it reads last in the
            // paragraph.
            DocumentationUtil.AddFileExistsAction(para, FileExistsOption);
            // The paragraph is attached only once it is complete.
            step.AddParagraph(para);
        }
    }
}
