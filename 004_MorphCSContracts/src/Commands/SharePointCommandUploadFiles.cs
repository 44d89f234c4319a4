/*
 * Holds the settings of a SharePoint command that uploads files whose paths are read from a data
 * flow column into a remote folder. The column name is a plain string stored as an attribute; it
 * is reported by CollectColumnNames and required by validation. Only the remote folder contributes
 * parameter names. GenerateDocumentation writes one paragraph naming the column and the target
 * folder, using the same root-folder check as the other upload commands.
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
    [HelpTopic("sharepointcommand-uploadfiles")]
    [ActionCapability(ActionCapability.UploadFiles)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "<Pending>")]
    public class SharePointCommandUploadFiles : SharePointCommandBase
    {
        public SharePointCommandUploadFiles(SharePointCommandAction action)
            : base(action)
        { }

        /// <summary>
        /// Empty by default, so validation reports the column as missing until a name is set.
        /// </summary>
        private string _fileListColumnName = string.Empty;
        public string FileListColumnName { get { return _fileListColumnName; } set { _fileListColumnName = value; } }

        private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText RemoteFolderPath { get { return _remoteFolderPath; } set { _remoteFolderPath = value; } }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);
            // The column name is added even when it is empty, with no check first.
            refColumnNames.Add(FileListColumnName);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The column name is required; an empty value adds an error.
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, Resources.filepath_column, false);
            RemoteFolderPath.ValidateProperties(res, Resources.remote_folder_path, false, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            return Resources.Upload_file_from_column + ContractsUtil.ColumnName(FileListColumnName);
        }

        public override void Read(XElement data)
        {
            // The column name is read from an attribute; the folder is read from a child element.
            FileListColumnName = XmlUtil.GetXAttributeValue(data, XmlAttribute.FileListColumnName, true, false);
            RemoteFolderPath.Read(data.Element(XmlElement.RemoteFolderPath));
        }

        public override XElement Save(string name)
        {
            var result = new XElement(name, RemoteFolderPath.Save(XmlElement.RemoteFolderPath));
            // The attribute is written only when the column name is not empty.
            XmlUtil.AddStringAttributeIfNotEmpty(result, XmlAttribute.FileListColumnName, FileListColumnName, false);
            return result;
        }

        public override SharePointCommandBase Clone(SharePointCommandAction action)
        {
            var result = new SharePointCommandUploadFiles(action);
            // The string is assigned directly, while the folder text is cloned so the copy can be
            // edited on its own.
            result.FileListColumnName = FileListColumnName;
            result.RemoteFolderPath = RemoteFolderPath.Clone();
            return result;
        }

        public override void GenerateDocumentation(Documentation.Step step, Project proj)
        {
            // The paragraph opens with the same wording as GetDescription.
            var para = new Documentation.Paragraph(Resources.Upload_file_from_column + ContractsUtil.ColumnName(FileListColumnName));
            // A blank path, or one matching the root-folder or all-sites text, prints the
            // top-folder phrase; any other value is named as a file after the within phrase.
            var remoteFolder = RemoteFolderPath.ToString(string.Empty, Resources._folder_path, false, string.Empty).Trim();
            if (remoteFolder.IsOneOf(Resources.root_folder, Resources.all_sites, string.Empty))
                para.AddText(Resources.top_folder);
            else
            {
                para.AddText(Resources.top_folder_within);
                para.AddFileName(remoteFolder);
            }
            para.AddText(Resources.column_lower);
            step.AddParagraph(para);
        }
    }
}
