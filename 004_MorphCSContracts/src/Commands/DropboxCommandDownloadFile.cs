/*
 * Describes a Dropbox action step that downloads one remote file into a local folder, with a rule
 * for when the file already exists locally. The remote path and the local folder are objects that
 * each report their own column and parameter names, validate themselves, and read and save their
 * own child elements. The exists option travels as an XML attribute beside those elements.
 * GenerateDocumentation writes both paths and the exists rule into a single paragraph of the step,
 * and Clone copies both path objects onto a command for another action.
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
    [HelpTopic("dropboxcommand-downloadfile")]
    [ActionCapability(ActionCapability.DownloadFile)]
    public class DropboxCommandDownloadFile : DropboxCommandBase
    {
        //members

        TypifiedText remoteFilePath = new TypifiedText(TypifiedTextType.Text);
        TypifiedPath localFolderPath = new TypifiedPath(true);
        /// <summary>
        /// A new command halts the project when the local file exists, but Read uses Overwrite when
        /// the attribute is missing, so older XML without it loads as overwrite.
        /// </summary>
        FileExistsOption fileExistsOption = FileExistsOption.HaltProjectExecution;

        //constructors

        public DropboxCommandDownloadFile(DropboxCommandAction action) : base(action) { }

        //public properties

        public TypifiedText RemoteFilePath { get { return remoteFilePath; } set { remoteFilePath = value; } }

        public TypifiedPath LocalFolderPath { get { return localFolderPath; } set { localFolderPath = value; } }

        public FileExistsOption FileExistsOption { get { return fileExistsOption; } set { fileExistsOption = value; } }


        //public methods

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Both paths may refer to columns, so each adds its own names to the same list.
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
            RemoteFilePath.ValidateProperties(res, "Remote File Path", true, parameters, FirstInput);
            // The local folder check also receives the Project, which the remote path check does
            // not, because a local path may depend on project settings.
            LocalFolderPath.ValidateProperties(res, "Local Folder Path", true, Project, parameters, FirstInput, false);
        }

        public override string GetDescription()
        {
            return "Downloads the " + RemoteFilePath.ToString("Parameter '", "'");
        }

        public override void Read(XElement data)
        {
            if (data == null)
                return;
            // Child element names here must match those used in Save.
            RemoteFilePath.Read(data.Element("RemoteFilePath"));
            LocalFolderPath.Read(data.Element("LocalFolderPath"));
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, "fileExistsOption", FileExistsOption.Overwrite);
        }

        public override XElement Save(string name)
        {
            // The two paths become child elements and the option an attribute of the same element.
            return new XElement(name, new object[]{
                RemoteFilePath.Save("RemoteFilePath"),
                LocalFolderPath.Save("LocalFolderPath"),
                XmlUtil.CreateAttribute("fileExistsOption", FileExistsOption)
            });
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // Both path objects are cloned, while the enum option is copied as a value.
            return new DropboxCommandDownloadFile(action)
            {
                RemoteFilePath = RemoteFilePath.Clone(),
                LocalFolderPath = LocalFolderPath.Clone(),
                FileExistsOption = FileExistsOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph p;
            p = new Paragraph("Downloads the ");
            RemoteFilePath.AddAsPathToDocumentation(p, "Parameter ", string.Empty);
            p.AddText(" remote file to ");
            LocalFolderPath.AddToDocumentation(p, "Parameter ", string.Empty);
            p.AddText(".");
            // Adds the sentence for the chosen exists behaviour to the end of the same paragraph,
            // after the full stop.
            DocumentationUtil.AddFileExistsAction(p, FileExistsOption);
            step.AddParagraph(p);
        }
    }
}
