/*
 * Describes a Dropbox action step that deletes the files named in one column of the incoming data,
 * and what to do when such a file is missing. Read fills the command from XML and Save writes it
 * back under the same attribute names, so the two must change together. Clone copies the settings
 * onto a command bound to another action. ValidateProperties, GetDescription and
 * GenerateDocumentation turn the same two settings into error messages and readable text, and
 * CollectColumnNames reports the column the step depends on.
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
    [HelpTopic("dropboxcommand-deletefiles")]
    [ActionCapability(ActionCapability.DeleteFiles)]
    public class DropboxCommandDeleteFiles : DropboxCommandBase
    {
        //members
        string fileListColumnName = string.Empty;
        /// <summary>
        /// A newly constructed command halts the project on a missing file, but Read falls back to
        /// None when the fileNotFoundOption attribute is absent, so the two starting points differ.
        /// </summary>
        FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        //constructors
        public DropboxCommandDeleteFiles(DropboxCommandAction action) : base(action) { }

        //public properties

        public string FileListColumnName { get { return fileListColumnName; } set { fileListColumnName = value; } }

        public FileNotFoundOption FileNotFoundOption { get { return fileNotFoundOption; } set { fileNotFoundOption = value; } }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The file list column is the only input this command reads, so its name is the only
            // one it contributes.
            refColumnNames.Add(FileListColumnName);
        }

        //public methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "File List Column Name", false);
        }

        public override string GetDescription()
        {
            return "Deletes the files specified in " + ContractsUtil.ColumnName(FileListColumnName);
        }

        public override void Read(XElement data)
        {
            // A null element leaves the current values in place, which for a new command are the
            // field initialisers.
            if (data == null)
                return;
            FileListColumnName = XmlUtil.GetXAttributeValue(data, "fileListColumnName", true, false);
            FileNotFoundOption = XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>(data, "fileNotFoundOption", FileNotFoundOption.None);
        }

        public override XElement Save(string name)
        {
            // The option attribute is always written; the column name is added afterwards only
            // when it is non-empty, so a blank name leaves no fileListColumnName attribute for
            // Read to find.
            XElement result = new XElement(name,
                XmlUtil.CreateAttribute("fileNotFoundOption", FileNotFoundOption));
            XmlUtil.AddStringAttributeIfNotEmpty(result, "fileListColumnName", FileListColumnName, false);
            return result;
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // Strings and enum values can be copied as they are; the copy is tied to the action
            // passed in, not to this command's action.
            return new DropboxCommandDeleteFiles(action)
            {
                FileListColumnName = FileListColumnName,
                FileNotFoundOption = FileNotFoundOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            Paragraph p;
            p = new Paragraph(
                "Deletes the files specified in " + ContractsUtil.ColumnName(FileListColumnName) + ".");
            // Appends the sentence for the chosen missing-file behaviour to the same paragraph,
            // and the leading two spaces keep it apart from the first sentence.
            DocumentationUtil.AddFileNotFoundAction(p, FileNotFoundOption, "  When a referenced file is not found, ", true);
            step.AddParagraph(p);
        }
    }
}
