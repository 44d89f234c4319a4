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
    /// <summary>
    /// Uploads one local file into a remote folder. FileExistsOption decides what happens when the
    /// file already exists there.
    /// </summary>
    [HelpTopic("onedrivecommand-uploadfile")]
    [ActionCapability(ActionCapability.UploadFile)]
    public class OneDriveCommandUploadFile
        : OneDriveCommandBase
    {
        #region constructor

        public OneDriveCommandUploadFile(OneDriveCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// The path to a local file that will be uploaded.
        /// </summary>
        public TypifiedPath LocalFilePath { get; set; } = new TypifiedPath();

        /// <summary>
        /// The destination folder where the file/files will be uploaded to.
        /// </summary>
        public TypifiedText RemoteFolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// If a file exists in the destination folder specifies how to handle the file that already exist in the destination folder, i.e. Overwrite, SkipFile or HaltProjectExecution
        /// </summary>
        public FileExistsOption FileExistsOption { get; set; } = FileExistsOption.HaltProjectExecution;

        #endregion

        #region public methods

        /// <summary>
        /// Collect the names of all columns that are used.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            LocalFilePath.CollectColumnNames(refColumnNames);
            RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collect the names of all parameter that are used.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            LocalFilePath.CollectParameterNames(refParameterNames);
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate this instance.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            RemoteFolderPath.ValidateProperties(res, "destination folder path", false, parameters, FirstInput);
            LocalFilePath.ValidateProperties(res, "file path", true, Project, parameters, FirstInput, true);
        }

        /// <summary>
        /// Gets the command description.
        /// </summary>
        public override string GetDescription()
        {
            return "Upload a local file: " + LocalFilePath.ToString(true);
        }

        /// <summary>
        /// Reads the specified xml element.
        /// </summary>
        public override void Read(XElement data)
        {
            // LocalFilePath is stored under the element name "filenamepattern". Save writes the
            // same name, so change both together.
            LocalFilePath.Read(data.Element("filenamepattern"));

            RemoteFolderPath.Read(data.Element("remotefolderpath"));

            // When the attribute is missing, Overwrite is used, not the HaltProjectExecution set
            // by the property initializer.
            FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, "fileexistsoption", FileExistsOption.Overwrite);
        }

        /// <summary>
        /// Saves this instance in xml format.
        /// </summary>
        public override XElement Save(string name)
        {
            return new XElement(name,
                LocalFilePath.Save("filenamepattern"),
                RemoteFolderPath.Save("remotefolderpath"),
                XmlUtil.CreateAttribute("fileexistsoption", FileExistsOption)
            );
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            return new OneDriveCommandUploadFile(action)
            {
                LocalFilePath = LocalFilePath.Clone(),
                RemoteFolderPath = RemoteFolderPath.Clone(),
                FileExistsOption = FileExistsOption
            };
        }

        /// <summary>
        /// Generates the documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            var description = new Paragraph("Upload the local file ");
            LocalFilePath.AddToDocumentation(description, "local file");

            var remotePath = RemoteFolderPath.ToString("").Trim();
            // A trimmed path of "\\", "/" or "" counts as the root. For example, " / " trims to
            // "/" and gives "to the root folder."
            if (HelperUtil.IsOneOf(remotePath, "\\", "/", ""))      // root
            {
                description.AddText(" to the root folder");
            }
            else
            {
                description.AddText(" in the remote folder ");
                // The trimmed text is written directly as a file name, not through
                // RemoteFolderPath's own documentation helper.
                description.AddFileName(remotePath);
            }

            description.AddText(".");
            // The caution is added after the closing period, so it follows the full sentence.
            DocumentationUtil.AddFileExistsCaution(description, FileExistsOption);

            step.AddParagraph(description);
        }

        #endregion
    }
}
