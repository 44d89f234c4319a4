/*
 * Holds the settings of a SharePoint command that renames a remote folder. The state consists of
 * the folder's path, the new name, and two options for when the folder is missing or the new name
 * already exists. The path and new name are text values whose parameter and column references are
 * reported by the collect methods and checked by ValidateProperties. Read and Save keep the texts
 * as child elements and the options as attributes. GenerateDocumentation describes the path, the
 * connector and both options.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("sharepointcommand-renamefolder")]
    [ActionCapability(ActionCapability.RenameFolder)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Maintainability", "CA1515:Consider making public types internal", Justification = "<Pending>")]
    public class SharePointCommandRenameFolder : SharePointCommandBase
    {
        public SharePointCommandRenameFolder(SharePointCommandAction action)
            : base(action)
        { }

        private TypifiedText _folderPath = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText FolderPath { get { return _folderPath; } set { _folderPath = value; } }

        private TypifiedText _newName = new TypifiedText(TypifiedTextType.Text);
        public TypifiedText NewName { get { return _newName; } set { _newName = value; } }

        /// <summary>
        /// A new command defaults to Fail, but Read assigns None when the attribute is absent, so a
        /// loaded command may differ from a fresh one.
        /// </summary>
        private FolderNotFoundOption _folderNotFoundOption = Morph.CSContracts.FolderNotFoundOption.Fail;
        public FolderNotFoundOption FolderNotFoundOption { get { return _folderNotFoundOption; } set { _folderNotFoundOption = value; } }

        /// <summary>
        /// A new command defaults to halting the project, while Read falls back to None when the
        /// attribute is missing.
        /// </summary>
        private FolderConflictOption _folderExistsOption = FolderConflictOption.HaltProjectExecution;
        public FolderConflictOption FolderExistsOption { get { return _folderExistsOption; } set { _folderExistsOption = value; } }
        
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            FolderPath.CollectColumnNames(refColumnNames);
            NewName.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
            NewName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Both values are checked with the same arguments, apart from their labels.
            FolderPath.ValidateProperties(res, Resources.old_folder_path, true, parameters, FirstInput);
            NewName.ValidateProperties(res, Resources.new_folder_name, true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // Only the old folder path appears in the description; the new name is left out.
            return Resources.Rename_folder + FolderPath.ToString(Resources.remotepath_up_lower, Resources.folder_path_lower, false, string.Empty);
        }

        public override void Read(XElement data)
        {
            FolderPath.Read(data.Element(XmlElement.FolderPath));
            NewName.Read(data.Element(XmlElement.NewName));
            // A missing option attribute yields None rather than the constructor-time defaults of
            // the fields above.
            FolderNotFoundOption = XmlUtil.GetXAttributeEnumValue<FolderNotFoundOption>(data, XmlAttribute.FolderNotFoundOption, FolderNotFoundOption.None);
            FolderExistsOption = XmlUtil.GetXAttributeEnumValue<FolderConflictOption>(data, XmlAttribute.FolderExistsOption, FolderConflictOption.None);
        }

        public override XElement Save(string name)
        {
            // The texts become child elements and the two options become attributes; Read expects
            // the same names.
            return new XElement(name, FolderPath.Save(XmlElement.FolderPath), NewName.Save(XmlElement.NewName), XmlUtil.CreateAttribute(XmlAttribute.FolderNotFoundOption, FolderNotFoundOption), XmlUtil.CreateAttribute(XmlAttribute.FolderExistsOption, FolderExistsOption));
        }

        public override SharePointCommandBase Clone(SharePointCommandAction action)
        {
            var result = new SharePointCommandRenameFolder(action);
            result.FolderPath = FolderPath.Clone();
            result.NewName = NewName.Clone();
            // The options are enum values and are copied directly, while the texts are cloned so
            // the copy can be edited on its own.
            result.FolderNotFoundOption = FolderNotFoundOption;
            result.FolderExistsOption = FolderExistsOption;
            return result;
        }

        public override void GenerateDocumentation(Documentation.Step step, Project proj)
        {
            step.Description.AddText(Resources.Rename_folder);
            FolderPath.AddAsPathToDocumentation(step.Description, Resources._folder_path, string.Empty, false);
            step.Description.AddText(Resources.outside_datahub_column);
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(Resources.column_lower);
            // Each option becomes a sentence made of the if-prefix, the option's lower-cased
            // description and the closing text. The conflict option is written before the
            // not-found option.
            step.Description.AddText(Resources.if_lower + FolderExistsOption.GetEnumDescription().ToLower() + Resources.column_lower);
            step.Description.AddText(Resources.if_lower + FolderNotFoundOption.GetEnumDescription().ToLower() + Resources.column_lower);
        }
    }
}
