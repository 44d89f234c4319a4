/*
 * Describes a Dropbox action step that downloads the remote files named in one input column into a
 * local folder. The column name is a plain string and is stored as an attribute. The local folder
 * is a path object that reports its own names, validates itself, and saves its own child element.
 * Read, Save and Clone handle the same two settings, and GenerateDocumentation combines them into
 * one sentence for the step.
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
    [HelpTopic("dropboxcommand-downloadfiles")]
    [ActionCapability(ActionCapability.DownloadFiles)]
    public class DropboxCommandDownloadFiles : DropboxCommandBase
    {
        //members
        string fileListColumnName = string.Empty;
        TypifiedPath localFolderPath = new TypifiedPath(true);

        //constructors
        public DropboxCommandDownloadFiles(DropboxCommandAction action) : base(action) { }

        //public properties

        public string FileListColumnName { get { return fileListColumnName; } set { fileListColumnName = value; } }

        public TypifiedPath LocalFolderPath { get { return localFolderPath; } set { localFolderPath = value; } }

        /// <summary>
        /// Only the local folder can refer to parameters; the column name is a plain string.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Adds the file list column first, then any columns the local folder path refers to.
            refColumnNames.Add(FileListColumnName);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        //public methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The column name and the local folder are validated separately into the same error
            // collection, so both problems can be reported at once.
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "File List Column Name", false);
            LocalFolderPath.ValidateProperties(res, "Local Folder Path", true, Project, parameters, FirstInput, false);
        }

        public override string GetDescription()
        {
            return "Downloads the files specified in " + ContractsUtil.ColumnName(FileListColumnName);
        }

        public override void Read(XElement data)
        {
            if (data == null)
                return;
            // The column name is an attribute, while the folder path is a child element named
            // LocalFolderPath.
            FileListColumnName = XmlUtil.GetXAttributeValue(data, "fileListColumnName", true, false);
            LocalFolderPath.Read(data.Element("LocalFolderPath"));
        }

        public override XElement Save(string name)
        {
            // The folder element is built first, and the column name attribute is then added only
            // when it is non-empty.
            XElement result = new XElement(name, LocalFolderPath.Save("LocalFolderPath"));
            XmlUtil.AddStringAttributeIfNotEmpty(result, "fileListColumnName", FileListColumnName, false);
            return result;
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // The string is copied directly, but the folder path is cloned so that the two
            // commands do not share one path object.
            return new DropboxCommandDownloadFiles(action)
            {
                FileListColumnName = FileListColumnName,
                LocalFolderPath = LocalFolderPath.Clone()
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph p;
            // Ends with "to the " so that the folder text added next completes the sentence.
            p = new Paragraph(
                "Downloads the files specified in " + ContractsUtil.ColumnName(FileListColumnName) + " to the ");
            LocalFolderPath.AddToDocumentation(p, "Parameter ", string.Empty);
            p.AddText(".");
            step.AddParagraph(p);
        }
    }
}
