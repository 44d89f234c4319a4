/*
 * Holds the settings of a Dropbox folder copy step: the folder to copy, the destination path, and
 * what to do if the folder already exists. Read and Save round-trip these through the
 * "local-folder-path" and "destination-path" elements and the "copy-folder-exists-option"
 * attribute, and Clone copies them into a command for another action. Validation checks both paths
 * against FirstInput, which the base class takes from the action and which is null when there is
 * no action. The generated documentation names the Dropbox connection of the action as the
 * destination.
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
    /// <include src="doc.xml" path="com.webcohesion.enunciate/doc/body/api/object[@label='DropboxCommandCopyFolder']" />
    /// </summary>
    [ActionCapability(ActionCapability.CopyFolder)]
	[HelpTopic("dropboxcommand-copyfolder")]
	public class DropboxCommandCopyFolder : DropboxCommandBase
    {
        #region public properties

        /// <summary>
        /// Has no initializer, so it holds the enum's default value until Read or the setter
        /// assigns one; Read itself falls back to Fail.
        /// </summary>
        private CopyFolderExistsOption _copyFolderExistsOption;

        private TypifiedText _folderPath = new TypifiedText(TypifiedTextType.Text);

        private TypifiedText _destinationPath = new TypifiedText(TypifiedTextType.Text);

        #endregion

        #region Constructor

        public DropboxCommandCopyFolder(DropboxCommandAction action)
            : base(action)
        {
        }
        #endregion

        #region public properties

        public TypifiedText FolderPath
        {
            get { return _folderPath; }
            set { _folderPath = value; }
        }

        /// <summary>
        /// The folder where copy the folder
        /// </summary>
        public TypifiedText DestinationPath
        {
            get { return _destinationPath; }
            set { _destinationPath = value; }
        }

        // ReSharper disable once ConvertToAutoProperty
        public CopyFolderExistsOption CopyFolderExistsOption
        {
            get { return _copyFolderExistsOption; }
            set { _copyFolderExistsOption = value; }
        }
        #endregion
        #region Methods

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
        /// The base method is not called; it is empty in DropboxCommandBase. The two checks differ
        /// only in the flag, true for the folder path and false for the destination.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            FolderPath.ValidateProperties(res, "folder path", true, parameters, FirstInput);
            DestinationPath.ValidateProperties(res, "destination path", false, parameters, FirstInput);
        }

        public override string GetDescription()
        {
            // The destination is formatted with an empty first argument instead of "id", unlike
            // the folder path.
            return "Copy the folder  " + FolderPath.ToString("id", "bm", false) + "\n  to  " + DestinationPath.ToString(string.Empty, "b", false);
        }

        public override void Read(XElement data)
        {
            // Null data leaves every property unchanged, as the base class contract asks.
            if (data == null)
                return;
            FolderPath.Read(data.Element("local-folder-path"));
            DestinationPath.Read(data.Element("destination-path"));

            // When the attribute is missing, the option becomes Fail.
            CopyFolderExistsOption = XmlUtil.GetXAttributeEnumValue(data, "copy-folder-exists-option", CopyFolderExistsOption.Fail);
        }

        public override XElement Save(string name)
        {
            // Names here must match those in Read for a saved command to load back.
            return new XElement(name,
                FolderPath.Save("local-folder-path"),
                DestinationPath.Save("destination-path"),
                XmlUtil.CreateAttribute("copy-folder-exists-option", CopyFolderExistsOption));
        }

        /// <summary>
        /// Create a copy of this command instance
        /// </summary>
        public override DropboxCommandBase Clone(DropboxCommandAction action)
        {
            return new DropboxCommandCopyFolder(action)
                       {
                           FolderPath = FolderPath.Clone(), 
                           DestinationPath = DestinationPath.Clone(), 
                           CopyFolderExistsOption = CopyFolderExistsOption
                       };
        }

        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Copy the folder ");
            // Only the source folder is written into the text; the destination is named through
            // the connection.
            FolderPath.AddAsPathToDocumentation(step.Description, "b", string.Empty, encloseInQuotes: false);
            step.Description.AddText(" to the Destination defined in the Dropbox Connection ");
            // A null connection name becomes empty text, but Action and its
            // DataConnectorDefinition are dereferenced directly and must be set.
            step.Description.AddFileName(Action.DataConnectorDefinition.Name ?? string.Empty);
            step.Description.AddText(".");
            // The option's enum description is lowercased and placed in the sentence; a
            // description such as "Fail" becomes "If the folder currently exists, fail.".
            step.Description.AddText("If the folder currently exists, " + EnumUtil.GetEnumDescription(CopyFolderExistsOption).ToLower() + ".");
        }

        #endregion
    }

}
