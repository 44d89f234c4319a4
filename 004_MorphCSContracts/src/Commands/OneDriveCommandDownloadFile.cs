/*
 * Models downloading a OneDrive file to a local folder. The remote file is a TypifiedText, the
 * local target a TypifiedPath, and a policy covers a file that already exists locally. Both paths
 * feed column and parameter collection, validation and the XML round-trip under Tags.RemoteFile
 * and Tags.LocalFolder, with the policy saved as an attribute. The short description names only
 * the remote file, while the documentation also names the local folder and the policy.
 */
using System.Collections.Generic;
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
    [HelpTopic("onedrivecommand-downloadfile")]
    [ActionCapability(ActionCapability.DownloadFile)]
    public class OneDriveCommandDownloadFile
        : OneDriveCommandBase
    {
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Backs LocalFolderPath despite its name; it is constructed with true, unlike the
        /// parameterless TypifiedPath of the upload command.
        /// </summary>
        private TypifiedPath finalFilePath = new TypifiedPath(true);
        /// <summary>
        /// Initial policy for a new command; Read uses Overwrite when the attribute is missing.
        /// </summary>
        private FileExistsOption fileExistsOption = FileExistsOption.HaltProjectExecution;

        public OneDriveCommandDownloadFile(OneDriveCommandAction action) :
            base(action)
        {
        }

        public TypifiedText RemoteFilePath
        {
            get { return remoteFilePath; }
            set { remoteFilePath = value; }
        }

        public TypifiedPath LocalFolderPath
        {
            get { return finalFilePath; }
            set { finalFilePath = value; }
        }

        public FileExistsOption FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFilePath.CollectColumnNames(refColumnNames);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFilePath.CollectParameterNames(refParameterNames);
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The remote path is checked with the parameters and the first input, while the local
            // folder also gets the project and takes false as its last flag, where the upload
            // command passes true.
            RemoteFilePath.ValidateProperties(res, Strings.RemoteFilePath, true, parameters, FirstInput);
            LocalFolderPath.ValidateProperties(res, Strings.LocalFilePath, true, Project, parameters, FirstInput, false);
        }

        public override string GetDescription()
        {
            return Strings.DownloadFile + RemoteFilePath.ToString(Strings.From, Strings.Empty, false, string.Empty);
        }

        public override void Read(XElement data)
        {
            // The tags must match those used by Save, or the paths will not load back.
            RemoteFilePath.Read(data.Element(XName.Get(Tags.RemoteFile)));
            LocalFolderPath.Read(data.Element(XName.Get(Tags.LocalFolder)));
            FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, Tags.FileExistsOption, FileExistsOption.Overwrite);
        }

        public override XElement Save(string name)
        {
            return new XElement(
                XName.Get(name),
                RemoteFilePath.Save(Tags.RemoteFile),
                LocalFolderPath.Save(Tags.LocalFolder),
                XmlUtil.CreateAttribute(Tags.FileExistsOption, FileExistsOption));
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            // Both paths are cloned so that editing the copy does not change this command; the
            // enum is copied by value.
            return new OneDriveCommandDownloadFile(action)
            {
                RemoteFilePath = RemoteFilePath.Clone(),
                LocalFolderPath = LocalFolderPath.Clone(),
                FileExistsOption = FileExistsOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            // A single paragraph names the remote file, then the local folder, then a dot, and
            // DocumentationUtil appends the file-exists policy before the paragraph is attached to
            // the step.
            Paragraph para = new Paragraph(Strings.DownloadFile);
            RemoteFilePath.AddAsPathToDocumentation(para, Strings.Empty, string.Empty, false);
            para.AddText(Strings.ToFolder, null);
            LocalFolderPath.AddToDocumentation(para, Strings.Empty, string.Empty);
            para.AddText(Strings.TerminatingDot, null);
            DocumentationUtil.AddFileExistsAction(para, FileExistsOption);
            step.AddParagraph(para);
        }
    }
}
