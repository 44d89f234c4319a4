/*
 * Models deleting a OneDrive folder, given by a remote path, with a policy for a folder that is
 * not found. The path drives column and parameter collection, validation and the XML child element
 * under Tags.RemoteFolder, and the policy is stored as an attribute. Documentation writes one
 * sentence into the step description and puts the policy in a separate paragraph.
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
    [HelpTopic("onedrivecommand-deletefolder")]
    [ActionCapability(ActionCapability.DeleteFolder)]
    public class OneDriveCommandDeleteFolder : OneDriveCommandBase
    {
        private TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// The initial value is Fail, but Read falls back to None when the attribute is missing, so
        /// a loaded command can differ from a new one.
        /// </summary>
        private FolderNotFoundOption folderNotFoundOption = FolderNotFoundOption.Fail;
        public OneDriveCommandDeleteFolder(OneDriveCommandAction action) :
            base(action)
        {
        }

        public TypifiedText RemoteFolderPath
        {
            get { return remoteFolderPath; }
            set { remoteFolderPath = value; }
        }

        public FolderNotFoundOption FolderNotFoundOption
        {
            get { return folderNotFoundOption; }
            set { folderNotFoundOption = value; }
        }
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The remote folder path is the only property validated, and any findings go into res.
            RemoteFolderPath.ValidateProperties(res, Strings.RemoteFolderPath, true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // The short description shows the path after the From label, without the connector or
            // the policy.
            return Strings.DeleteFolder + RemoteFolderPath.ToString(Strings.From, Strings.Empty, false, string.Empty);
        }

        public override void Read(XElement data)
        {
            // The tag must match the one Save writes for the path to load back.
            RemoteFolderPath.Read(data.Element(XName.Get(Tags.RemoteFolder)));
            FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue(data, Tags.FolderNotFoundOption,
                            FolderNotFoundOption.None);
        }

        public override XElement Save(string name)
        {
            return new XElement(
                XName.Get(name),
                RemoteFolderPath.Save(Tags.RemoteFolder),
                XmlUtil.CreateAttribute(Tags.FolderNotFoundOption, FolderNotFoundOption));
                
        }

        public override OneDriveCommandBase Clone(OneDriveCommandAction action)
        {
            // The path is cloned and the enum copied, so the new command is independent of this
            // one.
            return new OneDriveCommandDeleteFolder(action)
            {
                RemoteFolderPath = RemoteFolderPath.Clone(),
                FolderNotFoundOption = FolderNotFoundOption
            };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            // Written into step.Description as the delete-folder text, the path, the connector
            // name (empty when null) and a dot. Action is dereferenced directly, so it must not be
            // null.
            step.Description.AddText(Strings.DeleteFolder, null);
            RemoteFolderPath.AddAsPathToDocumentation(step.Description, Strings.Empty, string.Empty, false);
            step.Description.AddText(Strings.ToDataConnector, null);
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(Strings.TerminatingDot, null);
            // The not-found policy goes into a new paragraph as the option's lowercased enum
            // description.
            step.AddParagraph(Strings.IfFolderNotFound + EnumUtil.GetEnumDescription(FolderNotFoundOption).ToLower() + Strings.TerminatingDot);
        }
    }
}
