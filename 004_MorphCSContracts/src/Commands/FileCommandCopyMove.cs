/*
 * Describes a file copy or move command: a source path, a destination folder, and what to do when
 * the source is missing or the target already exists. The same settings flow through Read and Save
 * as XML attributes and child elements, through Clone into a new command bound to another action,
 * and into text via GetDescription for a short summary and GenerateDocumentation for a
 * documentation step. CollectParameterNames and ValidateProperties hand off to the two paths,
 * which hold any parameter references.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Morph.CSContracts.Actions;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    public class FileCommandCopyMove : FileCommandBase
    {
        private FileCopyMoveMode _mode = FileCopyMoveMode.Copy;
        private TypifiedPath _filePath = new TypifiedPath();
        /// <summary>
        /// The destination is created as a folder path, while the source uses the default
        /// TypifiedPath.
        /// </summary>
        private TypifiedPath _destinationPath = new TypifiedPath(isFolder: true);
        /// <summary>
        /// These two field defaults apply to a command built in code; Read replaces them with None
        /// and Overwrite when the XML lacks the attributes.
        /// </summary>
        private FileNotFoundAction _fileNotFoundAction = FileNotFoundAction.HaltProjectExecution;
        private FileExistsActionWithRename _fileExistsAction = FileExistsActionWithRename.HaltProjectExecution;

        public FileCommandCopyMove(FileCommandAction action)
            : base(action)
        {
        }

        public FileCopyMoveMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public TypifiedPath FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public TypifiedPath DestinationPath
        {
            get { return _destinationPath; }
            set { _destinationPath = value; }
        }

        public FileNotFoundAction FileNotFoundAction
        {
            get { return _fileNotFoundAction; }
            set { _fileNotFoundAction = value; }
        }

        public FileExistsActionWithRename FileExistsAction
        {
            get { return _fileExistsAction; }
            set { _fileExistsAction = value; }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Appends parameter names from both paths to the caller's list, source first.
            this.FilePath.CollectParameterNames(refParameterNames);
            this.DestinationPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both paths pass isRequired false, and each gets its own description text for any
            // messages it adds.
            this.FilePath.ValidateProperties(res, ResourceUtil.GetString("Msg_FileCommandFilePathDescription"), isRequired: false, parameters: parameters);
            this.DestinationPath.ValidateProperties(res, ResourceUtil.GetString("Msg_FileCommandDestinationPathDescription"), isRequired: false, parameters: parameters);
        }

        public override String GetDescription()
        {
            // The summary uses ToString(true) for both paths, whereas GenerateDocumentation uses
            // ToString(false); Mode picks the copy or move lead-in, and any value other than Copy
            // reads as move.
            return (this.Mode == FileCopyMoveMode.Copy ? ResourceUtil.GetString("Msg_FileCommandCopyCommandDescription") : ResourceUtil.GetString("Msg_FileCommandMoveCommandDescription"))
                + this.FilePath.ToString(true)
                + ResourceUtil.GetString("Msg_FileCommandCopyToCommandDescription")
                + this.DestinationPath.ToString(true);
        }

        public override void Read(XElement data)
        {
            // Missing attributes fall back to Copy, None and Overwrite; the FilePath and
            // DestinationPath child elements load into the existing path objects.
            this.Mode = XmlUtil.GetXAttributeEnumValue<FileCopyMoveMode>(data, "Mode", FileCopyMoveMode.Copy);
            this.FilePath.Read(data.Element("FilePath"));
            this.DestinationPath.Read(data.Element("DestinationPath"));
            this.FileNotFoundAction = XmlUtil.GetXAttributeEnumValue<FileNotFoundAction>(data, "FileNotFoundAction", FileNotFoundAction.None);
            this.FileExistsAction = XmlUtil.GetXAttributeEnumValue<FileExistsActionWithRename>(data, "FileExistsAction", FileExistsActionWithRename.Overwrite);
        }

        public override XElement Save(string name)
        {
            // Attribute and element names match those Read looks for, so a saved element reads
            // back to the same settings.
            return new XElement(name,
                new XAttribute("Mode", this.Mode),
                this.FilePath.Save("FilePath"),
                this.DestinationPath.Save("DestinationPath"),
                new XAttribute("FileNotFoundAction", this.FileNotFoundAction),
                new XAttribute("FileExistsAction", this.FileExistsAction));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Paths are cloned so the new command owns separate path objects; the enums are copied
            // by value.
            return new FileCommandCopyMove(action) { Mode = this.Mode, FilePath = this.FilePath.Clone(), DestinationPath = this.DestinationPath.Clone(),
                 FileNotFoundAction=this.FileNotFoundAction, FileExistsAction=this.FileExistsAction};
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(this.Mode == FileCopyMoveMode.Copy ? ResourceUtil.GetString("Msg_FileCommandCopyCommandDescription") : ResourceUtil.GetString("Msg_FileCommandMoveCommandDescription"));
            step.Description.AddFileName(this.FilePath.ToString(false));
            step.Description.AddText(ResourceUtil.GetString("Msg_FileCommandCopyToCommandDescription"));
            step.Description.AddFileName(this.DestinationPath.ToString(false));
            step.Description.AddText(ResourceUtil.GetString("Msg_PeriodInDescription"));

            // Only None is described as doing nothing; every other FileNotFoundAction value is
            // worded as halting the project.
            step.AddParagraph(ResourceUtil.GetString("Msg_FileNotFoundActionDescription") + (this.FileNotFoundAction == FileNotFoundAction.None ? ResourceUtil.GetString("Msg_DoNothingLower") : ResourceUtil.GetString("Msg_HaltProjectExecutionLower")) + ResourceUtil.GetString("Msg_PeriodInDescription"));
            // The enum's integer value is passed with three strings in the order overwrite, do
            // nothing, halt.
            step.AddParagraph(ResourceUtil.GetString("Msg_FileExistsActionDescription") + Util.HelperUtil.Choose((int)this.FileExistsAction, ResourceUtil.GetString("Msg_Overwrite"), ResourceUtil.GetString("Msg_DoNothing"), ResourceUtil.GetString("Msg_HaltProjectExecutionLower")) + ResourceUtil.GetString("Msg_PeriodInDescription"));
        }
    }
}
