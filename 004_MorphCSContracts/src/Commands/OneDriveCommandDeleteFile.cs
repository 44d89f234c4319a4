/*
 * Models deleting one OneDrive file, given by a remote path, with a policy for a file that is not
 * found. The path drives column and parameter collection, validation and the XML child element
 * under Tags.RemoteFile, while the policy is stored as an attribute. Documentation is built as one
 * paragraph that ends with the file-not-found policy text.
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
    [HelpTopic("onedrivecommand-deletefile")]
    [ActionCapability(ActionCapability.DeleteFile)]
    public class OneDriveCommandDeleteFile : OneDriveCommandBase
    {
        private TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Initial policy for a new command; Read replaces it and falls back to None when the
        /// attribute is absent.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;
        public OneDriveCommandDeleteFile(OneDriveCommandAction action) :
            base(action)
        {
        }

        public TypifiedText RemoteFilePath
        {
            get { return remoteFilePath; }
            set { remoteFilePath = value; }
        }

        public FileNotFoundOption FileNotFoundOption
        {
            get { return fileNotFoundOption; }
            set { fileNotFoundOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFilePath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFilePath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {

            // The remote path is the only property validated, and any findings go into res.
            RemoteFilePath.ValidateProperties(res, Strings.RemoteFilePath, true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // The short description shows the path after the From label and nothing about the
            // policy.
            return Strings.DeleteFile + RemoteFilePath.ToString(Strings.From, Strings.Empty, false, string.Empty);
        }

        public override void Read(XElement data)
        {
            RemoteFilePath.Read(data.Element(XName.Get(Tags.RemoteFile)));
            FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, Tags.FileNotFoundOption,
                            FileNotFoundOption.None);
        }

        public override XElement Save(string name)
        {
            return new XElement(
                XName.Get(name),
                RemoteFilePath.Save(Tags.RemoteFile),
                XmlUtil.CreateAttribute(Tags.FileNotFoundOption, FileNotFoundOption));
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            // The path is cloned, so edits to the copy do not reach this command; the enum is
            // copied by value.
            return new OneDriveCommandDeleteFile(action)
            {
                RemoteFilePath = RemoteFilePath.Clone(),
                FileNotFoundOption = FileNotFoundOption
            };
        }
        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph para = new Paragraph(Strings.DeleteFile);
            RemoteFilePath.AddAsPathToDocumentation(para, Strings.Empty, string.Empty, false);
            // The sentence is closed before DocumentationUtil adds the policy text with the
            // connector-folder wording and false as its last argument; the multi-file command
            // passes true here.
            para.AddText(Strings.TerminatingDot, null);
            DocumentationUtil.AddFileNotFoundAction(para, FileNotFoundOption, Strings.FromDataConnectorFolder, false);
            step.AddParagraph(para);
        }
    }
}
