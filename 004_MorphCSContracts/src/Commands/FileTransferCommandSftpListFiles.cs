/*
 * Holds the settings for an SFTP list-files step: a remote folder path and the set of file columns
 * to return. The column set starts with only the file name with path. Read and Save move both
 * values through XML child elements, and Clone copies both into a command bound to another action.
 * ValidateProperties and Read reject the same six columns in different ways. ValidateProperties
 * adds an error to the collection, while Read throws, so a stored definition that contains any of
 * those columns fails to load.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Contract for FileTransferAction / CommandType - SFTPListFiles.
    /// </summary>
    [HelpTopic("filetransfer-sftplistfiles")]
    [ActionCapability(ActionCapability.SftpListFiles)]
    public class FileTransferCommandSftpListFiles : FileTransferCommandBase
    {
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// The default holds one column, FileNameWithPath, so a newly built command passes the
        /// null-or-empty check in ValidateProperties without any setup.
        /// </summary>
        private FileColumnCollection columns = 
            new FileColumnCollection
            {
                FileColumn.FileNameWithPath
            };

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandSftpListFiles"/> class.
        /// </summary>
        public FileTransferCommandSftpListFiles(FileTransferAction action) : base(action)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the remote folder path.
        /// </summary>
        /// <value>The remote folder path.</value>
        public TypifiedText RemoteFolderPath
        {
            get { return this.remoteFolderPath; }
            set { this.remoteFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>The columns.</value>
        public FileColumnCollection Columns
        {
            get { return this.columns; }
            set { this.columns = value; }
        }

        #endregion

        #region FileTransferCommandBase Implementation

        /// <summary>
        /// Collects the name of all column.
        /// </summary>
        /// <param name="refColumnNames">The reference column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Names referenced by the folder path come first, then the selected columns; nothing
            // here removes duplicates between the two.
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
            // Adds each selected column's description text, not its enum name, to the caller's
            // list. Every chosen output column therefore ends up among the collected column names.
            refColumnNames.AddRange(Columns.Descriptions);
        }

        /// <summary>
        /// Collects the name of all parameter.
        /// </summary>
        /// <param name="refParameterNames">The reference parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Only the folder path is searched for parameter names; the column list adds none.
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The result.</param>
        /// <param name="parameters">The parameters.</param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Passes false for the flag where the other path validations in these commands pass
            // true.
            RemoteFolderPath.ValidateProperties(res, Strings.Source, false, parameters, FirstInput);

            // A null or empty column list only records an error; execution continues to the
            // forbidden-column check below.
            if (Columns.IsListNullOrEmpty())
            {
                res.Add("List of columns for items to list is required.");
            }

            // Tests the same six columns that Read rejects. One message names all six by their
            // descriptions, whichever of them are actually present.
            if (Columns.Contains(FileColumn.MimeType) ||
                Columns.Contains(FileColumn.URL) ||
                Columns.Contains(FileColumn.CreatedBy) ||
                Columns.Contains(FileColumn.DateCreated) ||
                Columns.Contains(FileColumn.ReadOnly) ||
                Columns.Contains(FileColumn.ModifiedBy))
            {
                res.Add("File transfer list files action does allow these columns: " +
                           FileColumn.MimeType.GetEnumDescription() + ", " +
                           FileColumn.URL.GetEnumDescription() + ", " +
                           FileColumn.CreatedBy.GetEnumDescription() + ", " +
                           FileColumn.DateCreated.GetEnumDescription() + ", " +
                           FileColumn.ReadOnly.GetEnumDescription() + ", " +
                           FileColumn.ModifiedBy.GetEnumDescription());
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>Returns the description.</returns>
        public override string GetDescription()
        {
            // Builds the text from the data connector definition's name. The remote folder path is
            // not included.
            return "Return list of files from '" + this.Action.DataConnectorDefinition.Name + "'";
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Read(XElement data)
        {
            RemoteFolderPath.Read(data.Element(Constant.Xml.RemoteFolder));
            // The columns are loaded before the check below, so the check sees the stored column
            // list rather than the default.
            Columns.Read(data.Element(Constant.Xml.Columns));

            // Same six-column test as in ValidateProperties, but here a match throws. A definition
            // saved with any of these columns therefore stops loading at this point.
            if (Columns.Contains(FileColumn.MimeType) ||
                Columns.Contains(FileColumn.URL) ||
                Columns.Contains(FileColumn.CreatedBy) ||
                Columns.Contains(FileColumn.DateCreated) ||
                Columns.Contains(FileColumn.ReadOnly) ||
                Columns.Contains(FileColumn.ModifiedBy))
            {
                throw new Exception("File transfer list files action does allow these columns: " +
                                    FileColumn.MimeType.GetEnumDescription() + ", " +
                                    FileColumn.URL.GetEnumDescription() + ", " +
                                    FileColumn.CreatedBy.GetEnumDescription() + ", " +
                                    FileColumn.DateCreated.GetEnumDescription() + ", " +
                                    FileColumn.ReadOnly.GetEnumDescription() + ", " +
                                    FileColumn.ModifiedBy.GetEnumDescription());
            }
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The saved XML element.</returns>
        public override XElement Save(string name)
        {
            // Writes the folder and the columns as child elements, named by the same constants
            // that Read looks up.
            return new XElement(name,
                                RemoteFolderPath.Save(Constant.Xml.RemoteFolder),
                                Columns.Save(Constant.Xml.Columns));
        }

        /// <summary>
        /// Clones this file transfer instance.
        /// </summary>
        /// <returns>Returns the cloned instance.</returns>
        public override FileTransferCommandBase Clone(FileTransferAction action)
        {
            // The new command is bound to the given action, and each property is set from its own
            // Clone call on this instance's value.
            return new FileTransferCommandSftpListFiles(action)
                   {
                       RemoteFolderPath = this.RemoteFolderPath.Clone(),
                       Columns = this.Columns.Clone()
                   };
        }

        /// <summary>
        /// Generates the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="sharedDataConnectors">The shared data connectors.</param>
        public override void GenerateDocumentation(Step step, DataConnectorCollection sharedDataConnectors)
        {
            // Action description
            var paragraph = step.AddParagraph("Return list of files from ");
            // The path is written into a paragraph that is added to the step. The connection text
            // below is written into step.Description instead.
            RemoteFolderPath.AddAsPathToDocumentation(paragraph, Strings.Folder, string.Empty, false);

            // Connection description
            this.Action.DataConnectorDefinition.GenerateDocumentation<SshDataConnector>(step.Description, this.Project, sharedDataConnectors,
                this.Module.Parameters, Strings.On, ".");

            // The heading and the column list are appended to step.Items directly, after the
            // connection text. The list holds the names that ToColumnNames returns for the
            // selected columns.
            step.Items.Add(new Paragraph("The action will return these columns:\n"));
            step.Items.Add(new List(ListType.Unordered, Columns.ToColumnNames()));
        }

        #endregion
    }
}
