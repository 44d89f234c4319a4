/*
 * Holds the settings of a SharePoint command that uploads a local folder to a remote folder, along
 * with the choice of what happens if the folder already exists. The local folder is a path value
 * validated against the project, and the target is a text value. Unlike the other commands here,
 * CollectParameterNames first calls the base implementation. Read and Save keep the local path
 * under the FolderPath element, the target under RemoteFolderPath, and the option as an attribute.
 * GenerateDocumentation writes one paragraph describing the folder and its target.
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
    [HelpTopic("sharepointcommand-uploadfolder")]
    [ActionCapability(ActionCapability.UploadFolder)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "<Pending>")]
    public class SharePointCommandUploadFolder : SharePointCommandBase
    {
        public SharePointCommandUploadFolder(SharePointCommandAction action)
            : base(action)
        { }

        private TypifiedPath _localFolderPath = new TypifiedPath();
        public TypifiedPath LocalFolderPath { get { return _localFolderPath; } set { _localFolderPath = value; } }

        private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText RemoteFolderPath { get { return _remoteFolderPath; } set { _remoteFolderPath = value; } }

        /// <summary>
        /// Has no initializer, so a new command holds the enum's default value until it is set or
        /// read; Read falls back to Fail when the attribute is absent.
        /// </summary>
        private UploadFolderExistsOption _uploadFolderExistsOption;
        public UploadFolderExistsOption UploadFolderExistsOption { get { return _uploadFolderExistsOption; } set { _uploadFolderExistsOption = value; } }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            LocalFolderPath.CollectColumnNames(refColumnNames);
            RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The base names are added first, so they come before the two path values' names in
            // the list.
            base.CollectParameterNames(refParameterNames);
            LocalFolderPath.CollectParameterNames(refParameterNames);
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both paths are checked against the given parameters and the first input; the local
            // path is also checked with the project.
            LocalFolderPath.ValidateProperties(res, Resources.local_folder_path, true, Project, parameters, FirstInput, false);
            RemoteFolderPath.ValidateProperties(res, Resources.remote_folder_top, false, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // The description names only the local folder.
            return Resources.Upload_folder + LocalFolderPath.ToString(true, Resources.local_folder_lower);
        }

        public override void Read(XElement data)
        {
            // The local folder is stored under the FolderPath element, and Save writes the same
            // name.
            LocalFolderPath.Read(data.Element(XmlElement.FolderPath));
            RemoteFolderPath.Read(data.Element(XmlElement.RemoteFolderPath));
            UploadFolderExistsOption = XmlUtil.GetXAttributeEnumValue<UploadFolderExistsOption>(data, XmlAttribute.UploadFolderExistsOption, UploadFolderExistsOption.Fail);
        }

        public override XElement Save(string name)
        {
            // The element is created empty and then filled, which gives the same result as passing
            // the content to the constructor.
            var result = new XElement(name);
            result.Add(LocalFolderPath.Save(XmlElement.FolderPath), RemoteFolderPath.Save(XmlElement.RemoteFolderPath), XmlUtil.CreateAttribute(XmlAttribute.UploadFolderExistsOption, UploadFolderExistsOption));
            return result;
        }

        public override SharePointCommandBase Clone(SharePointCommandAction action)
        {
            var result = new SharePointCommandUploadFolder(action);
            result.LocalFolderPath = LocalFolderPath.Clone();
            result.RemoteFolderPath = RemoteFolderPath.Clone();
            // The enum option is copied directly, while both paths are cloned.
            result.UploadFolderExistsOption = UploadFolderExistsOption;
            return result;
        }

        public override void GenerateDocumentation(Documentation.Step step, Project proj)
        {
            var para = new Documentation.Paragraph(Resources.Upload_local_folder);
            LocalFolderPath.AddToDocumentation(para, Resources._folder_path, string.Empty);
            // A trimmed folder text that is empty or matches the root-folder or all-sites text
            // prints the top-folder phrase; otherwise the folder is named after the within phrase.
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
