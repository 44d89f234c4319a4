/*
 * Describes a delete-file command holding a single source path and the action to take when that
 * file is missing. It saves and loads these through XML, clones them for another action, forwards
 * parameter collection and validation to the path, and renders either a one-line summary or a
 * documentation step with a paragraph on the missing-file behaviour.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    public class FileCommandDelete : FileCommandBase
    {
        private TypifiedPath _filePath = new TypifiedPath();
        /// <summary>
        /// This initial value holds only for commands built in code; Read sets None when the
        /// FileNotFoundAction attribute is absent.
        /// </summary>
        private FileNotFoundAction _fileNotFoundAction = FileNotFoundAction.HaltProjectExecution;

        public FileCommandDelete(FileCommandAction action)
            : base(action)
        {
        }

        public TypifiedPath FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public FileNotFoundAction FileNotFoundAction
        {
            get { return _fileNotFoundAction; }
            set { _fileNotFoundAction = value; }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FilePath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path is optional here, so validation rests on the path's own checks against the
            // given parameters.
            this.FilePath.ValidateProperties(res, ResourceUtil.GetString("Msg_FileCommandFilePathDescription"), isRequired: false, parameters: parameters);
        }

        public override String GetDescription()
        {
            return ResourceUtil.GetString("Msg_FileCommandDeleteCommandDescription")
                + this.FilePath.ToString(true);
        }

        public override void Read(XElement data)
        {
            this.FilePath.Read(data.Element("FilePath"));
            // FilePath is read into the existing path object; the attribute defaults to None when
            // missing.
            this.FileNotFoundAction = XmlUtil.GetXAttributeEnumValue<FileNotFoundAction>(data, "FileNotFoundAction", FileNotFoundAction.None);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                this.FilePath.Save("FilePath"),
                new XAttribute("FileNotFoundAction", this.FileNotFoundAction));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // The path is cloned so edits to the copy don't reach this command.
            return new FileCommandDelete(action) { FilePath = this.FilePath.Clone(), FileNotFoundAction = this.FileNotFoundAction };
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText(ResourceUtil.GetString("Msg_FileCommandDeleteCommandDescription"));
            step.Description.AddFileName(this.FilePath.ToString(false));
            step.Description.AddText(ResourceUtil.GetString("Msg_PeriodInDescription"));

            // Any value other than None is worded as halting project execution.
            step.AddParagraph(ResourceUtil.GetString("Msg_FileNotFoundActionDescription") + (this.FileNotFoundAction == FileNotFoundAction.None ? ResourceUtil.GetString("Msg_DoNothingLower") : ResourceUtil.GetString("Msg_HaltProjectExecutionLower")) + ResourceUtil.GetString("Msg_PeriodInDescription"));
        }
    }
}
