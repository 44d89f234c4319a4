/*
 * Describes a command that deletes one folder and records whether a missing folder causes a
 * failure or is ignored. The folder path drives column and parameter collection, validation, and
 * the XML round trip. The option is stored as an attribute beside the path. GetDescription and
 * GenerateDocumentation describe the deletion, and GenerateDocumentation adds a sentence taken
 * from the option's enum description.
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
    [HelpTopic("filecommand-deletefolder")]
    [ActionCapabilityAttribute(ActionCapability.DeleteFolder)]
    public class FileCommandDeleteFolder : FileCommandBase
    {
        #region Properties

        /// <summary>
        /// Built with the true flag, like the other folder paths in these commands.
        /// </summary>
        private TypifiedPath folderPath = new TypifiedPath(true);
        /// <summary>
        /// Starts as Fail, which is also Read's fallback, so a new command and one read without the
        /// attribute agree.
        /// </summary>
        private FailDoNothingOption folderNotExistsOption = FailDoNothingOption.Fail;

        #endregion

        public FileCommandDeleteFolder(FileCommandAction action) : base(action) { /* left empty */ }

        public TypifiedPath FolderPath { get { return this.folderPath; } set { this.folderPath = value; } }
        public FailDoNothingOption FolderNotExistsOption { get { return this.folderNotExistsOption; } set { this.folderNotExistsOption = value; } }

        #region Overrides

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            //folderPath: validate type in ('Folder path')
            this.FolderPath.ValidateProperties(res, "Folder path", true, this.Project, parameters, this.FirstInput, false);
        }

        public override string GetDescription()
        {
            return "Delete " + this.FolderPath.ToString(true, "folder ");
        }

        public override void Read(XElement data)
        {
            this.FolderPath.Read(data.Element(EntityVariableName.FolderPath));
            // Reads the path from a child element and the option from an attribute. Save writes
            // these same names.
            this.FolderNotExistsOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.FolderNotExistsOption, FailDoNothingOption.Fail);
        }


        public override XElement Save(string name)
        {
            // Writes the path as a child element and the option as an attribute, which is the
            // layout Read expects.
            return new XElement(name, this.FolderPath.Save(EntityVariableName.FolderPath), 
                                XmlUtil.CreateAttribute(EntityVariableName.FolderNotExistsOption, this.FolderNotExistsOption ));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // The path is cloned and the option is copied by value.
            return new FileCommandDeleteFolder(action) { FolderPath = this.FolderPath.Clone(), FolderNotExistsOption = this.FolderNotExistsOption };
        }


        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Delete ");
            this.FolderPath.AddToDocumentation(step.Description, "folder ", string.Empty);
            step.Description.AddText(".");
            // The enum description is lowercased so that it reads correctly in the middle of the
            // sentence.
            step.AddParagraph("If the folder does not exist it will " + EnumUtil.GetEnumDescription(FolderNotExistsOption).ToLower() + ".");
        }

        #endregion
    }
}
