/*
 * Describes a Dropbox action step that lists the folders in a remote folder and returns a chosen
 * set of folder columns. The remote path reports its own column and parameter names, and
 * CollectColumnNames adds the descriptions of the output columns. ValidateProperties requires at
 * least one column and allows an empty path. GenerateDocumentation builds the step description in
 * parts and treats a root or empty path as the Dropbox folder. Read, Save and Clone move the path
 * and the column set together, using matching element names.
 */
using System.Collections.Generic;
using System.Linq;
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
    [HelpTopic("dropboxcommand-listfolders")]
    [ActionCapability(ActionCapability.ListFolders)]
    public class DropboxCommandListFolders : DropboxCommandBase
    {
        //members
        TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// A new command starts with the folder name with its path as its only column, so the
        /// non-empty column check passes by default.
        /// </summary>
        FolderColumnCollection columns = new FolderColumnCollection { FolderColumn.FolderNameWithPath };

        //constructors
        public DropboxCommandListFolders(DropboxCommandAction action) : base(action) { }

        //public properties

        public TypifiedText RemoteFolderPath { get { return remoteFolderPath; } set { remoteFolderPath = value; } }

        public FolderColumnCollection Columns { get { return columns; } set { columns = value; } }


        //public methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The path is not required; an empty value is documented as the Dropbox folder itself.
            RemoteFolderPath.ValidateProperties(res, "Remote Folder Path", false, parameters, FirstInput);
            // An empty column collection is reported as an error rather than accepted as listing
            // nothing.
            if (!Columns.Any())
            {
                res.Add("File List Columns must consist of at least one item");
            }
        }

        public override string GetDescription()
        {
            return "Lists the folders in the " + RemoteFolderPath.ToString("Parameter '", "'");
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);

            // The output column descriptions are added after any columns the path refers to; an
            // empty or null description set adds nothing.
            if (!Columns.Descriptions.IsEnumerableNullOrEmpty())
            {
                refColumnNames.AddRange(Columns.Descriptions);
            }
        }

        public override void Read(XElement data)
        {
            if (data == null)
                return;
            RemoteFolderPath.Read(data.Element("RemoteFolderPath"));
            // Both parts come from child elements named RemoteFolderPath and Columns, the same
            // names Save writes.
            Columns.Read(data.Element("Columns"));
        }

        public override XElement Save(string name)
        {
            return new XElement(name, new object[]{
                RemoteFolderPath.Save("RemoteFolderPath"),
                Columns.Save("Columns")
            });
        }

        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // Both the path and the column collection are cloned, so neither is shared with the
            // new command.
            return new DropboxCommandListFolders(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                Columns = Columns.Clone()
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Lists the folders in the ");
            // The path text is trimmed before the comparison, so "/", "\" or a blank path all
            // produce the words "Dropbox folder" instead of a path.
            if (!RemoteFolderPath.ToString(string.Empty, "'", false, string.Empty).Trim().IsOneOf("/", "\\", string.Empty))
            {
                RemoteFolderPath.AddAsPathToDocumentation(step.Description, "Parameter ", string.Empty);
            }
            else
            {
                step.Description.AddText("Dropbox folder");
            }
            step.Description.AddText(" using the ");
            // Uses an empty name when the data connector definition has no name.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(" file definition for configuration.");

            // The column descriptions follow as an unordered list, one item for each chosen
            // column.
            step.Items.Add(new Paragraph("Each file in the folder will include the following columns:"));
            step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
        }
    }
}
