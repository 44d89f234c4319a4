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
    /// Represents a command which zips a list of files into a specified file.
    /// </summary>
    [HelpTopic("filecommand-ziplistoffiles")]
    [ActionCapability(ActionCapability.ZipManyFiles)]
    public class FileCommandZipListOfFiles : FileCommandBase
    {
        #region Fields (3)

        private String fileListColumnName = String.Empty;
        private TypifiedPath archivePath = new TypifiedPath();
        /// <summary>
        /// Read uses KeepNewer as its fallback, not this initial Rename. A new command and one
        /// loaded without the attribute differ.
        /// </summary>
        private ZipFileCollisionResolution collisionResolution = ZipFileCollisionResolution.Rename;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the FileCommandZipListOfFiles class.
        /// </summary>
        /// <param name="action">Parent action</param>
        public FileCommandZipListOfFiles(FileCommandAction action)
            : base(action)
        {

        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// Gets or sets name of the column which contains path of files which should be zipped.
        /// </summary>
        public String FileListColumnName
        {
            get { return fileListColumnName; }
            set { fileListColumnName = value; }
        }

        /// <summary>
        /// Gets or sets typified path to zip file with zipped data.
        /// </summary>
        public TypifiedPath ArchivePath
        {
            get { return archivePath; }
            set { archivePath = value; }
        }

        /// <summary>
        /// Gets or sets how to respond to a file colliding inside zip archive. Option DeleteOld replaces old file with new file. Option KeepOld skips existing file and keeps old file. Option KeepNewer compares date of old file with date of new file, and keeps most recently updated file. Option KeepSmaller compares size of old file with size of new file and keeps the smallest file, in most cases the newest file. Option Rename renames new file inside zip file using file numbering.
        /// </summary>
        public ZipFileCollisionResolution CollisionResolution
        {
            get { return collisionResolution; }
            set { collisionResolution = value; }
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
            // Archive path columns are added first, then the list column itself, even when it is
            // empty.
            ArchivePath.CollectColumnNames(refColumnNames);
            refColumnNames.Add(FileListColumnName);
        }

        /// <summary>
        /// Collect list of all parameter names used in this step.
        /// </summary>
        /// <param name="refParameterNames">Parameter name collection to which new parameter names should be added.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The list column is a bare column name, so only the archive path can contribute
            // parameters.
            ArchivePath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate properties of command.
        /// </summary>
        /// <param name="res">Error collection used when storing any error found.</param>
        /// <param name="parameters">Parameter collection used to get parameter values.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The column name is required. The archive is validated as a file path (last argument
            // true).
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "File list column name", false);
            ArchivePath.ValidateProperties(res, "Archive path", true, Project, parameters, FirstInput, true);
        }

        /// <summary>
        /// Returns string representation of current file command.
        /// </summary>
        /// <returns>String representation of current file command</returns>
        public override String GetDescription()
        {
            // The column name is passed through ContractsUtil.ColumnName before display, unlike
            // FileCommandRenameFiles.GetDescription, which shows it raw.
            return "Zip files in list \"" + ContractsUtil.ColumnName(FileListColumnName) + "\" into \"" + ArchivePath.ToString(true, "FILE");
        }

        /// <summary>
        /// Read properties representing current file command.
        /// </summary>
        /// <param name="data">XML data representing current file command</param>
        public override void Read(XElement data)
        {
            FileListColumnName = Morph.CSContracts.Util.XmlUtil.GetXAttributeValue(data, "FileListColumnName", true, false);
            ArchivePath.Read(data.Element("ArchivePath"));
            // The fallback is KeepNewer, while a new instance starts at Rename.
            CollisionResolution = XmlUtil.GetXAttributeEnumValue<ZipFileCollisionResolution>(data, "CollisionResolution", ZipFileCollisionResolution.KeepNewer);
        }

        /// <summary>
        /// Generate XML data from current file command.
        /// </summary>
        /// <param name="name">Default name of element</param>
        /// <returns>XML data representing data from current file command</returns>
        public override XElement Save(String name)
        {
            XElement res = new XElement(name,
            ArchivePath.Save("ArchivePath"),
            Morph.CSContracts.Util.XmlUtil.CreateAttribute("CollisionResolution", CollisionResolution));
            // An empty column name writes no attribute at all. FileCommandRenameFiles always
            // writes its column names.
            Morph.CSContracts.Util.XmlUtil.AddStringAttributeIfNotEmpty(res, "FileListColumnName", FileListColumnName, false);
            return res;
        }

        /// <summary>
        /// Create a copy of current file command.
        /// </summary>
        /// <param name="action">Parent action for the newly created command</param>
        /// <returns>Copy of the current file command</returns>
        public override FileCommandBase Clone(FileCommandAction action)
        {
            // The string and the enum are copied as values. Only the archive path needs cloning,
            // since Read changes it in place.
            return new FileCommandZipListOfFiles(action)
            {
                FileListColumnName = FileListColumnName,
                ArchivePath = ArchivePath.Clone(),
                CollisionResolution = CollisionResolution
            };
        }

        /// <summary>
        /// Generate MediaWiki documentation.
        /// </summary>
        /// <param name="step">MediaWiki documentation step to which to add new content.</param>
        public override void GenerateDocumentation(Documentation.Step step)
        {
            step.Description.AddText("Zip files in list '" + ContractsUtil.ColumnName(FileListColumnName) + "' into \"");
            ArchivePath.AddToDocumentation(step.Description, "TABLE", String.Empty);
            step.Description.AddText("\".");
        }
        #endregion Methods
    }
}
