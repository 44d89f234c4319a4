/*
 * Describes a step that renames one remote OneDrive folder. FolderPath names the folder, NewName
 * gives its new name, and two enum options decide what happens when the folder is missing or when
 * the new name is already taken. Both texts are checked with their third argument true in
 * ValidateProperties, and both feed column and parameter collection. Read and Save map the texts
 * to the child elements folderpath and newname and the options to the attributes
 * foldernotfoundoption and folderexistsoption. GenerateDocumentation writes one running
 * description that includes the connector name and the lowercased descriptions of both options.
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
    [HelpTopic("onedrivecommand-renamefolder")]
    [ActionCapability(ActionCapability.RenameFolder)]
    public class OneDriveCommandRenameFolder
        : OneDriveCommandBase
    {
        #region constructor

        public OneDriveCommandRenameFolder(OneDriveCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region public properties

        public TypifiedText FolderPath { get; set; } = new TypifiedText(TypifiedTextType.Text);

        public TypifiedText NewName { get; set; } = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Specifies what the step does when the folder to rename is not found.
        /// </summary>
        public FolderNotFoundOption FolderNotFoundOption { get; set; } = FolderNotFoundOption.Fail;
        /// <summary>
        /// Specifies what the step does when a folder with the new name already exists.
        /// </summary>
        public FolderConflictOption FolderExistsOption { get; set; } = FolderConflictOption.HaltProjectExecution;

        #endregion

        #region public methods

        /// <summary>
        /// Collect the names of all columns that are used.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Names from FolderPath go in before those of NewName; CollectParameterNames keeps the
            // same order.
            FolderPath.CollectColumnNames(refColumnNames);
            NewName.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collect the names of all parameter that are used.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
            NewName.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validate this instance.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both texts are validated against FirstInput with the third argument true, unlike the
            // remote folder paths of the download and list commands, which pass false.
            FolderPath.ValidateProperties(res, "the folder path to rename", true, parameters, FirstInput);
            NewName.ValidateProperties(res, "the new folder name", true, parameters, FirstInput);
        }

        /// <summary>
        /// Gets the command description.
        /// </summary>
        public override string GetDescription()
        {
            return "Rename the folder " + FolderPath.ToString("");
        }

        /// <summary>
        /// Reads the specified xml element.
        /// </summary>
        public override void Read(XElement data)
        {
            FolderPath.Read(data.Element("folderpath"));
            NewName.Read(data.Element("newname"));
            // None is passed as the fallback argument for both options. This differs from the
            // properties' initial values of Fail and HaltProjectExecution.
            FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, "foldernotfoundoption", FolderNotFoundOption.None);
            FolderExistsOption = XmlUtil.GetXAttributeEnumValue(data, "folderexistsoption", FolderConflictOption.None);
        }

        /// <summary>
        /// Saves this instance in xml format.
        /// </summary>
        public override XElement Save(string name)
        {
            // Both options are written through CreateAttribute under the same names that Read
            // looks up, next to the two path elements.
            return new XElement(name,
                FolderPath.Save("folderpath"),
                NewName.Save("newname"),
                XmlUtil.CreateAttribute("foldernotfoundoption", FolderNotFoundOption),
                XmlUtil.CreateAttribute("folderexistsoption", FolderExistsOption)
            );
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            // Bound to the given action. The two texts get their own Clone results, and the two
            // enum options are assigned directly.
            return new OneDriveCommandRenameFolder(action)
            {
                FolderPath = FolderPath.Clone(),
                NewName = NewName.Clone(),
                FolderNotFoundOption = FolderNotFoundOption,
                FolderExistsOption = FolderExistsOption
            };
        }

        /// <summary>
        /// Generates the documentation for the step.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Rename the folder ");
            FolderPath.AddAsPathToDocumentation(step.Description, "folder path");
            step.Description.AddText(" on the '");
            // A null connector definition name is replaced by an empty string, which yields the
            // text " on the '' connection.".
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText("' connection.");

            // The enum description is lowercased into the sentence. A description such as "Halt
            // project execution" would read "If the new folder already exists then the step will
            // halt project execution.".
            step.Description.AddText(" If the new folder already exists then the step will " +
                                     EnumUtil.GetEnumDescription(FolderExistsOption).ToLower() + ".");

            // Same pattern for the not-found option, so each option's description has to read as a
            // verb phrase after "the step will".
            step.Description.AddText(" If the folder to rename was not found the step will " +
                                     EnumUtil.GetEnumDescription(FolderNotFoundOption).ToLower() + ".");
        }
        #endregion
    }
}
