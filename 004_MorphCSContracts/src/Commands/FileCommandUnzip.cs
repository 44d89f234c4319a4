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
    /// Represents a command which unzips content from a zip file into a aspecified folder.
    /// </summary>
    [HelpTopic("filecommand-unzip")]
    [ActionCapability(ActionCapability.UnzipFile)]
    public class FileCommandUnzip : FileCommandBase
    {
        #region Fields (4)

        private TypifiedPath filePath = new TypifiedPath();
        /// <summary>
        /// The folder path is built with true, as in FileCommandZipFolder. File paths use the
        /// parameterless constructor.
        /// </summary>
        private TypifiedPath folderPath = new TypifiedPath(true);
        /// <summary>
        /// This is false both for a new command and when Read finds no attribute, so the two start
        /// alike.
        /// </summary>
        private Boolean createFolderIfDoesntExist = false;
        private FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the FileCommandUnzip class.
        /// </summary>
        /// <param name="action">Parent action</param>
        public FileCommandUnzip(FileCommandAction action)
            : base(action)
        {

        }

        #endregion Constructors

        #region Properties (4)

        /// <summary>
        /// Gets or sets typified path to zip file with unzipped content.
        /// </summary>
        public TypifiedPath FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        /// <summary>
        /// Gets or sets folder path to the folder where unzipped data should be stored.
        /// </summary>
        public TypifiedPath FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        /// <summary>
        /// Gets or sets whether folder should be created if it doesn't exist.
        /// </summary>
        public Boolean CreateFolderIfDoesntExist
        {
            get { return createFolderIfDoesntExist; }
            set { createFolderIfDoesntExist = value; }
        }

        /// <summary>
        /// Gets or sets behaviour if we unzip a file using a filename and if file with the same name already exists. Default value is FileExistsOptionWithRename.HaltProjectExecution.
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
            // Both paths may refer to columns. They append in this order without deduplication.
            FilePath.CollectColumnNames(refColumnNames);
            FolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collect list of all parameter names used in this step.
        /// </summary>
        /// <param name="refParameterNames">Parameter name collection to which new parameter names should be added.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FilePath.CollectParameterNames(refParameterNames);
            FolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate properties of command.
        /// </summary>
        /// <param name="res">Error collection used when storing any error found.</param>
        /// <param name="parameters">Parameter collection used to get parameter values.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The zip file is validated as a file (last argument true).
            FilePath.ValidateProperties(res, "File path", true, Project, parameters, FirstInput, true);
            // The destination is validated as a folder (last argument false), matching the true
            // passed when it was constructed.
            FolderPath.ValidateProperties(res, "Folder path", true, Project, parameters, FirstInput, false);
        }

        /// <summary>
        /// Returns string representation of current file command.
        /// </summary>
        /// <returns>String representation of current file command</returns>
        public override String GetDescription()
        {
            return "Unzip file \"" + FilePath.ToString(true, "FILE") + "\" to \"" + FolderPath.ToString(true, "FILE");
        }

        /// <summary>
        /// Read properties representing current file command.
        /// </summary>
        /// <param name="data">XML data representing current file command</param>
        public override void Read(XElement data)
        {
            // The element names FilePath and FolderPath must match what Save writes. Otherwise
            // saved projects load without these values.
            FilePath.Read(data.Element("FilePath"));
            FolderPath.Read(data.Element("FolderPath"));
            CreateFolderIfDoesntExist = Morph.CSContracts.Util.XmlUtil.GetXAttributeBoolValue(data, "CreateFolderIfDoesntExist", false);
            // The fallback is Overwrite, not the HaltProjectExecution a new instance starts with.
            FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOptionWithRename>(data, "FileExistsOption", FileExistsOptionWithRename.Overwrite);
        }

        /// <summary>
        /// Generate XML data from current file command.
        /// </summary>
        /// <param name="name">Default name of element</param>
        /// <returns>XML data representing data from current file command</returns>
        public override XElement Save(String name)
        {
            // Two child elements and two attributes. Attribute names must stay unique, or XElement
            // throws.
            return new XElement(name,
                FilePath.Save("FilePath"),
                FolderPath.Save("FolderPath"),
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("CreateFolderIfDoesntExist", CreateFolderIfDoesntExist),
                Morph.CSContracts.Util.XmlUtil.CreateAttribute("FileExistsOption", FileExistsOption));
        }

        /// <summary>
        /// Create a copy of current file command.
        /// </summary>
        /// <param name="action">Parent action for the newly created command</param>
        /// <returns>Copy of the current file command</returns>
        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Both paths are cloned because Read changes them in place. The flag and the enum are
            // copied as values.
            return new FileCommandUnzip(action)
            {
                FilePath = FilePath.Clone(),
                FolderPath = FolderPath.Clone(),
                CreateFolderIfDoesntExist = CreateFolderIfDoesntExist,
                FileExistsOption = FileExistsOption
            };
        }

        /// <summary>
        /// Generate MediaWiki documentation.
        /// </summary>
        /// <param name="step">MediaWiki documentation step to which to add new content.</param>
        public override void GenerateDocumentation(Documentation.Step step)
        {
            step.Description.AddText("Unzip file \"");
            FilePath.AddToDocumentation(step.Description, "TABLE", String.Empty);
            step.Description.AddText("\" to \"");
            FolderPath.AddToDocumentation(step.Description, "TABLE", String.Empty);
            step.Description.AddText("\".");
            // The folder-creation sentence appears only when the option is on. Nothing is written
            // when it is off.
            if (CreateFolderIfDoesntExist)
                step.AddParagraph("If folder for file export doesn't exist, create new folder.");
            // The integer value of FileExistsOption selects the phrase, so the phrase order must
            // follow FileExistsOptionWithRename.
            step.AddParagraph("If file with destination name already exists, " + HelperUtil.Choose((int)FileExistsOption, "a number is attached to file name.", "old file is overwritten.", "iteration of file name is incremented.") + ".");
        }
        #endregion Methods
    }
}
