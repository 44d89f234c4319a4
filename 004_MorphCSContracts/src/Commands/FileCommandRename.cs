/*
 * Describes a command that either renames a file or makes a copy of it under a new name, chosen by
 * Mode. It keeps the source path, a typed text for the new name, and actions for a missing source
 * or an existing target. Settings round-trip through XML in Read and Save, are copied by Clone for
 * another action, and feed both the summary from GetDescription and the step built by
 * GenerateDocumentation; parameter names and validation come from the path and the new-name text.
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
    public class FileCommandRename : FileCommandBase
    {
        private FileRenameCloneMode _mode = FileRenameCloneMode.Rename;
        private TypifiedPath _filePath = new TypifiedPath();
        /// <summary>
        /// The new name is typed text rather than a path, starting as plain text.
        /// </summary>
        private TypifiedText _newName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Both action defaults here apply only to commands built in code; Read falls back to None
        /// and Overwrite when the attributes are missing.
        /// </summary>
        private FileNotFoundAction _fileNotFoundAction = FileNotFoundAction.HaltProjectExecution;
        private FileExistsActionWithRename _fileExistsAction = FileExistsActionWithRename.HaltProjectExecution;

        public FileCommandRename(FileCommandAction action)
            : base(action)
        {
        }

        public FileRenameCloneMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public TypifiedPath FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public TypifiedText NewName
        {
            get { return _newName; }
            set { _newName = value; }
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
            this.FilePath.CollectParameterNames(refParameterNames);
            // Parameter names from the new name are appended after those of the path, so a name
            // built from parameters is counted too.
            this.NewName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.FilePath.ValidateProperties(res, ResourceUtil.GetString("Msg_FileCommandFilePathDescription"), isRequired: false, parameters: parameters);
            // Both values are optional; each is checked against the parameters with its own
            // description text.
            this.NewName.ValidateProperties(res, ResourceUtil.GetString("Msg_FileCommandNewNamePathDescription"), isRequired: false, parameters: parameters);
        }

        public override String GetDescription()
        {
            // Rename uses the rename-to wording, and every other Mode value takes the clone
            // wording with the copy-to joiner; the new name is rendered with
            // ToString(string.Empty), unlike the path's ToString(true).
            if (this.Mode == FileRenameCloneMode.Rename)
                return ResourceUtil.GetString("Msg_FileCommandRenameCommandDescription") + this.FilePath.ToString(true) + ResourceUtil.GetString("Msg_FileCommandRenameToDescription") + this.NewName.ToString(string.Empty);
            else
                // Duplicate or clone
                return ResourceUtil.GetString("Msg_FileCommandCloneCommandDescription") + this.FilePath.ToString(true) + ResourceUtil.GetString("Msg_FileCommandCopyToCommandDescription") + this.NewName.ToString(string.Empty);
        }

        public override void Read(XElement data)
        {
            // Missing attributes default to Rename, None and Overwrite; the FilePath and NewName
            // child elements load into the existing objects.
            this.Mode = XmlUtil.GetXAttributeEnumValue<FileRenameCloneMode>(data, "Mode", FileRenameCloneMode.Rename);
            this.FilePath.Read(data.Element("FilePath"));
            this.NewName.Read(data.Element("NewName"));
            this.FileNotFoundAction = XmlUtil.GetXAttributeEnumValue<FileNotFoundAction>(data, "FileNotFoundAction", FileNotFoundAction.None);
            this.FileExistsAction = XmlUtil.GetXAttributeEnumValue<FileExistsActionWithRename>(data, "FileExistsAction", FileExistsActionWithRename.Overwrite);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("Mode", this.Mode),
                this.FilePath.Save("FilePath"),
                this.NewName.Save("NewName"),
                new XAttribute("FileNotFoundAction", this.FileNotFoundAction),
                new XAttribute("FileExistsAction", this.FileExistsAction));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Path and new name are cloned so the two commands share no mutable parts; enum
            // settings are copied by value.
            return new FileCommandRename(action)
            {
                Mode = this.Mode,
                FilePath = this.FilePath.Clone(),
                NewName = this.NewName.Clone(),
                FileNotFoundAction = this.FileNotFoundAction,
                FileExistsAction = this.FileExistsAction
            };
        }

        public override void GenerateDocumentation(Step step)
        {
            // Follows the same Mode split as GetDescription, but adds the path through AddFileName
            // using ToString(false).
            if (this.Mode == FileRenameCloneMode.Rename)
            {
                step.Description.AddText(ResourceUtil.GetString("Msg_FileCommandRenameCommandDescription"));
                step.Description.AddFileName(this.FilePath.ToString(false));
                step.Description.AddText(ResourceUtil.GetString("Msg_FileCommandRenameToDescription"));
                step.Description.AddFileName(this.NewName.ToString(string.Empty));
                step.Description.AddText(ResourceUtil.GetString("Msg_PeriodInDescription"));
            }
            else
            {
                // Duplicate or clone
                step.Description.AddText(ResourceUtil.GetString("Msg_FileCommandCloneCommandDescription"));
                step.Description.AddFileName(this.FilePath.ToString(false));
                step.Description.AddText(ResourceUtil.GetString("Msg_FileCommandCopyToCommandDescription"));
                step.Description.AddFileName(this.NewName.ToString(string.Empty));
                step.Description.AddText(ResourceUtil.GetString("Msg_PeriodInDescription"));
            }

            // Only None is described as doing nothing; any other value reads as halting.
            step.AddParagraph(ResourceUtil.GetString("Msg_FileNotFoundActionDescription") + (this.FileNotFoundAction == FileNotFoundAction.None ? ResourceUtil.GetString("Msg_DoNothingLower") : ResourceUtil.GetString("Msg_HaltProjectExecutionLower")) + ResourceUtil.GetString("Msg_PeriodInDescription"));
            // Passes the enum's integer value with the overwrite, do-nothing and halt strings in
            // that order.
            step.AddParagraph(ResourceUtil.GetString("Msg_FileExistsActionDescription") + Util.HelperUtil.Choose((int)this.FileExistsAction, ResourceUtil.GetString("Msg_Overwrite"), ResourceUtil.GetString("Msg_DoNothing"), ResourceUtil.GetString("Msg_HaltProjectExecutionLower")) + ResourceUtil.GetString("Msg_PeriodInDescription"));
        }
    }
}
