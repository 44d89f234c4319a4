/*
 * Describes a Google Drive step that renames a folder. It holds the folder path and the new name
 * as typified text, plus two enum options: one for a missing folder and one for a name that is
 * already taken. Read and Save map these four values to XML child elements and attributes. Clone
 * copies them onto a new instance bound to another action. The collect, validate, description and
 * documentation overrides each look at the two text values, the options, or both.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("googledrivecommand-renamefolder")]
    [ActionCapability(ActionCapability.RenameFolder)]
    public class GoogleDriveCommandRenameFolder : GoogleDriveCommandBase
    {
        private TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);
        private TypifiedText newName = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// A freshly built command uses Fail and HaltProjectExecution, but Read does not fall back
        /// to these: a missing attribute becomes None instead.
        /// </summary>
        private FolderNotFoundOption folderNotFoundOption = FolderNotFoundOption.Fail;
        private FolderConflictOption folderConflictOption = FolderConflictOption.HaltProjectExecution;

        public GoogleDriveCommandRenameFolder(GoogleDriveCommandAction action) : base(action)
        { }

        public TypifiedText FolderPath
        {
            get { return this.folderPath; }
            set { this.folderPath = value; }
        }

        public TypifiedText NewName
        {
            get { return this.newName; }
            set { this.newName = value; }
        }

        public FolderNotFoundOption FolderNotFoundOption
        {
            get { return this.folderNotFoundOption; }
            set { this.folderNotFoundOption = value; }
        }

        public FolderConflictOption FolderExistsOption
        {
            get { return this.folderConflictOption; }
            set { this.folderConflictOption = value; }
        }

        /// <summary>
        /// Columns referenced by the folder path are appended first, then those of the new name;
        /// this method does not deduplicate them.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.FolderPath.CollectColumnNames(refColumnNames);
            this.NewName.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.FolderPath.CollectParameterNames(refParameterNames);
            this.NewName.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Both texts go through the same check with the same flag, parameter set and the action's
        /// first input dataset; the two options are not validated.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Validate the properties.
            this.FolderPath.ValidateProperties(res, Resources.FolderPathText, true, parameters, this.FirstInput);
            this.NewName.ValidateProperties(res, Resources.NewNameText, true, parameters, this.FirstInput);
        }

        public override string GetDescription()
        {
            // Only the folder path appears in the short description, quoted, with the folder-path
            // description text as fallback; the new name is left out.
            return Resources.RenameFolderText + this.FolderPath.ToString(Resources.QuoteText, Resources.FolderPathDescriptionText, false);
        }

        public override void Read(XElement data)
        {
            this.FolderPath.Read(data.Element(Resources.FolderPathElementText));
            this.NewName.Read(data.Element(Resources.NewNameElementText));
            // Because both options default to None when their attribute is absent, an element
            // saved without them reloads with different options from a newly constructed command.
            this.FolderNotFoundOption = data.GetXAttributeEnumValue<FolderNotFoundOption>(Resources.FolderNotFoundOptionText, FolderNotFoundOption.None);
            this.FolderExistsOption = data.GetXAttributeEnumValue<FolderConflictOption>(Resources.FolderExistsOptionText, FolderConflictOption.None);
        }

        public override XElement Save(string name)
        {
            // The paths become child elements and the options become attributes, under the same
            // resource names that Read looks up.
            return new XElement(name,
                this.FolderPath.Save(Resources.FolderPathElementText),
                this.NewName.Save(Resources.NewNameElementText),
                XmlUtil.CreateAttribute(Resources.FolderNotFoundOptionText, this.FolderNotFoundOption),
                XmlUtil.CreateAttribute(Resources.FolderExistsOptionText, this.FolderExistsOption)
                );
        }

        public override GoogleDriveCommandBase Clone(GoogleDriveCommandAction action)
        {
            GoogleDriveCommandRenameFolder res = new GoogleDriveCommandRenameFolder(action);
            // The typified texts are replaced by their own Clone() results rather than shared; the
            // enum options copy by value.
            res.FolderPath = this.FolderPath.Clone();
            res.NewName = this.NewName.Clone();
            res.FolderNotFoundOption = this.FolderNotFoundOption;
            res.FolderExistsOption = this.FolderExistsOption;
            return res;
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText(Resources.RenameFolderText);
            this.FolderPath.AddAsPathToDocumentation(step.Description, Resources.NotSpecifiedText);

            step.Description.AddText(Resources.NewNameParameterText);
            this.NewName.AddAsPathToDocumentation(step.Description, Resources.NotSpecifiedText);

            // Each option is rendered as its enum description in lower case, between a lead-in
            // resource and a full stop; the already-exists sentence comes before the not-found
            // one.
            step.Description.AddText(Resources.IfFolderAlreadyExistsText + EnumUtil.GetEnumDescription(this.FolderExistsOption).ToLower() + Resources.DotText);
            step.Description.AddText(Resources.IfFolderDoesNotExistText + EnumUtil.GetEnumDescription(this.FolderNotFoundOption).ToLower() + Resources.DotText);

        }

    }
}
