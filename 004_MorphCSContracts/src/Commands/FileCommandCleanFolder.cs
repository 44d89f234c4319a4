/*
 * Describes a command that cleans one folder. It holds the folder path and a setting for what
 * happens to the folder's subfolders, and it implements the hooks that the command framework calls
 * on it. Read and Save move both values to and from an XML element. Clone copies them onto a new
 * command that is bound to another action. ValidateProperties and the two Collect methods pass
 * their work to the path. GetDescription and GenerateDocumentation turn the settings into readable
 * text.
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
    [HelpTopic("filecommand-cleanfolder")]
    [ActionCapabilityAttribute(ActionCapability.CleanFolder)]
    public class FileCommandCleanFolder : FileCommandBase
    {
        #region Properties

        /// <summary>
        /// Built with the true flag, which every folder path in these commands uses. It starts as
        /// an object, so the Collect and Validate methods can call it before Read has run.
        /// </summary>
        private TypifiedPath folderPath = new TypifiedPath(true);
        /// <summary>
        /// Holds the enum's default value until Read or a caller sets it. Read uses Delete when the
        /// XML attribute is absent.
        /// </summary>
        private CleanSubfoldersOption cleanSubfoldersOption;

        #endregion

        public FileCommandCleanFolder(FileCommandAction action) : base(action) { /* left empty */ }

        public TypifiedPath FolderPath { get { return this.folderPath; } set { this.folderPath = value; } }
        public CleanSubfoldersOption CleanSubfoldersOption { get { return this.cleanSubfoldersOption; } set { this.cleanSubfoldersOption = value; } }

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
            // The text is "Clean " followed by the path as it renders with the "folder " prefix.
            return "Clean " + this.FolderPath.ToString(true, "folder ");
        }

        public override void Read(XElement data)
        {
            // Reads the path from a child element and the option from an attribute. These are the
            // names that Save writes, so a saved command reads back with the same values. A
            // missing option attribute gives Delete.
            this.FolderPath.Read(data.Element(EntityVariableName.FolderPath));
            this.CleanSubfoldersOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.CleanSubfoldersOption, CleanSubfoldersOption.Delete);
        }


        public override XElement Save(string name)
        {
            // The path is written as a child element and the option as an attribute on the element
            // with the given name. Read expects this layout.
            return new XElement(name, this.FolderPath.Save(EntityVariableName.FolderPath),
                                XmlUtil.CreateAttribute(EntityVariableName.CleanSubfoldersOption, this.CleanSubfoldersOption));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // The path is cloned, so later edits to the copy's path leave the original unchanged.
            // The enum is copied by value.
            return new FileCommandCleanFolder(action) { FolderPath = this.FolderPath.Clone(), CleanSubfoldersOption = this.CleanSubfoldersOption };
        }


        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Clean ");
            this.FolderPath.AddToDocumentation(step.Description, "folder ", string.Empty);
            step.Description.AddText(".");
            // Stays empty if the option matches none of the three cases below. In that case
            // AddParagraph receives an empty string.
            var optionText = string.Empty;
            switch (this.CleanSubfoldersOption)
            {
                case CleanSubfoldersOption.Delete:
                    optionText = "All its subfolders will be deleted as well.";
                    break;
                case CleanSubfoldersOption.CleanRecursively:
                    optionText = "All its subfolders will be cleaned recursively.";
                    break;
                case CleanSubfoldersOption.DoNothing:
                    optionText = "Its subfolders will be left untouched.";
                    break;
            }
            step.AddParagraph(optionText);
        }


        #endregion
    }
}
