/*
 * Models deleting several OneDrive files whose paths come from a column of the first input. That
 * column is named by a plain string, not a TypifiedText, and is the command's only column
 * reference. Validation requires the name and checks it against the input's columns when the input
 * is calculated. The name is saved as an optional attribute next to the file-not-found policy.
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
    [HelpTopic("onedrivecommand-deletefiles")]
    [ActionCapability(ActionCapability.DeleteFiles)]
    public class OneDriveCommandDeleteFiles : 
        OneDriveCommandBase
    {
        /// <summary>
        /// Starts empty; Save writes it only when it is not empty.
        /// </summary>
        private string fileListColumnName = string.Empty;
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        public OneDriveCommandDeleteFiles(OneDriveCommandAction action) :
            base(action)
        {
        }

        public string FileListColumnName
        {
            get { return fileListColumnName; }
            set { fileListColumnName = value; }
        }

        public FileNotFoundOption FileNotFoundOption
        {
            get { return fileNotFoundOption; }
            set { fileNotFoundOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Adds the name as it stands, even when it is empty. CollectParameterNames is not
            // overridden, so the base no-op applies and no parameters are reported.
            refColumnNames.Add(FileListColumnName);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The name is required first. The column lookup runs only when
            // MetaDataset.IsCalculated is true for FirstInput, since that lookup reads
            // FirstInput.Dataset.
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, Strings.FileListColumnName, false);
            if (MetaDataset.IsCalculated(FirstInput))
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, FileListColumnName, null);
            }
        }

        public override string GetDescription()
        {
            return Strings.DeleteFiles + ContractsUtil.ColumnName(FileListColumnName);
        }

        public override void Read(XElement data)
        {
            // The attribute name is the property name, matching Save; a missing policy attribute
            // gives None instead of the field's initial HaltProjectExecution.
            FileListColumnName = XmlUtil.GetXAttributeValue(data, nameof(FileListColumnName), true, false);
            FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, Tags.FileNotFoundOption,
                            FileNotFoundOption.None);
        }

        public override XElement Save(string name)
        {
            // The policy attribute is always written, and the column-name attribute is added only
            // when it is not empty.
            XElement retVal = new XElement(XName.Get(name),
                XmlUtil.CreateAttribute(Tags.FileNotFoundOption, FileNotFoundOption));
            XmlUtil.AddStringAttributeIfNotEmpty(retVal, nameof(FileListColumnName), FileListColumnName, false);
            return retVal;
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {

            // No deep copy is needed, because both values are a string and an enum.
            return new OneDriveCommandDeleteFiles(action)
            {
                FileListColumnName = FileListColumnName,
                FileNotFoundOption = FileNotFoundOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            // The column name closes the first sentence, and the multi-file not-found wording
            // follows in the same paragraph.
            Paragraph para = new Paragraph(Strings.DeleteFiles + ContractsUtil.ColumnName(FileListColumnName) + Strings.TerminatingDot);
            DocumentationUtil.AddFileNotFoundAction(para, FileNotFoundOption, Strings.FilesFromDataConnectorFolder, true);
            step.AddParagraph(para);
        }
    }
}
