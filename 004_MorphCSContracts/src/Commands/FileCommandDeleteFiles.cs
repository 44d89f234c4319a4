/*
 * Describes a command that deletes every file listed in one column and records what to do if any
 * of them is missing. The column is kept as a plain name string. It is the only value this command
 * adds to column collection, and its presence is what validation checks. Read and Save store both
 * values as attributes. Clone copies them onto a command bound to another action.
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
    [HelpTopic("filecommand-deletefiles")]
    [ActionCapabilityAttribute(ActionCapability.DeleteFiles)]
    public class FileCommandDeleteFiles : FileCommandBase
    {
        #region Properties

        /// <summary>
        /// An empty string means no column has been chosen yet. ValidateProperties reports this
        /// case.
        /// </summary>
        private string fileListColumnName = string.Empty;
        /// <summary>
        /// A new command starts at HaltProjectExecution. Read uses None when the attribute is
        /// absent.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        #endregion

        public FileCommandDeleteFiles(FileCommandAction action) : base(action) { /* left empty */ }

        public string FileListColumnName { get { return this.fileListColumnName; } set { this.fileListColumnName = value; } }
        public FileNotFoundOption FileNotFoundOption { get { return this.fileNotFoundOption; } set { this.fileNotFoundOption = value; } }

        #region Overrides
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The name is appended exactly as stored, even when it is empty, with no duplicate
            // check.
            refColumnNames.Add(this.FileListColumnName);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            //fileListColumnName: validate type in ('Column')
            ValidationUtil.ValidateRequiredStringProperty(res, this.FileListColumnName, "File list column");
        }

        public override string GetDescription()
        {
            return "Delete all files in column " + ContractsUtil.ColumnName(this.FileListColumnName);
        }

        public override void Read(XElement data)
        {
            // Both values are attributes on the same element. These are the names Save writes.
            this.FileListColumnName = XmlUtil.GetXAttributeValue(data, EntityVariableName.FileListColumnName, true);
            this.FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.FileNotFoundOption, FileNotFoundOption.None);
        }


        public override XElement Save(string name)
        {
            return new XElement(name, XmlUtil.CreateAttribute(EntityVariableName.FileListColumnName, this.FileListColumnName),
                                XmlUtil.CreateAttribute(EntityVariableName.FileNotFoundOption, this.FileNotFoundOption));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Strings are immutable, so sharing FileListColumnName keeps the clone independent.
            // The option is copied by value.
            return new FileCommandDeleteFiles(action) 
            { 
                FileListColumnName = this.FileListColumnName,
                FileNotFoundOption = this.FileNotFoundOption
            };
        }


        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Delete all files in column " + ContractsUtil.ColumnName(this.FileListColumnName) + ".");
            // The lead-in says "any of the files" because the option applies to each file in the
            // column.
            step.AddParagraph(DocumentationUtil.GetDocumentation(null, this.FileNotFoundOption, "If any of the files does not exist, ", true));
        }

        #endregion
    }
}
