/*
 * Describes a command that creates a folder with a given name inside a parent folder. It also
 * records whether an existing folder of that name causes a failure or is ignored. The name is
 * typed text and the parent is a path. Each method handles both of them: collecting columns and
 * parameters, validating, reading and saving XML, and cloning. The two text methods build the
 * sentence "Create a folder named … in …". GenerateDocumentation adds one more sentence taken from
 * the option's enum description.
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
    [HelpTopic("filecommand-createfolder")]
    [ActionCapabilityAttribute(ActionCapability.CreateFolder)]
    public class FileCommandCreateFolder : FileCommandBase
    {
        #region Properties

        /// <summary>
        /// The name is typed text of kind Text, not a path, so its validation and rendering use the
        /// TypifiedText methods.
        /// </summary>
        private TypifiedText folderName = new TypifiedText(TypifiedTextType.Text);
        private TypifiedPath parentFolderPath = new TypifiedPath(true);
        /// <summary>
        /// Starts as Fail, which is also Read's fallback, so a new command and one read without the
        /// attribute agree.
        /// </summary>
        private FailDoNothingOption folderExistsOption = FailDoNothingOption.Fail;

        #endregion

        public FileCommandCreateFolder(FileCommandAction action) : base(action) { /* left empty */ }

        public TypifiedText FolderName { get { return this.folderName; } set { this.folderName = value; } }
        public TypifiedPath ParentFolderPath { get { return this.parentFolderPath; } set { this.parentFolderPath = value; } }
        public FailDoNothingOption FolderExistsOption { get { return this.folderExistsOption; } set { this.folderExistsOption = value; } }

        #region Overrides

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FolderName.CollectColumnNames(refColumnNames);
            this.ParentFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FolderName.CollectParameterNames(refParameterNames);
            this.ParentFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            //folderName: basic validation on refId and type
            this.FolderName.ValidateProperties(res, "Folder name", true, parameters, this.FirstInput);
            //parentFolderPath: validate type in ('Folder path')
            this.ParentFolderPath.ValidateProperties(res, "Parent folder path", true, this.Project, parameters, this.FirstInput, true);
        }

        public override string GetDescription()
        {
            // The name is rendered by TypifiedText.ToString with the "file " and "folder "
            // prefixes. The parent is rendered as a folder path.
            return "Create a folder named " + this.FolderName.ToString("file ", "folder ", false, string.Empty) + " in " + this.ParentFolderPath.ToString(true, "folder ");
        }

        public override void Read(XElement data)
        {
            this.FolderName.Read(data.Element(EntityVariableName.FolderName));
            this.ParentFolderPath.Read(data.Element(EntityVariableName.ParentFolderPath));
            // Reads the name and parent from child elements and the option from an attribute. Save
            // writes these same names.
            FolderExistsOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.FolderExistsOption, FailDoNothingOption.Fail);
        }


        public override XElement Save(string name)
        {
            return new XElement(name, this.FolderName.Save(EntityVariableName.FolderName),
                                this.ParentFolderPath.Save(EntityVariableName.ParentFolderPath),
                                XmlUtil.CreateAttribute(EntityVariableName.FolderExistsOption, this.FolderExistsOption));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // Both the name and the parent path are cloned, so the new command shares neither
            // object with this one.
            return new FileCommandCreateFolder(action) { FolderName = this.FolderName.Clone(), ParentFolderPath = this.ParentFolderPath.Clone(), FolderExistsOption = this.FolderExistsOption };
        }


        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Create a folder named ");
            this.FolderName.AddAsPathToDocumentation(step.Description, "folder ", string.Empty, false);
            step.Description.AddText(" in ");
            this.ParentFolderPath.AddFolderToDocumentation(step.Description, "folder ");
            step.Description.AddText(".");
            // The enum description is lowercased so that it reads correctly in the middle of the
            // sentence.
            step.AddParagraph("If a folder with the same name already exists it will " + EnumUtil.GetEnumDescription(this.FolderExistsOption).ToLower() + ".");
        }


        #endregion
    }
}
