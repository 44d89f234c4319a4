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
    /// <summary>
    /// Lists the files in a remote folder. Each file found becomes an output row with one column
    /// per entry in Columns.
    /// </summary>
    [HelpTopic("onedrivecommand-listfiles")]
    [ActionCapability(ActionCapability.ListFiles)]
    public class OneDriveCommandListFiles
        : OneDriveCommandBase
    {
        #region constructor

        public OneDriveCommandListFiles(OneDriveCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// If RemoteFolderPath is not filled in ListFiles will read from Sftp root folder.
        /// </summary>
        public TypifiedText RemoteFolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Collection with source columns that define what file properties to read.
        /// By default the output dataset will have the column FileNameWithPath.
        /// </summary>
        public FileColumnCollection Columns { get; set; } = new FileColumnCollection() { FileColumn.FileNameWithPath };

        #endregion

        #region public methods

        /// <summary>
        /// Validate this instance.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            RemoteFolderPath.ValidateProperties(res, "the remote folder path", false, parameters, FirstInput);
            // An empty Columns collection is an error because the output dataset would have no
            // columns.
            if (!Columns.Any())
                res.Add("Columns must be specified for a ListFiles, if none are specified we don't know what the user wants!");

            // ReadOnly and ModifiedBy are rejected here and again in Read. The two checks test the
            // same columns, so keep them in step.
            if (Columns.Contains(FileColumn.ReadOnly) || Columns.Contains(FileColumn.ModifiedBy))
                res.Add("Filesystems (e.g. the LocalDrive filesystem) does not support ReadOnly or ModifiedBy columns in GetColumnInfo!");
        }

        /// <summary>
        /// Get a short, but descriptive indicator of the action this command will perform.
        /// </summary>
        public override string GetDescription()
        {
            return "Get file info from: " + RemoteFolderPath.ToString("");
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
            RemoteFolderPath.CollectColumnNames(refColumnNames);

            // The column descriptions are the output column names. The guard stops AddRange from
            // receiving null, which would throw.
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
            Columns.Read(data.Element("columns"));

            // A saved step containing these columns throws during loading, instead of producing a
            // validation error as ValidateProperties does.
            if (Columns.Contains(FileColumn.ReadOnly) || Columns.Contains(FileColumn.ModifiedBy))
                throw new Exception("Filesystems (e.g. the LocalDrive filesystem) does not support ReadOnly or ModifiedBy columns in GetColumnInfo!");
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
            return new OneDriveCommandListFiles(action)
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
            // A trimmed path of "\\", "/" or "" counts as the root. For example, " / " trims to
            // "/" and produces the root sentence.
            if (!HelperUtil.IsOneOf(RemoteFolderPath.ToString("").Trim(), "\\", "/", ""))      // root
            {
                var descr = step.AddParagraph("Get file properties for the following files:");
                RemoteFolderPath.AddAsFolderToDocumentation(descr, "remote file path");
                descr.AddText(".");
            }
            else
            {
                step.AddParagraph("Get file properties for the files in the root of the server.");
            }

            step.Items.Add(new Paragraph("For each file found the following information about the file will be provided as columns on the output dataset:"));
            // Adds one bullet per column description, in the order of Columns.
            step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
        }

        #endregion
    }
}
