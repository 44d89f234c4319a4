/*
 * Defines a server command that lists the files of one folder and reports a chosen set of file
 * columns for each file. The folder is a typed text value, and the columns are a
 * FileColumnCollection that starts with the file name with path. The same six metadata columns are
 * refused in two places: ValidateProperties records an error, while Read throws, so a stored
 * command naming any of them cannot be loaded. Save and Read share the element names "folder-path"
 * and "columns".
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
    [HelpTopic("morphservercommand-listfiles")]
    [ActionCapability(ActionCapability.ListFiles)]
    public class MorphServerCommandListFiles : MorphServerCommandBase
    {
        private TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Because the collection starts with FileNameWithPath, a new command passes the
        /// empty-columns check in ValidateProperties until a caller clears or replaces the
        /// collection.
        /// </summary>
        private FileColumnCollection columns = new FileColumnCollection() { FileColumn.FileNameWithPath };

        public MorphServerCommandListFiles(MorphServerCommandAction action)
            : base(action)
        {
        }

        public TypifiedText FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        public FileColumnCollection Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        /// <summary>
        /// Errors are added to res, not thrown, so an empty column set and an unsupported column
        /// can both be reported in one pass, next to any folder path error.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            this.FolderPath.ValidateProperties(res, "folder path", false, parameters, FirstInput);
            if (!this.Columns.Any())
            {
                res.Add("Des colonnes doivent être spécifiées");
            }
            if (this.Columns.Contains(FileColumn.DateCreated) 
                || this.Columns.Contains(FileColumn.ReadOnly)
                || this.Columns.Contains(FileColumn.MimeType)
                || this.Columns.Contains(FileColumn.URL)
                || this.Columns.Contains(FileColumn.CreatedBy)
                || this.Columns.Contains(FileColumn.ModifiedBy))
            {
                res.Add("Les métadonnées des fichiers (DateCreated, ReadOnly, MimeType, URL, CreatedBy, ModifiedBy) ne sont pas supportées actuellement");
            }
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            return "List files in " + this.FolderPath.ToString("the ", " folder", false, string.Empty) + " of " + dataConnectorDefinition.Description;
        }

        /// <summary>
        /// Only the folder path can carry parameter names; the columns are fixed choices and add
        /// none.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Column descriptions are appended after whatever the folder path adds. The null-or-empty
        /// guard keeps AddRange from being given a null sequence.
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
        /// The check runs after the columns are read, so it inspects the collection as that read
        /// left it, and it throws instead of collecting an error.
        /// </summary>
        public override void Read(XElement data)
        {
            this.FolderPath.Read(data.Element("folder-path"));
            this.Columns.Read(data.Element("columns"));
            if (this.Columns.Contains(FileColumn.DateCreated)
                || this.Columns.Contains(FileColumn.ReadOnly)
                || this.Columns.Contains(FileColumn.MimeType)
                || this.Columns.Contains(FileColumn.URL)
                || this.Columns.Contains(FileColumn.CreatedBy)
                || this.Columns.Contains(FileColumn.ModifiedBy))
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
        /// The copy gets its own cloned folder text and cloned column collection instead of sharing
        /// this command's instances.
        /// </summary>
        public override MorphServerCommandBase Clone(MorphServerCommandAction action)
        {
            return new MorphServerCommandListFiles(action)
            {
                FolderPath = this.FolderPath.Clone(),
                Columns = this.Columns.Clone()
            };
        }

        /// <summary>
        /// Writes a sentence naming the folder, then a lead-in paragraph and an unordered list with
        /// one entry per column description.
        /// </summary>
        public override void GenerateDocumentation(Step step)
        {
            Paragraph actionSentence = step.AddParagraph("List the files in ");
            this.FolderPath.AddAsFolderToDocumentation(actionSentence, string.Empty);
            actionSentence.AddText(" ", null);
            step.Items.Add(new Paragraph("The information of each file to list are :"));
            step.Items.Add(new List(ListType.Unordered, this.Columns.Descriptions));
        }
    }
}
