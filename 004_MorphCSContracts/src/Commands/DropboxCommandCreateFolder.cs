/*
 * Holds the settings of a Dropbox step that creates a folder: the parent folder path, the new
 * folder's name, and what to do if the folder already exists. Read and Save round-trip these
 * through the "parent-folder-path" and "folder-name" elements and the "folder-exists-option"
 * attribute, and Clone copies them into a command bound to another action. Only the folder name is
 * validated. GenerateDocumentation treats a blank, "." or backslash parent as the root folder of
 * the Dropbox connection's destination.
 */
using System;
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
    /// command <include src="doc.xml" path="com.webcohesion.enunciate/doc/body/api/object[@label='CommandBase']" />
    /// <include src="doc.xml" path="com.webcohesion.enunciate/doc/body/api/object[@label='DropboxCommandCreateFolder']" />
    /// </summary>
    [ActionCapability(ActionCapability.CreateFolder)]
	[HelpTopic("dropboxcommand-createfolder")]
	public class DropboxCommandCreateFolder : DropboxCommandBase
    {
        #region public properties

        /// <summary>
        /// Has no initializer, so it holds the enum's default value until Read or the setter
        /// assigns one; Read falls back to Fail.
        /// </summary>
        private FailDoNothingOption _folderExistsOption;

        private TypifiedText _parentFolderPath = new TypifiedText(TypifiedTextType.Text);

        private TypifiedText _folderName = new TypifiedText(TypifiedTextType.Text);
        #endregion

        #region Constructor

        public DropboxCommandCreateFolder(DropboxCommandAction action)
            : base(action)
        {
        }
        #endregion

        #region public properties

        public TypifiedText ParentFolderPath
        {
            get { return _parentFolderPath; }
            set { _parentFolderPath = value; }
        }

        public TypifiedText FolderName
        {
            get { return _folderName; }
            set { _folderName = value; }
        }

        // ReSharper disable once ConvertToAutoProperty
        public FailDoNothingOption FolderExistsOption
        {
            get { return _folderExistsOption; }
            set { _folderExistsOption = value; }
        }
        #endregion
        #region Methods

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
        
        /// <summary>
        /// The parent folder path is not checked, and an empty parent is documented as the root;
        /// only the folder name is checked, with the flag true.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            FolderName.ValidateProperties(res, "folder name", true, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // The description names only the folder, not its parent.
            return "Create the folder  " + FolderName.ToString("id", "bm", false);
        }

        public override void Read(XElement data)
        {
            // Null data leaves every property unchanged, as the base class contract asks.
            if (data == null)
                return;
            ParentFolderPath.Read(data.Element("parent-folder-path"));
            FolderName.Read(data.Element("folder-name"));

            // A missing "folder-exists-option" attribute gives Fail.
            FolderExistsOption = XmlUtil.GetXAttributeEnumValue(data, "folder-exists-option", FailDoNothingOption.Fail);
        }

        public override XElement Save(string name)
        {
            // Element and attribute names must match those in Read for a saved command to load
            // back.
            return new XElement(name,
                                ParentFolderPath.Save("parent-folder-path"),
                                FolderName.Save("folder-name"),
                                XmlUtil.CreateAttribute("folder-exists-option", FolderExistsOption));
        }

        /// <summary>
        /// Create a copy of this command instance
        /// </summary>
        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            // The text objects are cloned, so editing the copy leaves this instance unchanged; the
            // enum is copied as a value.
            return new DropboxCommandCreateFolder(action)
                       {
                           ParentFolderPath = ParentFolderPath.Clone(), 
                           FolderName = FolderName.Clone(), 
                           FolderExistsOption = FolderExistsOption
                       };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Create the folder ");
            FolderName.AddAsPathToDocumentation(step.Description, "b", string.Empty, encloseInQuotes: false);
            // The parent is rendered as plain text and trimmed before the comparison; for example
            // " . " trims to "." and is described as the root, while "Reports" is described as a
            // parent folder.
            if (!ParentFolderPath.ToString(string.Empty, "b", false).Trim().IsOneOf(".", @"\", string.Empty))
            {
                step.Description.AddText(", in the parent folder ");
                ParentFolderPath.AddAsPathToDocumentation(step.Description, "b", string.Empty, encloseInQuotes: false);
            }
            else
            {
                step.Description.AddText(", in the root folder");
            }
            step.Description.AddText(" of the destination defined in the Dropbox Connection ");
            // A null connection name becomes empty text, but Action and DataConnectorDefinition
            // must not be null here.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(".");

            // The enum description is lowercased, so a description "Fail" reads "If this folder
            // already exists: fail.".
            step.AddParagraph("If this folder already exists: " + EnumUtil.GetEnumDescription(FolderExistsOption).ToLower() + ".");
        }

        #endregion
    }
}
