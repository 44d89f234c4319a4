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
    /// Downloads every file named in a column of the first input dataset into a single local
    /// folder.
    /// </summary>
    [HelpTopic("onedrivecommand-downloadfiles")]
    [ActionCapability(ActionCapability.DownloadFiles)]
    public class OneDriveCommandDownloadFiles
        : OneDriveCommandBase
    {
        #region member variables

        private string _fileListColumnName = string.Empty;
        /// <summary>
        /// Built with true, the same form every local folder path in these commands uses; the
        /// upload command's local file path uses the parameterless constructor instead.
        /// </summary>
        private TypifiedPath _localFolderPath = new TypifiedPath(true);

        #endregion

        #region constructor

        public OneDriveCommandDownloadFiles(OneDriveCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region public properties

        public string FileListColumnName
        {
            get { return _fileListColumnName; }
            set { _fileListColumnName = value; }
        }

        /// <summary>
        /// Required destination folder where the files are downloaded to. This can be a folder path, or a calculated column where the result of the calculated column evaluation is a folder path.
        /// </summary>
        public TypifiedPath LocalFolderPath
        {
            get { return _localFolderPath; }
            set { _localFolderPath = value; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Collect the names of all parameter that are used.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Collect the names of all columns that are used.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            refColumnNames.Add(FileListColumnName);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Validate this instance.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, FileListColumnName, "the name of the file list column to download files from");

            // The column's existence is checked only when the first input is calculated. Otherwise
            // the non-empty name check above is the only rule applied to FileListColumnName.
            if (MetaDataset.IsCalculated(FirstInput))
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, FileListColumnName);
            }

            LocalFolderPath.ValidateProperties(res, "destination folder", true, Project, parameters, FirstInput, false);
        }

        /// <summary>
        /// Get a short, but descriptive indicator of the action this command will perform.
        /// </summary>
        public override string GetDescription()
        {
            return "Download files from " + ContractsUtil.ColumnName(FileListColumnName);
        }

        /// <summary>
        /// Reads the specified root.
        /// </summary>
        public override void Read(XElement data)
        {
            FileListColumnName = XmlUtil.GetXAttributeValue(data, "filelistcolumnname", true, false);

            LocalFolderPath.Read(data.Element("localfolderpath"));
        }

        /// <summary>
        /// Saves this instance in xml format
        /// </summary>
        public override XElement Save(string name)
        {
            // The folder path is always written as a child element. The column name is written as
            // an attribute only when it is not empty, so Read has to cope with the attribute being
            // absent.
            var result = new XElement(name, LocalFolderPath.Save("localfolderpath"));

            XmlUtil.AddStringAttributeIfNotEmpty(result, "filelistcolumnname", FileListColumnName);

            return result;
        }

        /// <summary>
        /// The column name is an immutable string, so it is assigned directly. The path goes
        /// through its own Clone.
        /// </summary>
        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            return new OneDriveCommandDownloadFiles(action)
            {
                FileListColumnName = FileListColumnName,
                LocalFolderPath = LocalFolderPath.Clone()
            };
        }

        /// <summary>
        /// Generates the documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            var description = new Paragraph("Download the files from " + ContractsUtil.ColumnName(FileListColumnName) + " from the SFTP.");

            // The folder path is inserted after the opening sentence, and the closing period is
            // added only after it.
            LocalFolderPath.AddToDocumentation(description, "local folder path");

            description.AddText(".");
            step.AddParagraph(description);
        }

        #endregion
    }
}
