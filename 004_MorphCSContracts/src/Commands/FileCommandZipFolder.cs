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
    /// Represents a command which zips a specified folder into a specified file.
    /// </summary>
    [HelpTopic("filecommand-zipfolder")]
    [ActionCapability(ActionCapability.ZipFolder)]
    public class FileCommandZipFolder : FileCommandBase
    {
        #region Fields (3)

        /// <summary>
        /// The folder path is built with true. The archive path below names a file and uses the
        /// parameterless constructor.
        /// </summary>
        private TypifiedPath folderPath = new TypifiedPath(true);
        /// <summary>
        /// This is false for a new command and when Read finds no attribute, so the two start
        /// alike.
        /// </summary>
        private Boolean includeFolderItself = false;
        private TypifiedPath archivePath = new TypifiedPath();

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the FileCommandZipFolder class.
        /// </summary>
        /// <param name="action">Parent action</param>
        public FileCommandZipFolder(FileCommandAction action)
            : base(action)
        {

        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// Gets or sets typified path to folder which should be zipped.
        /// </summary>
        public TypifiedPath FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        /// <summary>
        /// Gets or sets whether to store files in subfolder when zipping, or just copy files and subfolders in specified folder to zip folder.
        /// </summary>
        public Boolean IncludeFolderItself
        {
            get { return includeFolderItself; }
            set { includeFolderItself = value; }
        }

        /// <summary>
        /// Gets or sets typified path to zip file with zipped data.
        /// </summary>
        public TypifiedPath ArchivePath
        {
            get { return archivePath; }
            set { archivePath = value; }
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
            // The folder's columns come first, then the archive's, without deduplication.
            FolderPath.CollectColumnNames(refColumnNames);
            ArchivePath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collect list of all parameter names used in this step.
        /// </summary>
        /// <param name="refParameterNames">Parameter name collection to which new parameter names should be added.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
            ArchivePath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate properties of command.
        /// </summary>
        /// <param name="res">Error collection used when storing any error found.</param>
        /// <param name="parameters">Parameter collection used to get parameter values.</param>
        public override void ValidateProperties(ErrorCollection res, Parameters.ParameterCollection parameters)
        {
            // The folder is validated as a folder (false) and the archive as a file (true),
            // matching how each path was constructed.
            FolderPath.ValidateProperties(res, "Folder path", true, Project, parameters, FirstInput, false);
            ArchivePath.ValidateProperties(res, "Archive path", true, Project, parameters, FirstInput, true);
        }

        /// <summary>
        /// Returns string representation of current file command.
        /// </summary>
        /// <returns>String representation of current file command</returns>
        public override String GetDescription()
        {
            return "Zip folder \"" + FolderPath.ToString(true, "FILE") + "\" into \"" + ArchivePath.ToString(true, "FILE");
        }

        /// <summary>
        /// Read properties representing current file command.
        /// </summary>
        /// <param name="data">XML data representing current file command</param>
        public override void Read(XElement data)
        {
            // The element and attribute names must match Save. The paths load in place into the
            // existing objects.
            FolderPath.Read(data.Element("FolderPath"));
            IncludeFolderItself = Morph.CSContracts.Util.XmlUtil.GetXAttributeBoolValue(data, "IncludeFolderItself", false);
            ArchivePath.Read(data.Element("ArchivePath"));
        }

        /// <summary>
        /// Generate XML data from current file command.
        /// </summary>
        /// <param name="name">Default name of element</param>
        /// <returns>XML data representing data from current file command</returns>
        public override XElement Save(String name)
        {
            // The attribute sits between the two child elements. XElement stores it apart from
            // them, so its position in the list does not matter.
            return new XElement(name,
            FolderPath.Save("FolderPath"),
            XmlUtil.CreateAttribute("IncludeFolderItself", IncludeFolderItself),
            ArchivePath.Save("ArchivePath"));
        }

        /// <summary>
        /// Create a copy of current file command.
        /// </summary>
        /// <param name="action">Parent action for the newly created command</param>
        /// <returns>Copy of the current file command</returns>
        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Both paths are cloned because Read changes them in place. The flag is copied as a
            // value.
            return new FileCommandZipFolder(action)
            {
                FolderPath = FolderPath.Clone(),
                IncludeFolderItself = IncludeFolderItself,
                ArchivePath = ArchivePath.Clone()
            };
        }

        /// <summary>
        /// Generate MediaWiki documentation.
        /// </summary>
        /// <param name="step">MediaWiki documentation step to which to add new content.</param>
        public override void GenerateDocumentation(Documentation.Step step)
        {
            step.Description.AddText("Zip folder \"");
            FolderPath.AddToDocumentation(step.Description, "TABLE", String.Empty);
            step.Description.AddText("\" into \"");
            ArchivePath.AddToDocumentation(step.Description, "TABLE", String.Empty);
            step.Description.AddText("\".");
            // The extra paragraph appears only when the folder itself is stored. The plain case
            // adds nothing.
            if (IncludeFolderItself)
                step.AddParagraph("Store files and directories in the folder being zipped in a separate folder within the zip file.");
        }
        #endregion Methods
    }
}
