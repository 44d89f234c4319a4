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
    /// Represents a command which renames a file.
    /// </summary>
    [HelpTopic("filecommand-renamefile")]
    [ActionCapability(ActionCapability.RenameFile)]
    public class FileCommandRenameFile : FileCommandBase
    {
        #region Fields (5)

        /// <summary>
        /// Only Rename gets the rename wording in GetDescription and GenerateDocumentation. Every
        /// other mode value falls through to the copy wording.
        /// </summary>
        private FileRenameCloneMode mode = FileRenameCloneMode.Rename;
        private TypifiedPath filePath = new TypifiedPath();
        private TypifiedText newName = new TypifiedText(TypifiedTextType.Text);
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;
        /// <summary>
        /// Read uses Overwrite as its fallback, not this initial HaltProjectExecution. A new
        /// command and one loaded from XML without the attribute therefore do not start alike.
        /// </summary>
        private FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the FileCommandRenameFile class.
        /// </summary>
        /// <param name="action">Parent action</param>
        public FileCommandRenameFile(FileCommandAction action)
            : base(action)
        {

        }

        #endregion Constructors

        #region Properties (5)

        /// <summary>
        /// Gets or sets whether to rename or clone file. Default value is FileRenameCloneMode.Rename.
        /// </summary>
        public FileRenameCloneMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Gets or sets typified path to file which should be renamed.
        /// </summary>
        public TypifiedPath FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        /// <summary>
        /// Gets or sets typified text representing new name of the file.
        /// </summary>
        public TypifiedText NewName
        {
            get { return newName; }
            set { newName = value; }
        }

        /// <summary>
        /// Gets or sets behaviour which should take place if file does not exist.
        /// </summary>
        public FileNotFoundOption FileNotFoundOption
        {
            get { return fileNotFoundOption; }
            set { fileNotFoundOption = value; }
        }

        /// <summary>
        /// Gets or sets behaviour if we attempt to copy a file, and a file with the same name already exists. Default value is FileExistsOptionWithRename.HaltProjectExecution.
        /// </summary>
        public FileExistsOptionWithRename FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        #endregion Properties

        #region Methods (8)

        // Public Methods (8) 

        /// <summary>
        /// Collect list of all column names used in this step.
        /// </summary>
        /// <param name="refColumnNames">Column name collection to which new column names should be added.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Both the path and the new name may refer to columns, so both are asked. Each appends
            // to the shared list in this order, and nothing here removes duplicates.
            FilePath.CollectColumnNames(refColumnNames);
            NewName.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collect list of all parameter names used in this step.
        /// </summary>
        /// <param name="refParameterNames">Parameter name collection to which new parameter names should be added.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The same two sources are asked for parameter names, in the same order as for
            // columns.
            FilePath.CollectParameterNames(refParameterNames);
            NewName.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate properties of command.
        /// </summary>
        /// <param name="res">Error collection used when storing any error found.</param>
        /// <param name="parameters">Parameter collection used to get parameter values.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path also receives the project and the first input so that its references can be
            // checked against them. The last argument is true for file paths and false for folder
            // paths throughout these commands.
            FilePath.ValidateProperties(res, "File path", true, Project, parameters, FirstInput, true);
            NewName.ValidateProperties(res, "New name", true, parameters, FirstInput);
        }

        /// <summary>
        /// Returns string representation of current file command.
        /// </summary>
        /// <returns>String representation of current file command</returns>
        public override String GetDescription()
        {
            // Any mode other than Rename is described as a copy.
            if (Mode == FileRenameCloneMode.Rename)
                return "Rename file \"" + FilePath.ToString(true, "FILE") + "\" to \"" + NewName.ToString("MANUALTEXT", "TABLE", false, String.Empty);
            else
                return "Copy file \"" + FilePath.ToString(true, "FILE") + "\" to \"" + NewName.ToString("MANUALTEXT", "TABLE", false, String.Empty);
        }

        /// <summary>
        /// Read properties representing current file command.
        /// </summary>
        /// <param name="data">XML data representing current file command</param>
        public override void Read(XElement data)
        {
            Mode = Morph.CSContracts.Util.XmlUtil.GetXAttributeEnumValue<FileRenameCloneMode>(data, "Mode", FileRenameCloneMode.Rename);
            // FilePath and NewName are loaded in place rather than replaced, so anyone holding
            // these objects sees the loaded values.
            FilePath.Read(data.Element("FilePath"));
            NewName.Read(data.Element("NewName"));
            // The fallback here is None, while a new instance starts at HaltProjectExecution.
            FileNotFoundOption = Morph.CSContracts.Util.XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>(data, "FileNotFoundOption", FileNotFoundOption.None);
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "FileExistsOption", FileExistsOptionWithRename.Overwrite);
        }

        /// <summary>
        /// Generate XML data from current file command.
        /// </summary>
        /// <param name="name">Default name of element</param>
        /// <returns>XML data representing data from current file command</returns>
        public override XElement Save(String name)
        {
            // XElement keeps attributes apart from child elements, so mixing them in one argument
            // list is allowed. Attribute names must stay unique, or XElement throws.
            return new XElement(name,
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("Mode", Mode),
                FilePath.Save("FilePath"),
                NewName.Save("NewName"),
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("FileNotFoundOption", FileNotFoundOption),
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("FileExistsOption", FileExistsOption));
        }

        /// <summary>
        /// Create a copy of current file command.
        /// </summary>
        /// <param name="action">Parent action for the newly created command</param>
        /// <returns>Copy of the current file command</returns>
        public override FileCommandBase Clone(FileCommandAction action)
        {
            // The path and the name are cloned because Read changes them in place. A shared
            // instance would let edits to the copy reach the original.
            return new FileCommandRenameFile(action)
            {
                Mode = Mode,
                FilePath = FilePath.Clone(),
                NewName = NewName.Clone(),
                FileNotFoundOption = FileNotFoundOption,
                FileExistsOption = FileExistsOption
            };
        }

        /// <summary>
        /// Generate MediaWiki documentation.
        /// </summary>
        /// <param name="step">MediaWiki documentation step to which to add new content.</param>
        public override void GenerateDocumentation(Documentation.Step step)
        {
            if (Mode == FileRenameCloneMode.Rename)
            {
                step.Description.AddText("Rename file \"");
                FilePath.AddToDocumentation(step.Description, "TABLE", String.Empty);
                step.Description.AddText("\" to \"");
                NewName.AddAsFileToDocumentation(step.Description, "TABLE");
                step.Description.AddText("\".");
            }
            else
            {
                step.Description.AddText("Copy file \"");
                FilePath.AddToDocumentation(step.Description, "TABLE", String.Empty);
                step.Description.AddText("\" to \"");
                NewName.AddAsFileToDocumentation(step.Description, "TABLE");
                step.Description.AddText("\".");
            }

            // The not-found paragraph is built from FileNotFoundOption, separately from the exists
            // wording below.
            step.AddParagraph(DocumentationUtil.GetDocumentation(null, FileNotFoundOption, "If any file does not exist, ", true));
            // The integer value of FileExistsOption picks one of the three phrases. Their order
            // must follow the member order of FileExistsOptionWithRename.
            step.AddParagraph("If file with destination name already exist, " + HelperUtil.Choose((int)FileExistsOption, "old file is overwritten.", "a number is attached to file name.", "throw an error and stop project execution."));
        }
        #endregion Methods
    }
}
