/*
 * Describes a command that copies or moves every file listed in one column to a destination
 * folder, depending on Mode. The column is stored by name as a plain string, and the folder is
 * stored as a path. The command also records what happens when a file with the same name already
 * exists in the destination. Column and parameter collection, validation, XML reading and saving,
 * and cloning all cover these values. The two text methods describe the column by name and the
 * folder by its path.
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
    [HelpTopic("filecommand-copymovefiles")]
    [ActionCapabilityAttribute(ActionCapability.CopyFiles)]
    [ActionCapabilityAttribute(ActionCapability.MoveFiles)]
    public class FileCommandCopyMoveFiles : FileCommandBase
    {
        #region Properties

        /// <summary>
        /// Starts as Copy, which is also Read's fallback, so a new command and one read without a
        /// Mode attribute agree.
        /// </summary>
        private FileCopyMoveMode mode = FileCopyMoveMode.Copy;
        /// <summary>
        /// An empty string means no column has been chosen yet. ValidateProperties reports this
        /// case.
        /// </summary>
        private string fileListColumnName = string.Empty;
        private TypifiedPath destinationPath = new TypifiedPath(true);
        /// <summary>
        /// A new command halts on a name clash. Read falls back to Overwrite when the attribute is
        /// absent.
        /// </summary>
        private FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        #endregion

        public FileCommandCopyMoveFiles(FileCommandAction action) : base(action) { /* left empty */ }

        public FileCopyMoveMode Mode { get { return this.mode; } set { this.mode = value; } }
        public string FileListColumnName { get { return this.fileListColumnName; } set { this.fileListColumnName = value; } }
        public TypifiedPath DestinationPath { get { return this.destinationPath; } set { this.destinationPath = value; } }
        public FileExistsOptionWithRename FileExistsOption { get { return this.fileExistsOption; } set { this.fileExistsOption = value; } }


        #region Overrides
        /// <summary>
        /// Only the destination path contributes parameters, because the file list is a column name
        /// and not a parameter.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.DestinationPath.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.DestinationPath.CollectColumnNames(refColumnNames);
            // The column name is appended after the destination's columns, exactly as stored. It
            // is added even when empty, with no check for duplicates.
            refColumnNames.Add(this.FileListColumnName);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            //fileListColumnName: validate type in ('Column')
            ValidationUtil.ValidateRequiredStringProperty(res, this.FileListColumnName, "File list column");
            //destinationPath: validate type in ('Folder path')
            this.DestinationPath.ValidateProperties(res, "Destination path", true, this.Project, parameters, this.FirstInput, false);
        }

        public override string GetDescription()
        {
            // For example, Copy gives "Copy all files in column " + the column as
            // ContractsUtil.ColumnName renders it + " to " + the folder text.
            return (this.Mode == FileCopyMoveMode.Copy ? "Copy" : "Move") +
                    " all files in column " + ContractsUtil.ColumnName(this.FileListColumnName) + " to " + this.DestinationPath.ToString(true, "folder ");
        }

        public override void Read(XElement data)
        {
            this.Mode = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.Mode, FileCopyMoveMode.Copy);
            // The column name is read from an attribute and not from a child element. Save writes
            // it the same way.
            this.FileListColumnName = XmlUtil.GetXAttributeValue(data, EntityVariableName.FileListColumnName, true);
            this.DestinationPath.Read(data.Element(EntityVariableName.DestinationPath));
            this.FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.FileExistsOption, FileExistsOptionWithRename.Overwrite);
        }


        public override XElement Save(string name)
        {
            return new XElement(name, XmlUtil.CreateAttribute(EntityVariableName.Mode, this.Mode),
                                XmlUtil.CreateAttribute(EntityVariableName.FileListColumnName, this.FileListColumnName),
                                this.DestinationPath.Save(EntityVariableName.DestinationPath),
                                XmlUtil.CreateAttribute(EntityVariableName.FileExistsOption, this.FileExistsOption));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Strings are immutable, so the clone can share FileListColumnName and still stay
            // independent. The destination path is cloned.
            return new FileCommandCopyMoveFiles(action)
            {
                Mode = this.Mode,
                FileListColumnName = this.FileListColumnName,
                DestinationPath = this.DestinationPath.Clone(),
                FileExistsOption = this.FileExistsOption
            };
        }


        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText((this.Mode == FileCopyMoveMode.Copy ? "Copy" : "Move") +
                         " all files in column " + ContractsUtil.ColumnName(this.FileListColumnName));
            step.Description.AddText(" to ");
            // The destination is rendered in its folder form, with the "folder " prefix.
            this.DestinationPath.AddFolderToDocumentation(step.Description, "folder ");
            step.Description.AddText(".");
            // Uses the same HelperUtil.Choose call with the phrase order overwrite, rename, halt
            // as the single-file command, so the same enum value gives the same sentence.
            step.AddParagraph("If a file with the same name exists in the destination folder" + HelperUtil.Choose((int)this.FileExistsOption, " it will be overwritten", " it will be renamed automatically", " the project execution will be halted") + ".");
        }

        #endregion
    }
}
