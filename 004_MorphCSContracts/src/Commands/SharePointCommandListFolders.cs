/*
 * Holds the settings of a SharePoint command that lists the folders under a remote folder path,
 * along with the columns its output carries. The class keeps two pieces of state, the path and the
 * column set, and every override works on both. ValidateProperties checks them, Read and Save move
 * them to and from named XML child elements, and Clone deep-copies them. The collect methods
 * report the parameter and column names they refer to. GenerateDocumentation turns the same state
 * into a readable step and uses a root-directory phrase when the path is blank or names the root.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("sharepointcommand-listfolders")]
    [ActionCapability(ActionCapability.ListFolders)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "<Pending>")]
    public class SharePointCommandListFolders : SharePointCommandBase
    {
        public SharePointCommandListFolders(SharePointCommandAction action)
            : base(action)
        { }

        private TypifiedText _remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText RemoteFolderPath { get { return _remoteFolderPath; } set { _remoteFolderPath = value; } }

        /// <summary>
        /// Starts with the folder-name-with-path column, so a new command passes the empty-column
        /// check in ValidateProperties; assigning an empty collection makes validation report an
        /// error.
        /// </summary>
        private FolderColumnCollection _columns = new FolderColumnCollection() { FolderColumn.FolderNameWithPath };
        public FolderColumnCollection Columns { get { return _columns; } set { _columns = value; } }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            RemoteFolderPath.ValidateProperties(res, Resources._folder_path, false, parameters, FirstInput);
            // An empty selection is only reported as an error; no default column is put back.
            if (!Columns.Any())
                res.Add(Resources.No_columns_selected);
        }

        public override string GetDescription()
        {
            // The description is the list-folders prefix followed by the rendered path, so only
            // the path varies between commands.
            return Resources.ListFolders + RemoteFolderPath.ToString(Resources.remotepath_up_lower, Resources._folder_path, false, string.Empty);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);
            // Column descriptions are appended only when the sequence is neither null nor empty;
            // otherwise only the path's names are reported.
            if (!CollectionUtil.IsEnumerableNullOrEmpty(Columns.Descriptions))
                refColumnNames.AddRange(Columns.Descriptions);
        }

        public override void Read(XElement data)
        {
            // The element names here must match those written by Save, or a saved command reads
            // back with default values.
            RemoteFolderPath.Read(data.Element(XmlElement.RemoteFolderPath));
            Columns.Read(data.Element(XmlElement.Columns));
        }

        public override XElement Save(string name)
        {
            return new XElement(name, RemoteFolderPath.Save(XmlElement.RemoteFolderPath), Columns.Save(XmlElement.Columns));
        }

        public override SharePointCommandBase Clone(SharePointCommandAction action)
        {
            var result = new SharePointCommandListFolders(action);
            result.RemoteFolderPath = RemoteFolderPath.Clone();
            // Both values are cloned rather than shared, so editing the copy's path or columns
            // leaves this command unchanged.
            result.Columns = Columns.Clone();
            return result;
        }

        public override void GenerateDocumentation(Documentation.Step step, Project proj)
        {
            step.Description.AddText(Resources.ListFolders);
            // The path is rendered without a prefix and trimmed, then compared with the
            // root-folder, all-sites and empty texts. For example, a path of only spaces trims to
            // empty, so the step shows the root-directory phrase instead of a path.
            if (!RemoteFolderPath.ToString(string.Empty, Resources._folder_path, false, string.Empty).Trim().IsOneOf(Resources.root_folder, Resources.all_sites, string.Empty))
                RemoteFolderPath.AddAsPathToDocumentation(step.Description, Resources._folder_path, string.Empty, false);
            else
                step.Description.AddText(Resources.root_directory);
            step.Description.AddText(Resources.outside_datahub_column);
            // A null connector name is written as an empty file name.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(Resources.column_lower);
            step.Items.Add(new Documentation.Paragraph(Resources.IncludesTheFollowingColumns));
            // Each column description becomes one item in an unordered list.
            step.Items.Add(new Documentation.List(Documentation.ListType.Unordered, Columns.Descriptions));
        }
    }
}
