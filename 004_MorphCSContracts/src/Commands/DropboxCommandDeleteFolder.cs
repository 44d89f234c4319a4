/*
 * Describes a Dropbox action step that deletes one remote folder, whose path may be typed text or
 * may refer to parameters or columns, and what the action does when the folder is absent. The path
 * object does most of the work: it reports the column and parameter names it uses, validates
 * itself, reads and saves its own child element, and writes itself into documentation. The
 * not-found option is kept as an XML attribute next to that child element. Clone gives the new
 * command its own copy of the path rather than sharing this one's.
 */
using System.Collections.Generic;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("dropboxcommand-deletefolder")]
    [ActionCapability(ActionCapability.DeleteFolder)]
    public class DropboxCommandDeleteFolder : DropboxCommandBase
    {
        //members

        TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// New commands default to Fail, while Read uses None when the attribute is missing from
        /// the XML.
        /// </summary>
        FolderNotFoundOption folderNotFoundOption = FolderNotFoundOption.Fail;

        //constructors

        public DropboxCommandDeleteFolder(DropboxCommandAction action) : base(action) { }

        //public properties

        public TypifiedText RemoteFolderPath { get { return remoteFolderPath; } set { remoteFolderPath = value; } }

        public FolderNotFoundOption FolderNotFoundOption { get { return folderNotFoundOption; } set { folderNotFoundOption = value; } }

        //public methods

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Delegates to the path value, which adds whatever column names it refers to.
            RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Passes true here, whereas the list commands pass false for their folder path because
            // an empty path there stands for the Dropbox root.
            RemoteFolderPath.ValidateProperties(res, "Remote Folder Path", true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            return "Deletes the " + RemoteFolderPath.ToString("Parameter '", "'");
        }

        public override void Read(XElement data)
        {
            if (data == null)
                return;
            // The path is read from a child element named RemoteFolderPath, the same name Save
            // writes, so renaming one side breaks loading of saved projects.
            RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
            FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue<FolderNotFoundOption>(data, "folderNotFoundOption", FolderNotFoundOption.None);
        }

        public override XElement Save(string name)
        {
            return new XElement(name, new object[]
            {
                RemoteFolderPath.Save("RemoteFolderPath"),
                XmlUtil.CreateAttribute("folderNotFoundOption", FolderNotFoundOption)
            });
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // The path is cloned rather than shared, so later edits to one command's path object
            // do not reach the other through a common reference.
            return new DropboxCommandDeleteFolder(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                FolderNotFoundOption = FolderNotFoundOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Deletes the ");
            RemoteFolderPath.AddAsPathToDocumentation(step.Description, "Parameter ", string.Empty);
            step.Description.AddText(" remote folder using the ");
            // Uses an empty file name when the action's data connector definition has no name, so
            // the sentence is still built.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(" file definition for configuration.");

            // The option's enum description is lower-cased so that it reads as the end of the
            // sentence.
            step.AddParagraph("If the remote folder is not found, the action " + EnumUtil.GetEnumDescription(FolderNotFoundOption).ToLower() + ".");
        }
    }
}
