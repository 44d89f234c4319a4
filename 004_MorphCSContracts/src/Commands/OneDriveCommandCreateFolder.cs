/*
 * Models creating a named folder under a parent folder on OneDrive, with a policy that chooses
 * between failing and doing nothing when the folder already exists. The parent path and the folder
 * name drive collection, validation and the XML round-trip under Tags.ParentFolderPath and
 * Tags.FolderName, and the policy is stored as an attribute. GenerateDocumentation also treats a
 * blank or slash-only parent as the OneDrive root.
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
    [HelpTopic("onedrivecommand-createfolder")]
    [ActionCapability(ActionCapability.CreateFolder)]
    public class OneDriveCommandCreateFolder
        : OneDriveCommandBase
    {
        private TypifiedText parentFolderPath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText folderName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Has no initializer; Read sets Fail when the attribute is missing.
        /// </summary>
        private FailDoNothingOption folderExistsOption;
        
        public OneDriveCommandCreateFolder(OneDriveCommandAction action) :
            base(action)
        {
        }

        public TypifiedText ParentFolderPath
        {
            get { return parentFolderPath; }
            set { parentFolderPath = value; }
        }

        public TypifiedText FolderName
        {
            get { return folderName; }
            set { folderName = value; }
        }

        public FailDoNothingOption FolderExistsOption
        {
            get { return folderExistsOption; }
            set { folderExistsOption = value; }
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            ParentFolderPath.CollectColumnNames(refColumnNames);
            FolderName.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            ParentFolderPath.CollectParameterNames(refParameterNames);
            FolderName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            ParentFolderPath.ValidateProperties(res, Strings.ParentFolderPath, false, parameters, FirstInput);
            FolderName.ValidateProperties(res, Strings.FolderName, true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // Only the folder name goes into the short description; the parent path is left out.
            return Strings.CreateFolder + FolderName.ToString(Strings.From, Strings.OneDrive, false, string.Empty);
        }

        public override void Read(XElement data)
        {
            ParentFolderPath.Read(data.Element(XName.Get(Tags.ParentFolderPath)));
            FolderName.Read(data.Element(XName.Get(Tags.FolderName)));
            FolderExistsOption = XmlUtil.GetXAttributeEnumValue(data,
                Tags.FolderExistsOption, FailDoNothingOption.Fail);
        }

        public override XElement Save(string name)
        {
            return new XElement(
                XName.Get(name),
                ParentFolderPath.Save(Tags.ParentFolderPath),
                FolderName.Save(Tags.FolderName),
                XmlUtil.CreateAttribute(Tags.FolderExistsOption, FolderExistsOption));
        }

        /// <summary>
        /// Both text values are cloned and the enum is copied, so the new command shares no mutable
        /// state with this one.
        /// </summary>
        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            return new OneDriveCommandCreateFolder(action)
            {
                ParentFolderPath = ParentFolderPath.Clone(),
                FolderName = FolderName.Clone(),
                FolderExistsOption = FolderExistsOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText(Strings.CreateFolder, null);
            FolderName.AddAsPathToDocumentation(step.Description, Strings.Empty, string.Empty, false);
            // The parent path is rendered as plain text with empty prefixes, trimmed, and compared
            // with the backslash value, the forward-slash value and the empty string. For example,
            // a parent of two spaces trims to the empty string, so the text names the OneDrive
            // root. Any other value is written as a path after the under-node lead-in.
            if (!HelperUtil.IsOneOf(ParentFolderPath
                .ToString(string.Empty, Strings.Empty, false, string.Empty)
                .Trim(), new object[]
                {
                    Strings.BackSlashValue,
                    Strings.ForwardSlashValue,
                    string.Empty
                }))
            {
                step.Description.AddText(Strings.UnderNodeDocumentation, null);
                ParentFolderPath.AddAsPathToDocumentation(step.Description, Strings.Empty, string.Empty, false);
            }
            else
            {
                step.Description.AddText(Strings.OneDriveRoot, null);
            }
            // Action is dereferenced with no null check, so an action must be attached; a null
            // connector name becomes empty.
            step.Description.AddText(Strings.ToDataConnector, null);
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(Strings.TerminatingDot, null);
            // The existing-folder policy goes into its own paragraph, built from the option's
            // lowercased enum description.
            step.AddParagraph(Strings.IfFolderExists + EnumUtil.GetEnumDescription(FolderExistsOption).ToLower() + Strings.TerminatingDot);
        }
    }
}
