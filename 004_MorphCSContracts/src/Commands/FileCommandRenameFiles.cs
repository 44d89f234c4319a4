using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Represents a command which renames a list of files.
    /// </summary>
    [HelpTopic("filecommand-renamefiles")]
    [ActionCapability(ActionCapability.RenameFiles)]
    public class FileCommandRenameFiles : FileCommandBase
    {
        #region Fields (3)

        /// <summary>
        /// Both column names start empty, so a new command fails the required-name checks until
        /// both are set.
        /// </summary>
        private String fileListColumnName = String.Empty;
        private String newNamesColumnName = String.Empty;
        private FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the FileCommandRenameFiles class.
        /// </summary>
        /// <param name="action">Parent action.</param>
        public FileCommandRenameFiles(FileCommandAction action)
            : base(action)
        {

        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// Gets or sets name of the column which contains file names.
        /// </summary>
        public String FileListColumnName
        {
            get { return fileListColumnName; }
            set { fileListColumnName = value; }
        }

        /// <summary>
        /// Gets or sets name of the column which contains new file names for the files.
        /// </summary>
        public String NewNamesColumnName
        {
            get { return newNamesColumnName; }
            set { newNamesColumnName = value; }
        }

        /// <summary>
        /// Gets or sets behaviour if we rename a file, and a file with the same name already exists.
        /// </summary>
        public FileExistsOptionWithRename FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        #endregion Properties

        #region Methods (7)

        // Public Methods (7) 

        /// <summary>
        /// Collect list of all column names used in this step.
        /// </summary>
        /// <param name="refColumnNames">Column name collection to which new column names should be added.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Both names are added as they stand, even when empty. Names already in the list are
            // not deduplicated.
            refColumnNames.AddRange(new string[] { FileListColumnName, NewNamesColumnName });
        }

        /// <summary>
        /// Validate properties of command.
        /// </summary>
        /// <param name="res">Error collection used when storing any error found.</param>
        /// <param name="parameters">Parameter collection used to get parameter values.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "File list column name", false);
            ValidationUtil.ValidateRequiredStringProperty(res, NewNamesColumnName, "New names column name", false);
            // String == is ordinal and case-sensitive, so names that differ only in case pass. Two
            // empty names are equal, so an unset command reports this error besides both
            // required-name errors.
            if (FileListColumnName == NewNamesColumnName)
                res.Add("File name and new name fields can't be the same.");
        }

        /// <summary>
        /// Returns string representation of current file command.
        /// </summary>
        /// <returns>String representation of current file command</returns>
        public override String GetDescription()
        {
            return "Rename files using column \"" + FileListColumnName + "\" as file path and column \"" + NewNamesColumnName + "\" as new file name";
        }

        /// <summary>
        /// Read properties representing current file command.
        /// </summary>
        /// <param name="data">XML data representing current file command</param>
        public override void Read(XElement data)
        {
            FileListColumnName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, "FileListColumnName", true, false);
            NewNamesColumnName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, "NewNamesColumnName", true, false);
            // The fallback is Overwrite, while a new instance starts at HaltProjectExecution.
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "FileExistsOption", FileExistsOptionWithRename.Overwrite);
        }

        /// <summary>
        /// Generate XML data from current file command.
        /// </summary>
        /// <param name="name">Default name of element</param>
        /// <returns>XML data representing data from current file command</returns>
        public override XElement Save(String name)
        {
            // All three attributes are written even when a column name is empty.
            // FileCommandZipListOfFiles instead omits an empty column name.
            return new XElement(name,
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("FileListColumnName", FileListColumnName),
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("NewNamesColumnName", NewNamesColumnName),
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("FileExistsOption", FileExistsOption));
        }

        /// <summary>
        /// Create a copy of current file command.
        /// </summary>
        /// <param name="action">Parent action for the newly created command</param>
        /// <returns>Copy of the current file command</returns>
        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Only strings and an enum are held here, so copying the values gives an independent
            // copy.
            return new FileCommandRenameFiles(action)
            {
                FileListColumnName = FileListColumnName,
                NewNamesColumnName = NewNamesColumnName,
                FileExistsOption = FileExistsOption
            };
        }

        /// <summary>
        /// Generate MediaWiki documentation.
        /// </summary>
        /// <param name="step">MediaWiki documentation step to which to add new content.</param>
        public override void GenerateDocumentation(Documentation.Step step)
        {
            step.Description.AddText("Rename files using column '" + ContractsUtil.ColumnName(FileListColumnName) + "' as file path and column '" + ContractsUtil.ColumnName(NewNamesColumnName) + "' as new file name.");
            // The integer value of FileExistsOption selects the phrase. The phrase order must
            // follow FileExistsOptionWithRename.
            step.AddParagraph("If any file with destination name exists, " + HelperUtil.Choose((int)FileExistsOption, "a number is attached to file name.", "old file is overwritten.", "iteration of file name is incremented.") + ".");
        }
        #endregion Methods
    }
}
