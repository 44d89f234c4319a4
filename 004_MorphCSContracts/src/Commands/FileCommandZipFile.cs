using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Represents a command which zips a single file into a specified file.
    /// </summary>
    [HelpTopic("filecommand-zipfile")]
    [ActionCapability(ActionCapability.ZipFile)]
    public class FileCommandZipFile : FileCommandBase
    {
        #region Fields (2)

        /// <summary>
        /// Both paths name files, so both use the parameterless constructor. Folder paths in these
        /// commands pass true instead.
        /// </summary>
        private TypifiedPath filePath = new TypifiedPath();
        private TypifiedPath archivePath = new TypifiedPath();

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the FileCommandZipFile class.
        /// </summary>
        /// <param name="action">Parent action</param>
        public FileCommandZipFile(FileCommandAction action)
            : base(action)
        {

        }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// Gets or sets typified path to a file which should be zipped.
        /// </summary>
        public TypifiedPath FilePath
        {
            get { return filePath; }
            set { filePath = value; }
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
            // The source path's columns come first, then the archive's, with no deduplication.
            FilePath.CollectColumnNames(refColumnNames);
            ArchivePath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collect list of all parameter names used in this step.
        /// </summary>
        /// <param name="refParameterNames">Parameter name collection to which new parameter names should be added.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Parameters are collected from both paths in the same order as columns.
            FilePath.CollectParameterNames(refParameterNames);
            ArchivePath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate properties of command.
        /// </summary>
        /// <param name="res">Error collection used when storing any error found.</param>
        /// <param name="parameters">Parameter collection used to get parameter values.</param>
        public override void ValidateProperties(ErrorCollection res, Parameters.ParameterCollection parameters)
        {
            // Both are validated as file paths (last argument true), the archive included.
            FilePath.ValidateProperties(res, "File path", true, Project, parameters, FirstInput, true);
            ArchivePath.ValidateProperties(res, "Archive path", true, Project, parameters, FirstInput, true);
        }

        /// <summary>
        /// Returns string representation of current file command.
        /// </summary>
        /// <returns>String representation of current file command</returns>
        public override String GetDescription()
        {
            return "Zip file \"" + FilePath.ToString(true, "FILE") + "\" into \"" + ArchivePath.ToString(true, "FILE");
        }

        /// <summary>
        /// Read properties representing current file command.
        /// </summary>
        /// <param name="data">XML data representing current file command</param>
        public override void Read(XElement data)
        {
            // The element names must match Save exactly. This command has no attributes to fall
            // back on.
            FilePath.Read(data.Element("FilePath"));
            ArchivePath.Read(data.Element("ArchivePath"));
        }

        /// <summary>
        /// Generate XML data from current file command.
        /// </summary>
        /// <param name="name">Default name of element</param>
        /// <returns>XML data representing data from current file command</returns>
        public override XElement Save(String name)
        {
            // The whole state is these two child elements. A new setting needs a matching change
            // in Read and Clone.
            return new XElement(name,
            FilePath.Save("FilePath"),
            ArchivePath.Save("ArchivePath"));
        }

        /// <summary>
        /// Create a copy of current file command.
        /// </summary>
        /// <param name="action">Parent action for the newly created command</param>
        /// <returns>Copy of the current file command</returns>
        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Both paths are cloned because Read changes them in place. A shared instance would
            // tie the copy to the original.
            return new FileCommandZipFile(action)
            {
                FilePath = FilePath.Clone(),
                ArchivePath = ArchivePath.Clone()
            };
        }

        /// <summary>
        /// Generate MediaWiki documentation.
        /// </summary>
        /// <param name="step">MediaWiki documentation step to which to add new content.</param>
        public override void GenerateDocumentation(Documentation.Step step)
        {
            step.Description.AddText("Zip file \"");
            FilePath.AddToDocumentation(step.Description, "TABLE", String.Empty);
            step.Description.AddText("\" into \"");
            ArchivePath.AddToDocumentation(step.Description, "TABLE", String.Empty);
            step.Description.AddText("\".");
        }
        #endregion Methods
    }
}
