/*
 * Describes a step that uploads the local files listed in a column of the input rows to one remote
 * OneDrive folder. FileListColumnName names that column, and RemoteFolderPath gives the
 * destination; an empty, "\" or "/" destination is documented as the root. The column name is
 * stored as the filelistcolumnname attribute and the path as a remotefolderpath child element. The
 * column name also counts as a used column, next to any columns referenced by the path.
 */
using System.Collections.Generic;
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
    [HelpTopic("onedrivecommand-uploadfiles")]
    [ActionCapability(ActionCapability.UploadFiles)]
    public class OneDriveCommandUploadFiles
        : OneDriveCommandBase
    {
        #region constructor

        public OneDriveCommandUploadFiles(OneDriveCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// A plain column name, not a typified value, so it adds no parameter names and is checked
        /// directly against the input dataset in ValidateProperties.
        /// </summary>
        public string FileListColumnName { get; set; } = string.Empty;

        
        /// <summary>
        /// The destination folder where the files read from the file list column will be uploaded to.
        /// </summary>
        public TypifiedText RemoteFolderPath { get; set; } = new(TypifiedTextType.Text);

        #endregion

        #region public methods

        /// <summary>
        /// Collect the names of all columns that are used.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);
            // Added unconditionally, so an empty name also ends up in the list.
            refColumnNames.Add(FileListColumnName);
        }

        /// <summary>
        /// Collect the names of all parameter that are used.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate this instance.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // An empty name is reported here, and the existence check below still runs afterwards.
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "the name of the file list column to upload files to");

            // The column is looked up in FirstInput.Dataset only when MetaDataset.IsCalculated
            // returns true for the first input; otherwise its existence is not checked here.
            if (MetaDataset.IsCalculated(FirstInput))
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, FileListColumnName);
            }

            // The third argument is false, as for the remote folder paths of the download and list
            // commands.
            RemoteFolderPath.ValidateProperties(res, "the remote folder path", false, parameters, FirstInput);
        }

        /// <summary>
        /// Gets the command description.
        /// </summary>
        public override string GetDescription()
        {
            return "Upload files from " + ContractsUtil.ColumnName(FileListColumnName);
        }

        /// <summary>
        /// Reads the specified xml element.
        /// </summary>
        public override void Read(XElement data)
        {
            FileListColumnName = XmlUtil.GetXAttributeValue(data, "filelistcolumnname", true, false);

            RemoteFolderPath.Read(data.Element("remotefolderpath"));
        }

        /// <summary>
        /// Saves this instance in xml format.
        /// </summary>
        public override XElement Save(string name)
        {
            // The path element is added first and the column name attribute afterwards.
            // AddStringAttributeIfNotEmpty leaves the attribute out when the name is empty.
            var result = new XElement(name, RemoteFolderPath.Save("remotefolderpath"));

            XmlUtil.AddStringAttributeIfNotEmpty(result, "filelistcolumnname", FileListColumnName);

            return result;
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            // Bound to the given action. The string is assigned directly, and the remote path gets
            // its own Clone result.
            return new OneDriveCommandUploadFiles(action)
            {
                FileListColumnName = FileListColumnName,
                RemoteFolderPath = RemoteFolderPath.Clone()
            };
        }

        /// <summary>
        /// Generates the documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            var description = new Paragraph("Upload the files from " + ContractsUtil.ColumnName(FileListColumnName));

            var remotePath = RemoteFolderPath.ToString("").Trim();
            // A trimmed "\", "/" or "" counts as the root. For example, " In " trims to In, which
            // gives "Upload the files from", then the formatted column name, then " to the remote
            // folder In.".
            if (HelperUtil.IsOneOf(remotePath, "\\", "/", ""))      // root
            {
                description.AddText(" to the root folder");
            }
            else
            {
                description.AddText(" to the remote folder ");
                description.AddFileName(remotePath);
            }

            description.AddText(".");
            step.AddParagraph(description);
        }

        #endregion
    }
}
