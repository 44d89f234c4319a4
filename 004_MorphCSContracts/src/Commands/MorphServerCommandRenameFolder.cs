/*
 * Defines a server command that renames one folder. It holds the folder path and the new name as
 * typed text values, plus one enum option for a missing folder. The texts go to child elements and
 * the option to an attribute. Read looks each one up by name and falls back to None when the
 * attribute is absent. Validation and column and parameter collection pass each step on to the two
 * texts, path first and then name.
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
    [HelpTopic("morphservercommand-renamefolder")]
    [ActionCapability(ActionCapability.RenameFolder)]
    public class MorphServerCommandRenameFolder : MorphServerCommandBase
    {
        private TypifiedText targetFolderPath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText newName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// This field has no initializer, so a command built in code holds the enum's default
        /// value, while one read without the attribute holds None.
        /// </summary>
        private FolderNotFoundOption folderNotFoundOption;

        public MorphServerCommandRenameFolder(MorphServerCommandAction action)
            : base(action)
        {
        }

        public TypifiedText TargetFolderPath
        {
            get { return targetFolderPath; }
            set { targetFolderPath = value; }
        }

        public TypifiedText NewName
        {
            get { return newName; }
            set { newName = value; }
        }

        public FolderNotFoundOption FolderNotFoundOption
        {
            get { return folderNotFoundOption; }
            set { folderNotFoundOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.TargetFolderPath.CollectColumnNames(refColumnNames);
            this.NewName.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.TargetFolderPath.CollectParameterNames(refParameterNames);
            this.NewName.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Both texts pass true for the boolean argument and report into the same error collection.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.TargetFolderPath.ValidateProperties(res, "target folder path", true, parameters, FirstInput);
            this.NewName.ValidateProperties(res, "new name", true, parameters, FirstInput);
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return "Rename the folder " + this.TargetFolderPath.ToString("", "", false, string.Empty) + " to " + this.NewName.ToString("", "", false, string.Empty);
        }

        /// <summary>
        /// The option is read from an attribute of data itself, not from a child element.
        /// </summary>
        public override void Read(XElement data)
        {
            this.TargetFolderPath.Read(data.Element("target-folder-path"));
            this.NewName.Read(data.Element("new-name"));
            this.FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue<FolderNotFoundOption>(data, "folder-not-found-option", FolderNotFoundOption.None);
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                this.TargetFolderPath.Save("target-folder-path"),
                this.NewName.Save("new-name"),
                XmlUtil.CreateAttribute("folder-not-found-option", this.FolderNotFoundOption));
        }

        /// <summary>
        /// The texts are cloned, while the enum option is copied by value.
        /// </summary>
        public override MorphServerCommandBase Clone(MorphServerCommandAction action)
        {
            return new MorphServerCommandRenameFolder(action)
            {
                TargetFolderPath = this.TargetFolderPath.Clone(),
                NewName = this.NewName.Clone(),
                FolderNotFoundOption = this.FolderNotFoundOption
            };
        }

        /// <summary>
        /// The current path is rendered as a path and the new name as a folder. This gives a
        /// sentence of the form Rename the directory X with Y, followed by a sentence built from
        /// the lower-cased description of the missing-folder option.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph actionSentence = new Paragraph("Rename the directory ");
            this.TargetFolderPath.AddAsPathToDocumentation(actionSentence, string.Empty, string.Empty, false);
            actionSentence.AddText(" with ", null);
            this.NewName.AddAsFolderToDocumentation(actionSentence, "");
            actionSentence.AddText(" ", null);
            actionSentence.AddText("If the directory does not exist, " + EnumUtil.GetEnumDescription(this.FolderNotFoundOption).ToLower() + " ", null);
            step.AddParagraph(actionSentence);
        }
    }
}
