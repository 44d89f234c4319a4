/*
 * Describes a file command that deletes all files in one folder; its only setting is that folder's
 * path, held as a TypifiedPath. Parameter collection, validation, XML reading and saving, cloning
 * and documentation are each forwarded to that path object, so the command itself adds only its
 * wording and the FolderPath element name.
 */
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using System.Security;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
    public class FileCommandDeleteAll : FileCommandBase
    {
        /// <summary>
        /// Passes null as the transformation; Clone builds its copy through this constructor.
        /// </summary>
        public FileCommandDeleteAll()
            : this(null)
        {
        }

        public FileCommandDeleteAll(FileCommandTransformation transformation)
            : base(transformation)
        {
        }

        private TypifiedPath folderPath = new TypifiedPath();
        /// <summary>
        /// Inputted path to folder where files are deleted, may contain parameters. Use FolderPathWithParamValues in order to get value after parsing of parameters.
        /// </summary>
        public TypifiedPath FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(Project proj, ErrorCollection res)
        {
            FolderPath.ValidateProperties(res, "Folder path cannot be empty", true, proj.Parameters);    
        }

        public override string GetDescription()
        {
            return "Delete all files in folder with path: " + FolderPath.Value;
        }

        public override void Read(XElement data)
        {
            // The element name must match the one Save writes, so that a saved command reads its
            // path back.
            FolderPath.Read(data.Element("FolderPath"));
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                FolderPath.Save("FolderPath"));
        }

        public override FileCommandBase Clone()
        {
            return new FileCommandDeleteAll
                       {
                           FolderPath = this.FolderPath.Clone()
                       };
        }

        public override void GenerateDocumentation(Step step)
        {
            // The path goes through AddFileName, between two plain text pieces, so the
            // documentation shows it as a file name.
            step.Description.AddText("Delete all files in folder with path: ");
            step.Description.AddFileName(FolderPath.ToString(false));
            step.Description.AddText(" .");
        }
    }
}
