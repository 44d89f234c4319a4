/*
 * Describes a step that downloads a remote OneDrive folder into a local folder. It holds the
 * remote path, the local destination and the choice for an already existing download folder, and
 * fills in the per-command hooks that OneDriveCommandBase declares. Read and Save map these values
 * to the child elements remotefolderpath and localfolderpath plus a downloadfolderexistsoption
 * attribute, so both methods must change together when a property is added. Validation, column and
 * parameter collection, and documentation all delegate to the typified values, which resolve their
 * own text, column or parameter references.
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
    [HelpTopic("onedrivecommand-downloadfolder")]
    [ActionCapability(ActionCapability.DownloadFolder)]
    public class OneDriveCommandDownloadFolder
        : OneDriveCommandBase
    {
        #region constructor

        public OneDriveCommandDownloadFolder(OneDriveCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// If RemoteFolderPath is not filled in DownloadFolder will download current root folder.
        /// </summary>
        public TypifiedText RemoteFolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Required destination folder where the files are downloaded to.
        /// </summary>
        public TypifiedPath LocalFolderPath { get; set; } = new TypifiedPath(true);

        /// <summary>
        /// Stored as an XML attribute rather than a child element; Read passes Fail as the fallback
        /// value when loading it.
        /// </summary>
        public DownloadFolderExistsOption DownloadFolderExistsOption { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// Collect the names of all columns that are used.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Column references found in the remote path are added before those of the local path.
            RemoteFolderPath.CollectColumnNames(refColumnNames);
            LocalFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collect the names of all parameter that are used.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // Unlike CollectColumnNames above, this first runs the base class collection and then
            // adds names from the remote and local paths, in that order.
            base.CollectParameterNames(refParameterNames);
            RemoteFolderPath.CollectParameterNames(refParameterNames);
            LocalFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate this instance.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Base checks run first. The remote path is validated with its third argument false
            // and the local destination with true, matching the property comments that an empty
            // remote path means the root while the destination is required.
            base.ValidateProperties(res, parameters);
            RemoteFolderPath.ValidateProperties(res, "the remote folder path", false, parameters, FirstInput);
            LocalFolderPath.ValidateProperties(res, "destination folder", true, Project, parameters, FirstInput, false);
        }

        /// <summary>
        /// Gets the command description.
        /// </summary>
        public override string GetDescription()
        {
            // Uses the same ToString("") call that GenerateDocumentation trims for its root test.
            return "Download the folder " + RemoteFolderPath.ToString("");
        }

        /// <summary>
        /// Reads the specified xml element.
        /// </summary>
        public override void Read(XElement data)
        {
            RemoteFolderPath.Read(data.Element("remotefolderpath"));
            LocalFolderPath.Read(data.Element("localfolderpath"));

            // Read and Save use the same attribute name, so renaming it on one side stops saved
            // definitions from loading back their option.
            DownloadFolderExistsOption = XmlUtil.GetXAttributeEnumValue(data, "downloadfolderexistsoption", DownloadFolderExistsOption.Fail);
        }

        /// <summary>
        /// Saves this instance in xml format.
        /// </summary>
        public override XElement Save(string name)
        {
            var res = new XElement(name);
            res.Add(RemoteFolderPath.Save("remotefolderpath"));
            res.Add(LocalFolderPath.Save("localfolderpath"));
            // Written through CreateAttribute under the name that Read looks up with
            // GetXAttributeEnumValue.
            res.Add(XmlUtil.CreateAttribute("downloadfolderexistsoption", DownloadFolderExistsOption));

            return res;
        }

        /// <summary>
        /// The new command is bound to the given action, not to this one's. Clone is called on each
        /// typified path rather than sharing the instances, and the enum value is assigned
        /// directly.
        /// </summary>
        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            return new OneDriveCommandDownloadFolder(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                LocalFolderPath = LocalFolderPath.Clone(),
                DownloadFolderExistsOption = DownloadFolderExistsOption
            };
        }

        /// <summary>
        /// Generates the documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            // Only a trimmed value of exactly one backslash counts as the root here. For example,
            // " \ " trims to "\" and selects the root sentence, while "" or "/" take the folder
            // branch.
            var downloadFromRoot = RemoteFolderPath.ToString("").Trim() == "\\";

            var description = new Paragraph(downloadFromRoot ? "Download all files on OneDrive in the root folder" : "Download the folder ");
            if (!downloadFromRoot)
            {
                // The remote path is appended only in the folder branch, so a root download is
                // documented without any path text.
                RemoteFolderPath.AddAsPathToDocumentation(description, "remote folder path", "", false);
            }

            // Both branches continue here. A remote path of Reports gives "Download the folder",
            // then the path text, then " to the local path ", then the local folder, then ".".
            description.AddText(" to the local path ");
            LocalFolderPath.AddToDocumentation(description, "local folder path");
            description.AddText(".");
            step.AddParagraph(description);
        }
        #endregion
    }
}
