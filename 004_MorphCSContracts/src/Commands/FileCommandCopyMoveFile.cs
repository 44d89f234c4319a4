/*
 * Describes a command that copies or moves one file into a destination folder, depending on Mode.
 * It also records what to do when the source file is missing or when a file with the same name
 * already sits in the destination. Both paths take part in collecting columns and parameters, in
 * validation, and in the XML round trip through Read and Save. Clone copies them onto a command
 * bound to another action. GetDescription gives a one-line summary. GenerateDocumentation writes
 * the same sentence followed by one paragraph for each option.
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
    [HelpTopic("filecommand-copymovefile")]
    [ActionCapabilityAttribute(ActionCapability.CopyFile)]
    [ActionCapabilityAttribute(ActionCapability.MoveFile)]
    public class FileCommandCopyMoveFile : FileCommandBase
    {
        #region Properties

        /// <summary>
        /// Holds the enum's default value until it is set. Read falls back to Copy when the
        /// attribute is absent.
        /// </summary>
        private FileCopyMoveMode mode;
        private TypifiedPath filePath = new TypifiedPath();
        /// <summary>
        /// The source path uses the parameterless constructor. The destination uses the true flag,
        /// like the other folder paths here.
        /// </summary>
        private TypifiedPath destinationPath = new TypifiedPath(true);
        /// <summary>
        /// A newly constructed command starts with HaltProjectExecution for both options. Read uses
        /// other fallbacks when the attributes are missing.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;
        private FileExistsOptionWithRename fileExistsOption = FileExistsOptionWithRename.HaltProjectExecution;

        #endregion

        public FileCommandCopyMoveFile(FileCommandAction action) : base(action) { /* left empty */ }

        public FileCopyMoveMode Mode { get { return this.mode; } set { this.mode = value; } }
        public TypifiedPath FilePath { get { return this.filePath; } set { this.filePath = value; } }
        public TypifiedPath DestinationPath { get { return this.destinationPath; } set { this.destinationPath = value; } }
        public FileNotFoundOption FileNotFoundOption { get { return this.fileNotFoundOption; } set { this.fileNotFoundOption = value; } }
        public FileExistsOptionWithRename FileExistsOption { get { return this.fileExistsOption; } set { this.fileExistsOption = value; } }


        #region Overrides

        /// <summary>
        /// The source path's columns are appended to the caller's list first, then the destination
        /// path's. Nothing is removed or checked for duplicates.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FilePath.CollectColumnNames(refColumnNames);
            this.DestinationPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FilePath.CollectParameterNames(refParameterNames);
            this.DestinationPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            //filePath: validate type in ('File path')
            this.FilePath.ValidateProperties(res, "File path", true, this.Project, parameters, this.FirstInput, true);
            //destinationPath: validate type in ('Folder path')
            this.DestinationPath.ValidateProperties(res, "Destination path", true, this.Project, parameters, this.FirstInput, false);
        }

        public override string GetDescription()
        {
            // Every Mode other than Copy is described as "Move". For example, Copy gives "Copy " +
            // file text + " to " + folder text.
            return (this.Mode == FileCopyMoveMode.Copy ? "Copy " : "Move ")
            + this.FilePath.ToString(true, "file ") + " to " + this.DestinationPath.ToString(true, "folder ");
        }

        public override void Read(XElement data)
        {
            this.Mode = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.Mode, FileCopyMoveMode.Copy);
            this.FilePath.Read(data.Element(EntityVariableName.FilePath));
            this.DestinationPath.Read(data.Element(EntityVariableName.DestinationPath));
            // Missing attributes fall back to None and Overwrite. A freshly constructed command
            // has HaltProjectExecution instead, so an element without these attributes reads
            // differently from a new command.
            this.FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.FileNotFoundOption, FileNotFoundOption.None);
            this.FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.FileExistsOption, FileExistsOptionWithRename.Overwrite);
        }


        public override XElement Save(string name)
        {
            // Mode and both options are written as attributes and the two paths as child elements.
            // The names match the ones Read looks up.
            return new XElement(name, XmlUtil.CreateAttribute(EntityVariableName.Mode, this.Mode),
                                this.FilePath.Save(EntityVariableName.FilePath),
                                this.DestinationPath.Save(EntityVariableName.DestinationPath),
                                XmlUtil.CreateAttribute(EntityVariableName.FileNotFoundOption, this.FileNotFoundOption),
                                XmlUtil.CreateAttribute(EntityVariableName.FileExistsOption, this.FileExistsOption));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Both paths are cloned, so the copy and the original do not share path objects. Mode
            // and the options are copied by value.
            return new FileCommandCopyMoveFile(action)
            {
                Mode = this.Mode,
                FilePath = this.FilePath.Clone(),
                DestinationPath = this.DestinationPath.Clone(),
                FileNotFoundOption = this.FileNotFoundOption,
                FileExistsOption = this.FileExistsOption
            };
        }


        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText((this.Mode == FileCopyMoveMode.Copy ? "Copy " : "Move "));
            this.FilePath.AddFileToDocumentation(step.Description, "file ");
            step.Description.AddText(" to ");
            this.DestinationPath.AddFileToDocumentation(step.Description, "folder ");
            step.Description.AddText(".");
            // The not-found paragraph is built by DocumentationUtil from the option, with a null
            // first argument, the lead-in "If the file does not exist, " and true.
            step.AddParagraph(DocumentationUtil.GetDocumentation(null, this.FileNotFoundOption, "If the file does not exist, ", true));
            // The option's integer value is passed to HelperUtil.Choose together with three
            // phrases in the order overwrite, rename, halt. The phrases therefore follow that
            // order of the enum's values.
            step.AddParagraph("If a file with the same name exists in the destination folder"
                              + HelperUtil.Choose((int)this.FileExistsOption, 
                                                  " it will be overwritten", 
                                                  " it will be renamed automatically", 
                                                  " the project execution will be halted")
                              + ".");
        }
        #endregion
    }
}
