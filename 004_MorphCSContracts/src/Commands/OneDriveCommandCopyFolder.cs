/*
 * Models copying a OneDrive folder to a destination. It holds the source and destination paths as
 * TypifiedText plus a policy for an existing folder. Both paths feed column and parameter
 * collection and the XML round-trip under Tags.SourceFolderPath and Tags.DestinationFolderPath,
 * with the policy saved as an attribute. Validation, the short description and the generated
 * documentation work from the source path and the policy.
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
    [HelpTopic("onedrivecommand-copyfolder")]
    [ActionCapability(ActionCapability.CopyFolder)]
    public class OneDriveCommandCopyFolder
        : OneDriveCommandBase
    {
        private TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText destinationPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Has no initializer, so until a setter or Read runs it holds the enum's zero value; Read
        /// uses Fail when the attribute is absent.
        /// </summary>
        private CopyFolderExistsOption copyFolderExistsOption;

        public OneDriveCommandCopyFolder(OneDriveCommandAction action) :
            base(action)
        {
        }

        public TypifiedText FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        public TypifiedText DestinationPath
        {
            get { return destinationPath; }
            set { destinationPath = value; }
        }

        public CopyFolderExistsOption CopyFolderExistsOption
        {
            get { return copyFolderExistsOption; }
            set { copyFolderExistsOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            FolderPath.CollectColumnNames(refColumnNames);
            DestinationPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
            DestinationPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Only the source folder is checked here; the destination path is collected and saved but
        /// not validated in this method.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            FolderPath.ValidateProperties(res, Strings.FolderPath, true, parameters, FirstInput);
        }

        /// <summary>
        /// Builds a short label from the source path with the From and OneDrive labels; the
        /// destination is left out.
        /// </summary>
        public override string GetDescription()
        {
            return Strings.CopyFolder + FolderPath.ToString(Strings.From, Strings.OneDrive, false, string.Empty);
        }

        /// <summary>
        /// The tags must match those used by Save for a saved command to load back.
        /// </summary>
        public override void Read(XElement data)
        {
            FolderPath.Read(data.Element(XName.Get(Tags.SourceFolderPath)));
            DestinationPath.Read(data.Element(XName.Get(Tags.DestinationFolderPath)));
            CopyFolderExistsOption = XmlUtil.GetXAttributeEnumValue(data,
                Tags.CopyFolderExistsOption, CopyFolderExistsOption.Fail);
        }

        public override XElement Save(string name)
        {
            return new XElement(
                XName.Get(name),
                FolderPath.Save(Tags.SourceFolderPath),
                DestinationPath.Save(Tags.DestinationFolderPath),
                XmlUtil.CreateAttribute(Tags.CopyFolderExistsOption, CopyFolderExistsOption));
        }

        /// <summary>
        /// Both paths are cloned so the copy can be edited on its own; the enum is copied by value.
        /// </summary>
        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            return new OneDriveCommandCopyFolder(action)
            {
                FolderPath = FolderPath.Clone(),
                DestinationPath = DestinationPath.Clone(),
                CopyFolderExistsOption = CopyFolderExistsOption
            };
        }

        /// <summary>
        /// Writes straight into step.Description instead of building a new paragraph. Action is
        /// dereferenced with no null check, so the command must be attached to an action. A
        /// connector with a null name is shown as an empty file name.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText(Strings.CopyFolder, null);
            FolderPath.AddAsPathToDocumentation(step.Description, Strings.Empty, string.Empty, false);
            step.Description.AddText(Strings.FromDataConnector, null);
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(Strings.TerminatingDot, null);
            // The option's enum description, lowercased, completes the sentence about permission
            // to overwrite.
            step.Description.AddText(Strings.PermissionToOverwrite + EnumUtil.GetEnumDescription(CopyFolderExistsOption).ToLower() + Strings.TerminatingDot, null);
        }
    }
}
