/*
 * Describes a Dropbox action step that renames one remote folder, holding the folder's path and
 * the new name. Each of the two values can report the column and parameter names it uses, validate
 * itself, and read and save its own child element. Both are required in validation, and both are
 * cloned when the command is copied to another action. GenerateDocumentation writes the folder
 * path and the data connector's file name into the step description and adds a short second
 * paragraph.
 */
using System.Collections.Generic;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("dropboxcommand-renamefolder")]
    [ActionCapability(ActionCapability.RenameFolder)]
    public class DropboxCommandRenameFolder : DropboxCommandBase
    {
        //members

        TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);
        TypifiedText newName = new TypifiedText(TypifiedTextType.Text);

        //constructors

        public DropboxCommandRenameFolder(DropboxCommandAction action) : base(action) { }

        //public properties

        public TypifiedText FolderPath { get { return folderPath; } set { folderPath = value; } }

        public TypifiedText NewName { get { return newName; } set { newName = value; } }

        //public methods

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The folder path and the new name may each refer to columns, so both add their names
            // to the list.
            FolderPath.CollectColumnNames(refColumnNames);
            NewName.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
            NewName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both values are passed true and use their own labels, so a problem with each one is
            // reported separately.
            FolderPath.ValidateProperties(res, "Remote Folder Path", true, parameters, FirstInput);
            NewName.ValidateProperties(res, "New Folder Name", true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // Only the folder path appears in this short description; the new name is not
            // included.
            return "Rename the " + FolderPath.ToString("Parameter '", "'");
        }

        public override void Read(XElement data)
        {
            if (data == null)
                return;
            // Each value is read from its own child element, and these names must match the ones
            // used in Save.
            FolderPath.Read(data.Element("FolderPath"));
            NewName.Read(data.Element("NewName"));
        }

        public override XElement Save(string name)
        {
            // The folder path and the new name are saved as two sibling child elements under the
            // named element.
            return new XElement(name, new object[]
            {
                FolderPath.Save("FolderPath"),
                NewName.Save("NewName")
            });
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // Each value gets its own clone, so editing the new name on the copy does not change
            // this command.
            return new DropboxCommandRenameFolder(action)
            {
                FolderPath = FolderPath.Clone(),
                NewName = NewName.Clone()
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Rename the ");
            FolderPath.AddAsPathToDocumentation(step.Description, "Parameter ", string.Empty);
            step.Description.AddText(" remote folder using the ");
            // Uses an empty file name when the data connector definition has no name.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(" file definition for configuration.");

            step.AddParagraph("Uses the Dropbox Service to rename the folder.");
        }
    }
}
