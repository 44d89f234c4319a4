/*
 * Defines a server command that lists the sub-folders of one folder with a chosen set of folder
 * columns, using the same structure as the file-listing command. A new command starts with two
 * columns: the folder name with path and the folder name. Four metadata columns are refused.
 * ValidateProperties adds an error to the collection, while Read throws, so a stored command that
 * contains any of them fails to load. Persistence uses the "folder-path" and "columns" elements,
 * which are read back by name.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("morphservercommand-listfolders")]
    [ActionCapability(ActionCapability.ListFolders)]
    public class MorphServerCommandListFolders : MorphServerCommandBase
    {
        private TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// With two default columns, a new command already passes the non-empty column check.
        /// </summary>
        private FolderColumnCollection columns = new FolderColumnCollection() { FolderColumn.FolderNameWithPath, FolderColumn.FolderName };

        public MorphServerCommandListFolders(MorphServerCommandAction action)
            : base(action)
        {
        }

        public TypifiedText FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        public FolderColumnCollection Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        /// <summary>
        /// Each check runs no matter what the others find, and all of them add to the same error
        /// collection. So a folder path error, an empty set and an unsupported column can be
        /// reported together.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.FolderPath.ValidateProperties(res, "folder path", false, parameters, FirstInput);
            if (!this.Columns.Any())
            {
                res.Add("Des colonnes doivent être spécifiées");
            }
            if (this.Columns.Contains(FolderColumn.DateCreated)
                || this.Columns.Contains(FolderColumn.ReadOnly)
                || this.Columns.Contains(FolderColumn.CreatedBy)
                || this.Columns.Contains(FolderColumn.ModifiedBy))
            {
                res.Add("Les métadonnées des fichiers (DateCreated, ReadOnly, MimeType, URL, CreatedBy, ModifiedBy) ne sont pas supportées actuellement");
            }
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return "List folders in " + this.FolderPath.ToString("the ", " folder", false, string.Empty) + " of " + dataConnectorDefinition.Description;
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Column descriptions follow the folder path's names in the caller's list and are skipped
        /// when the collection yields none.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FolderPath.CollectColumnNames(refColumnNames);
            if (!CollectionUtil.IsEnumerableNullOrEmpty(this.Columns.Descriptions))
            {
                refColumnNames.AddRange(this.Columns.Descriptions);
            }
        }

        /// <summary>
        /// Unlike ValidateProperties, this path throws, so loading stops at a command that holds an
        /// unsupported column.
        /// </summary>
        public override void Read(XElement data)
        {
            this.FolderPath.Read(data.Element("folder-path"));
            this.Columns.Read(data.Element("columns"));
            if (this.Columns.Contains(FolderColumn.DateCreated)
                || this.Columns.Contains(FolderColumn.ReadOnly)
                || this.Columns.Contains(FolderColumn.CreatedBy)
                || this.Columns.Contains(FolderColumn.ModifiedBy))
            {
                throw new Exception("Les métadonnées des fichiers (DateCreated, ReadOnly, MimeType, URL, CreatedBy, ModifiedBy) ne sont pas supportées actuellement");
            }
        }

        public override XElement Save(string name)
        {
            return new XElement(name,
                this.FolderPath.Save("folder-path"),
                this.Columns.Save("columns"));
        }

        /// <summary>
        /// The new command is bound to the given action and receives clones of both the folder text
        /// and the column collection.
        /// </summary>
        public override MorphServerCommandBase Clone(MorphServerCommandAction action)
        {
            return new MorphServerCommandListFolders(action)
            {
                FolderPath = this.FolderPath.Clone(),
                Columns = this.Columns.Clone()
            };
        }

        /// <summary>
        /// The sentence names the folder. Then the column descriptions are listed as bullets after
        /// a fixed lead-in paragraph.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph paragraph = step.AddParagraph("List the sub-folders in ");
            this.FolderPath.AddAsFolderToDocumentation(paragraph, string.Empty);
            paragraph.AddText(" ", null);
            step.Items.Add(new Paragraph("The information of each file to list are :"));
            step.Items.Add(new List(ListType.Unordered, this.Columns.Descriptions));
        }
    }
}
