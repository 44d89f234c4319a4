/*
 * Describes a step that lists the folders under a remote OneDrive folder and outputs one row per
 * folder, with the chosen folder properties as columns. RemoteFolderPath picks the folder, and
 * Columns picks the properties, starting with FolderNameWithPath alone. Read and Save map both to
 * the child elements remotefolderpath and columns. Read also rejects the same unsupported property
 * columns that ValidateProperties reports, so a stored definition containing them fails to load
 * instead of only failing validation. Parameter and column collection and the generated
 * documentation all draw on these two properties.
 */
using System;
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
    [HelpTopic("onedrivecommand-listfolders")]
    [ActionCapability(ActionCapability.ListFolders)]
    public class OneDriveCommandListFolders
        : OneDriveCommandBase
    {
        #region constructor

        public OneDriveCommandListFolders(OneDriveCommandAction action) : base(action)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// If RemoteFolderPath is not filled in ListFolders from root folder.
        /// </summary>
        public TypifiedText RemoteFolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Collection with source columns that defines what folder properties to read.
        /// By default the output dataset will have the column FolderNameWithPath.
        /// </summary>
        public FolderColumnCollection Columns { get; set; } = new FolderColumnCollection() { FolderColumn.FolderNameWithPath };

        #endregion

        #region public methods

        /// <summary>
        /// Validate this instance.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The remote path is checked with its third argument false. GenerateDocumentation
            // treats an empty, "\" or "/" path as the root folder.
            RemoteFolderPath.ValidateProperties(res, "folder path", false, parameters, FirstInput);
            // An empty column collection adds an error, since the step would then have no
            // properties to output per folder.
            if (!Columns.Any())
                res.Add("Columns must be specified for a ListFolders, if none are specified we don't know what the user wants!");

            // Five folder properties are refused: DateCreated, DateModified, ReadOnly, CreatedBy
            // and ModifiedBy. Any number of them adds just one error. Read applies the same test
            // but throws, so both lists must be kept identical.
            if (Columns.Contains(FolderColumn.DateCreated) || Columns.Contains(FolderColumn.DateModified) ||
                Columns.Contains(FolderColumn.ReadOnly) || Columns.Contains(FolderColumn.CreatedBy) ||
                Columns.Contains(FolderColumn.ModifiedBy))
                res.Add("Filesystems (e.g. the local drive filesystem) does not support DateCreated, DateModified, ReadOnly, CreatedBy or ModifiedBy columns in ListFolders!");
        }

        /// <summary>
        /// Get a short, but descriptive indicator of the action this command will perform.
        /// </summary>
        public override string GetDescription()
        {
            return "Get folder info from: " + RemoteFolderPath.ToString("");
        }

        /// <summary>
        /// Collect the names of all parameter that are used.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Collect the names of all columns that are used.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Column references in the remote path come first, then every description in Columns.
            // The AddRange is skipped when the descriptions are null or empty.
            RemoteFolderPath.CollectColumnNames(refColumnNames);

            if (!Columns.Descriptions.IsEnumerableNullOrEmpty())
            {
                refColumnNames.AddRange(Columns.Descriptions);
            }
        }

        /// <summary>
        /// Reads the specified xml element.
        /// </summary>
        public override void Read(XElement data)
        {
            RemoteFolderPath.Read(data.Element("remotefolderpath"));
            // The check below runs on the collection exactly as loaded here, after the path has
            // been read.
            Columns.Read(data.Element("columns"));

            // Unlike ValidateProperties, which only adds an error, this throws. A saved definition
            // with any of these five columns therefore cannot be loaded at all.
            if (Columns.Contains(FolderColumn.DateCreated) || Columns.Contains(FolderColumn.DateModified) ||
                Columns.Contains(FolderColumn.ReadOnly) || Columns.Contains(FolderColumn.CreatedBy) ||
                Columns.Contains(FolderColumn.ModifiedBy))
                throw new Exception("Filesystems (e.g. the local drive filesystem) does not support DateCreated, DateModified, ReadOnly, CreatedBy or ModifiedBy columns in ListFolders!");
        }

        /// <summary>
        /// Saves this instance in xml format
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name,
                RemoteFolderPath.Save("remotefolderpath"),
                Columns.Save("columns")
            );
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            // Bound to the given action, with Clone called on the path and on the column
            // collection instead of sharing those instances.
            return new OneDriveCommandListFolders(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                Columns = Columns.Clone()
            };
        }

        /// <summary>
        /// Generates the documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("SFTP ListFolders action retrieves informations about the folders in a remote folder.");
            // A trimmed path of "\", "/" or "" counts as the root. For example, " / " trims to "/"
            // and takes the else branch, while Archive is added as a path.
            if (!HelperUtil.IsOneOf(RemoteFolderPath.ToString("").Trim(), "\\", "/", ""))      // root
            {
                RemoteFolderPath.AddAsPathToDocumentation(step.Description, "remote folder path", "", false);
            }
            else
            {
                step.Description.AddText("in the root folder.");
            }

            step.Description.AddText(" Each folder found is output on a '");
            // The connector definition's name is shown as the record name. A null name becomes an
            // empty string before it reaches AddFileName.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText("' record and for each folder the following information about the folder will be provided as columns on the output dataset: ");

            // The column details are added as separate step items after the description: a lead-in
            // paragraph, then an unordered list with one entry per column description.
            step.Items.Add(new Paragraph("For each folder found the following information about the folder will be provided as columns on the output dataset:"));
            step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
        }

        #endregion
    }
}
