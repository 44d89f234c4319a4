/*
 * Defines a server command that renames one file. It holds the current path and the new name as
 * typed text values, plus two enum options: one for a missing source file and one for a target
 * that already exists. The texts are stored as child elements and the options as attributes, and
 * all are read back by name, so the order in which Save writes them does not matter. Validation
 * and column and parameter collection pass each step on to the two texts. Documentation turns each
 * option's description into a trailing sentence.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("morphservercommand-renamefile")]
    [ActionCapability(ActionCapability.RenameFile)]
    public class MorphServerCommandRenameFile : MorphServerCommandBase
    {
        private TypifiedText oldFilePath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText newName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// This field has no initializer, so it starts at the enum's default value until Read or a
        /// setter changes it.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption;
        /// <summary>
        /// A command built in code starts at DoNothing. One read from XML without the attribute
        /// gets Overwrite instead.
        /// </summary>
        private FileExistsOption fileExistsOption = FileExistsOption.DoNothing;

        public MorphServerCommandRenameFile(MorphServerCommandAction action)
            : base(action)
        {
        }

        public TypifiedText OldFilePath
        {
            get { return oldFilePath; }
            set { oldFilePath = value; }
        }

        public TypifiedText NewName
        {
            get { return newName; }
            set { newName = value; }
        }

        public FileNotFoundOption FileNotFoundOption
        {
            get { return fileNotFoundOption; }
            set { fileNotFoundOption = value; }
        }

        public FileExistsOption FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.OldFilePath.CollectColumnNames(refColumnNames);
            this.NewName.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.OldFilePath.CollectParameterNames(refParameterNames);
            this.NewName.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Both texts are validated with the boolean argument set to true and report into the same
        /// collection.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.OldFilePath.ValidateProperties(res, "old file path", true, parameters, FirstInput);
            this.NewName.ValidateProperties(res, "new name", true, parameters, FirstInput);
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return "Rename the file " + this.OldFilePath.ToString("", "", false, string.Empty) + " to " + this.NewName.ToString("", "", false, string.Empty);
        }

        /// <summary>
        /// Options missing from the XML fall back to None and Overwrite respectively.
        /// </summary>
        public override void Read(XElement data)
        {
            this.OldFilePath.Read(data.Element("old-file-path"));
            this.NewName.Read(data.Element("new-name"));
            this.FileNotFoundOption = XmlUtil.GetXAttributeEnumValue<FileNotFoundOption>(data, "file-not-found-option", FileNotFoundOption.None);
            this.FileExistsOption = XmlUtil.GetXAttributeEnumValue<FileExistsOption>(data, "file-exists-option", FileExistsOption.Overwrite);
        }

        /// <summary>
        /// The new name is written before the old path, the reverse of Read's order. This has no
        /// effect, because Read looks each element up by name.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name,
                this.NewName.Save("new-name"),
                this.OldFilePath.Save("old-file-path"),
                XmlUtil.CreateAttribute("file-not-found-option", this.FileNotFoundOption),
                XmlUtil.CreateAttribute("file-exists-option", this.FileExistsOption));
        }

        /// <summary>
        /// The texts are cloned, while the enum options are value types and are copied by
        /// assignment.
        /// </summary>
        public override MorphServerCommandBase Clone(MorphServerCommandAction action)
        {
            return new MorphServerCommandRenameFile(action)
            {
                NewName = this.NewName.Clone(),
                OldFilePath = this.OldFilePath.Clone(),
                FileNotFoundOption = this.FileNotFoundOption,
                FileExistsOption = this.FileExistsOption
            };
        }

        /// <summary>
        /// Example: with paths shown as a.txt and b.txt, the paragraph reads Rename the file a.txt
        /// to b.txt, followed by one sentence per option built from its lower-cased description.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph actionSentence = new Paragraph("Rename the file ");
            this.OldFilePath.AddAsFileToDocumentation(actionSentence, "");
            actionSentence.AddText(" to ", null);
            this.NewName.AddAsFileToDocumentation(actionSentence, "");
            actionSentence.AddText(" ", null);
            actionSentence.AddText("If the file does not exist, " + EnumUtil.GetEnumDescription(this.FileNotFoundOption).ToLower() + " ", null);
            actionSentence.AddText("If the new file already exists, " + EnumUtil.GetEnumDescription(this.FileExistsOption).ToLower() + " ", null);
            step.AddParagraph(actionSentence);
        }
    }
}
