using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Base class for SharePointCommands
    /// </summary>
    public abstract class SharePointCommandBase : IActionCommand
    {
        private SharePointCommandAction _action;

        /// <summary>
        /// The action is stored before any subclass field initializers are used, so FirstInput and
        /// Project work from construction on.
        /// </summary>
        public SharePointCommandBase(SharePointCommandAction action)
        {
            Action = action;
        }

        public SharePointCommandAction Action 
        {
            get { return this._action; }
            set { this._action = value; }
        }

        /// <summary>
        /// Null when no action is assigned or it has no first input.
        /// </summary>
        public MetaDataset FirstInput
        {
            get { return Action?.FirstInput; }
        }

        /// <summary>
        /// Null when no action is assigned.
        /// </summary>
        public Project Project
        {
            get { return Action?.Project; }
        }

        /// <summary>
        /// Collects all parameter names used in an expression, and adds the parameter names to the given list. 
        /// </summary>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        /// <summary>
        /// Collects all column names used in an expression, and adds the column names to the given list. 
        /// </summary>
        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        /// <summary>
        /// Validates the properties of this action.
        /// </summary>
        public abstract void ValidateProperties(ErrorCollection res,
            ParameterCollection parameters);

        /// <summary>
        /// Returns a description of the command. 
        /// </summary>
        public abstract string GetDescription();

        /// <summary>
        /// Generates documentation for the step.
        /// </summary>
        public abstract void GenerateDocumentation(Step step, Project proj);

        /// <summary>
        /// Each subclass reads and writes its own settings and must keep element and attribute
        /// names matching between Read and Save.
        /// </summary>
        public abstract void Read(XElement data);

        public abstract XElement Save(string name);

        /// <summary>
        /// The clone is attached to the given action rather than to this command's action.
        /// </summary>
        public abstract SharePointCommandBase Clone(SharePointCommandAction action);

        ActionBase IActionCommand.Action => Action;
    }

    /// <summary>
    /// Copies an entire SharePoint folder.
    /// </summary>
    [ActionCapability(ActionCapability.CopyFolder)]
    [HelpTopic("sharepointcommand-copyfolder")]
    public class SharePointCommandCopyFolder : SharePointCommandBase
    {
        /// <summary>
        /// Both paths start as plain-text TypifiedText values, so Read, Clone and validation never
        /// meet a null path.
        /// </summary>
        public SharePointCommandCopyFolder(SharePointCommandAction action)
            : base(action)
        {
        }

        // Source folder path
        private TypifiedText _folderPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Gets or sets the path of the folder or sub folder to copy.
        /// </summary>
        public TypifiedText FolderPath 
        {
            get { return this._folderPath; }
            set { this._folderPath = value; }
        }

        // Destination folder path
        private TypifiedText _destinationPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Gets or sets the destination path to copy the folder to. 
        /// </summary>
        public TypifiedText DestinationPath 
        {
            get { return this._destinationPath; }
            set { this._destinationPath = value; }
        }

        // Copy folder exists option
        private CopyFolderExistsOption _copyFolderExistsOption;

        /// <summary>
        /// Gets or sets the option for what to do in case the destination folder already exists. 
        /// </summary>
        public CopyFolderExistsOption CopyFolderExistsOption
        {
            get { return this._copyFolderExistsOption; }
            set { this._copyFolderExistsOption = value; }
        }

        /// <summary>
        /// Collects all column names used in an expression, and adds the column names to the given list. 
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Both the source and destination paths can refer to input columns, so both are
            // scanned.
            FolderPath.CollectColumnNames(refColumnNames);
            DestinationPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>
        /// Collects all parameter names used in an expression, and adds the parameter names to the given list. 
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            FolderPath.CollectParameterNames(refParameterNames);
            DestinationPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>
        /// Validates the properties of this action.
        /// </summary>
        public override void ValidateProperties(ErrorCollection res,
            ParameterCollection parameters)
        {
            // Both paths share one label, so their errors read alike. The third argument is true
            // for the source and false for the destination.
            FolderPath.ValidateProperties(res, "SharePoint folder path", true, parameters, FirstInput);
            DestinationPath.ValidateProperties(res, "SharePoint folder path", false, parameters, FirstInput);
        }

        /// <summary>
        /// Returns a description of the command. 
        /// </summary>
        public override string GetDescription()
        {
            // The source path text follows "Copy ", formatted by TypifiedText.ToString with the
            // given arguments.
            return "Copy " + FolderPath.ToString("", "This folder will be copied. ", false, string.Empty);
        }

        /// <summary>
        /// Reads XML data to populate the object's properties.
        /// </summary>
        public override void Read(XElement data)
        {
            // The paths are child elements and the exists option is an attribute. A missing
            // attribute gives Fail.
            FolderPath.Read(data.Element("folderPath"));
            DestinationPath.Read(data.Element("destinationPath"));
            this.CopyFolderExistsOption = XmlUtil.GetXAttributeEnumValue<CopyFolderExistsOption>(data, "copyFolderExistsOption",
                CopyFolderExistsOption.Fail);
        }

        /// <summary>
        /// Writes XML data from the object's properties.
        /// </summary>
        public override XElement Save(string name)
        {
            // The element names must match the ones Read looks for.
            return new XElement(name,
                this.FolderPath.Save("folderPath"),
                this.DestinationPath.Save("destinationPath"),
                XmlUtil.CreateAttribute("copyFolderExistsOption", this.CopyFolderExistsOption));
        }

        /// <summary>
        /// Clones the command, and assigns the given action to the clone.
        /// </summary>
        public override SharePointCommandBase Clone(SharePointCommandAction action)
        {
            // Both paths are cloned rather than shared with this command.
            return new SharePointCommandCopyFolder(action)
            {
                FolderPath = FolderPath.Clone(),
                DestinationPath = DestinationPath.Clone(),
                CopyFolderExistsOption = this.CopyFolderExistsOption
            };
        }

        /// <summary>
        /// Generates documentation for the documents.
        /// </summary>
        public override void GenerateDocumentation(Step step, Project proj)
        {
            step.Description.AddText("Copy ");
            FolderPath.AddAsPathToDocumentation(step.Description, "folder path", string.Empty, false);
            step.Description.AddText(" to the folder ");
            DestinationPath.AddAsPathToDocumentation(step.Description, "folder path", string.Empty, false);
            step.Description.AddText(".");

            // The enum description is lowercased so it reads as part of the sentence.
            step.Description.AddText("If this folder already exists then " + EnumUtil.GetEnumDescription(this.CopyFolderExistsOption).ToLower() + ".");
        }
    }
}
