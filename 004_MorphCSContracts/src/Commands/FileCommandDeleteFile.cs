/*
 * Describes a command that deletes a single file and records what to do if the file is not there.
 * The file path drives column and parameter collection, validation, and the XML round trip. Clone
 * copies the path and the option onto a command bound to another action. GenerateDocumentation
 * adds a sentence built from the path and a paragraph describing the not-found option.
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
    [HelpTopic("filecommand-deletefile")]
    [ActionCapabilityAttribute(ActionCapability.DeleteFile)]
    public class FileCommandDeleteFile : FileCommandBase
    {
        #region Properties

        /// <summary>
        /// Uses the parameterless constructor, as the source path of the copy/move command does.
        /// </summary>
        private TypifiedPath filePath = new TypifiedPath();
        /// <summary>
        /// A new command starts at HaltProjectExecution. Read uses None when the attribute is
        /// absent.
        /// </summary>
        private FileNotFoundOption fileNotFoundOption = FileNotFoundOption.HaltProjectExecution;

        #endregion

        public FileCommandDeleteFile(FileCommandAction action) : base(action) { /* left empty */ }

        public TypifiedPath FilePath { get { return this.filePath; } set { this.filePath = value; } }
        public FileNotFoundOption FileNotFoundOption { get { return this.fileNotFoundOption; } set { this.fileNotFoundOption = value; } }

        #region Overrides
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FilePath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FilePath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            //filePath: validate type in ('File path')
            this.FilePath.ValidateProperties(res, "File path", true, this.Project, parameters, this.FirstInput, true);
        }

        public override string GetDescription()
        {
            return "Delete " + this.FilePath.ToString(true, "file ");
        }

        public override void Read(XElement data)
        {
            this.FilePath.Read(data.Element(EntityVariableName.FilePath));
            // A missing attribute gives None, not the HaltProjectExecution that a new command
            // starts with.
            this.FileNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, EntityVariableName.FileNotFoundOption, FileNotFoundOption.None);
        }


        public override XElement Save(string name)
        {
            // Writes the path as a child element and the option as an attribute, matching the
            // names Read uses.
            return new XElement(name, this.FilePath.Save(EntityVariableName.FilePath), 
                                XmlUtil.CreateAttribute(EntityVariableName.FileNotFoundOption, this.FileNotFoundOption));
        }

        public override FileCommandBase Clone(FileCommandAction action)
        {
            // The path is cloned and the enum is copied by value.
            return new FileCommandDeleteFile(action) { FilePath = this.FilePath.Clone(), FileNotFoundOption = this.FileNotFoundOption };
        }


        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Delete ");
            this.FilePath.AddToDocumentation(step.Description, "file ", string.Empty);
            step.Description.AddText(".");
            // The not-found paragraph comes from DocumentationUtil with the lead-in "If the file
            // does not exist, ", the same call that the copy/move command uses.
            step.AddParagraph(DocumentationUtil.GetDocumentation(null, this.FileNotFoundOption, "If the file does not exist, ", true)); 
        }

        #endregion
    }
}
