namespace Morph.CSContracts.Commands
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Documentation;
    using Util;
    using Actions;
    using DataConnectors;
    using Errors;
    using Parameters;
    using Capabilities;
    using Morph.CSContracts.Attributes;

    /// <summary>
    /// This class represents the base of Azure Blob Storage commands.
    /// </summary>
    public abstract class AzureBlobStorageCommandBase : IActionCommand
    {
        /// <summary>
        /// This is set only by the constructor. It stays null if the command is built with a null
        /// action, and FirstInput and Project tolerate that.
        /// </summary>
        AzureBlobStorageCommandAction action = null;

        /// <summary>Returns a string that describes the object.</summary>
        /// <returns>A string that describes the object.</returns>
        public abstract string GetDescription();

        /// <summary>Generates documentation for the command in the specified
        /// step.</summary>
        /// <param name="step">Step the command is added to.</param>
        /// <param name="proj">Project containing the action containing the
        /// command.</param>
        /// <param name="sharedDataConnectors">Shared data connectors in the
        /// project.</param>
        public abstract void GenerateDocumentation(
            Step step,
            Project proj,
            DataConnectorCollection sharedDataConnectors);

        /// <summary>Makes a copy of the command.</summary>
        /// <param name="action">Action that will contain the command.</param>
        /// <returns>Copy of the command.</returns>
        public abstract AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action);

        /// <summary>
        /// The container text matters only when UseDefaultContainer is false; documentation
        /// otherwise takes the connector's DefaultPartition.
        /// </summary>
        TypifiedText container = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Read also defaults a missing attribute to true, so new and loaded commands agree.
        /// </summary>
        bool useDefaultContainer = true;

        /// <summary>Initializes a new instance of the
        /// <see cref="AzureBlobStorageCommandBase"/> class.</summary>
        public AzureBlobStorageCommandBase(AzureBlobStorageCommandAction action)
        {
            // The action is fixed at construction; Clone passes a new action instead of
            // reassigning this one.
            this.SetAction(action);
        }

        /// <summary>
        /// Container name.
        /// </summary>
        /// <remarks>The name is unique within the Azure.</remarks>
        public TypifiedText Container
        {
            get { return container; }
            set { container = value; }
        }

        /// <summary>True if using the default constainer as configrured and
        /// relevant Data Connector.</summary>
        public bool UseDefaultContainer
        {
            get { return useDefaultContainer; }
            set { useDefaultContainer = value; }
        }

        /// <summary>Gets the action contatining the command.</summary>
        public AzureBlobStorageCommandAction Action
        {
            get { return this.action; }
        }
        void SetAction(AzureBlobStorageCommandAction a)
        {
            this.action = a;
        }

        /// <summary>Gets the first input dataset of the action containing
        /// the command.</summary>
        public MetaDataset FirstInput
        {
            // The null-conditional returns null when there is no action instead of throwing;
            // validation passes that null on.
            get { return this.Action?.FirstInput; }
        }

        /// <summary>Gets the project containing the action containing the
        /// command.</summary>
        public Morph.CSContracts.Project Project
        {
            // This also yields null without an action, so callers must accept a null project.
            get { return this.Action?.Project; }
        }

        /// <summary>Collects the parameter names used in properties of the
        /// command.</summary>
        /// <param name="refParameterNames">List of parameter names.</param>
        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
            this.Container.CollectParameterNames(refParameterNames);
        }

        /// <summary>Collects the column names used in properties of the command.
        /// </summary>
        /// <param name="refColumnNames">List of column names.</param>
        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
            this.Container.CollectColumnNames(refColumnNames);
        }

        /// <summary>Validates the properties of the command.</summary>
        /// <param name="res">Resulting list of error messages.</param>
        /// <param name="parameters">Collection of parameters and their values.
        /// </param>
        public virtual void ValidateProperties(
            ErrorCollection res,
            ParameterCollection parameters)
        {
            // The container is validated only when the default is off, so a blank container with
            // the default on raises no error.
            if (!this.UseDefaultContainer)
            {
                this.Container.ValidateProperties(
                    res,
                    Resources.PropertyDisplayStringContainerName,
                    true,
                    parameters,
                    this.FirstInput);
            }
        }

        /// <summary>Reads the command's properties from the specified XML
        /// element.</summary>
        /// <param name="data">XML element.</param>
        public virtual void Read(XElement data)
        {
            // There is no base Read to call; this class reads its own part directly from the
            // command element.
            this.Container.Read(data.Element(Resources.ElementContainer));
            // Missing attribute reads as true, so an element without it uses the connector's
            // default container.
            this.UseDefaultContainer = XmlUtil.GetXAttributeBoolValue(
                data,
                Resources.AttributeUseDefaultContainer,
                true);
        }

        /// <summary>Saves the command's properties as an XML element.</summary>
        /// <param name="name">Name to use for the XML element.</param>
        /// <returns>XML element containing the command's properties.</returns>
        public virtual XElement Save(string name)
        {
            // The root element is created here, and derived Save methods append to it after
            // calling this.
            var res = new XElement(name);
            res.Add(
                this.Container.Save(Resources.ElementContainer),
                XmlUtil.CreateAttribute(Resources.AttributeUseDefaultContainer, this.UseDefaultContainer));
            return res;
        }

        /// <summary>Copies the common properties from the specified command.</summary>
        /// <param name="source">Command to copy the properties from.</param>
        /// <returns>This command.</returns>
        protected AzureBlobStorageCommandBase AddCommonPropertiesFrom(AzureBlobStorageCommandBase source)
        {
            // The container is cloned so the two commands never share one TypifiedText. Returning
            // this lets Clone chain the call after an object initializer.
            this.Container = source.Container.Clone();
            this.UseDefaultContainer = source.UseDefaultContainer;
            return this;
        }

        /// <summary>
        /// This explicit interface implementation exposes the typed action through IActionCommand
        /// as ActionBase.
        /// </summary>
        ActionBase IActionCommand.Action => this.Action;
    }

    /// <summary>
    /// This class represents copying folder.
    /// </summary>
    [HelpTopic("azureblobstoragecommand-copyfolder")]
    [ActionCapability(ActionCapability.CopyFolder)]
    public class AzureBlobStorageCommandCopyFolder : AzureBlobStorageCommandBase
    {
        /// <summary>
        /// A new command starts with the enum's zero value, while Read uses Fail when the attribute
        /// is missing.
        /// </summary>
        CopyFolderExistsOption copyFolderExistsOption;
        TypifiedText folderPath = new TypifiedText(TypifiedTextType.Text);
        TypifiedText destinationPath = new TypifiedText(TypifiedTextType.Text);

        /// <summary>Initializes a new instance of the
        /// <see cref="AzureBlobStorageCommandCopyFolder"/> class.</summary>
        public AzureBlobStorageCommandCopyFolder(AzureBlobStorageCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Folder path.
        /// </summary>
        public TypifiedText FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        /// <summary>
        /// Destination folder path.
        /// </summary>
        public TypifiedText DestinationPath
        {
            get { return destinationPath; }
            set { destinationPath = value; }
        }

        /// <summary>Indicates the action when copying folder that already exists in target path.</summary>
        public CopyFolderExistsOption CopyFolderExistsOption
        {
            get { return copyFolderExistsOption; }
            set { copyFolderExistsOption = value; }
        }

        /// <summary>Collects the column names used in properties of the command.
        /// </summary>
        /// <param name="refColumnNames">List of column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            base.CollectColumnNames(refColumnNames);
            this.DestinationPath.CollectColumnNames(refColumnNames);
            this.FolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>Collects the parameter names used in properties of the
        /// command.</summary>
        /// <param name="refParameterNames">List of parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            base.CollectParameterNames(refParameterNames);
            this.DestinationPath.CollectParameterNames(refParameterNames);
            this.FolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>Validates the properties of the command.</summary>
        /// <param name="res">Resulting list of error messages.</param>
        /// <param name="parameters">Collection of parameters and their values.
        /// </param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The base checks the container first, so its errors come before the folder path
            // errors.
            base.ValidateProperties(res, parameters);
            this.FolderPath.ValidateProperties(
                res,
                Resources.PropertyDisplayStringFolderName,
                true,
                parameters,
                this.FirstInput);
        }

        /// <summary>Returns a string that describes the object.</summary>
        /// <returns>A string that describes the object.</returns>
        public override string GetDescription()
        {
            return Resources.AzureBlobStorageCommandCopyFolder +
                this.FolderPath.ToString(
                    Resources.SingleQuotesSurroundedMacro,
                    Resources.GenericTable,
                    false,
                    string.Empty);
        }

        /// <summary>Reads the command's properties from the specified XML
        /// element.</summary>
        /// <param name="data">XML element.</param>
        public override void Read(XElement data)
        {
            base.Read(data);
            this.DestinationPath.Read(data.Element(Resources.ElementDestinationPath));
            this.FolderPath.Read(data.Element(Resources.ElementFolderPath));
            // A missing attribute reads as Fail.
            this.CopyFolderExistsOption = XmlUtil.GetXAttributeEnumValue(
                data,
                Resources.CopyFolderExistsOption,
                CopyFolderExistsOption.Fail);
        }

        /// <summary>Saves the command's properties as an XML element.</summary>
        /// <param name="name">Name to use for the XML element.</param>
        /// <returns>XML element containing the command's properties.</returns>
        public override XElement Save(string name)
        {
            var res = base.Save(name);
            // The container element and attribute are already present from the base; these are
            // appended after them.
            res.Add(
                this.DestinationPath.Save(Resources.ElementDestinationPath),
                this.FolderPath.Save(Resources.ElementFolderPath),
                XmlUtil.CreateAttribute(Resources.CopyFolderExistsOption, this.CopyFolderExistsOption));
            return res;
        }

        /// <summary>Makes a copy of the command.</summary>
        /// <param name="action">Action that will contain the command.</param>
        /// <returns>Copy of the command.</returns>
        public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
        {
            // The initializer sets this command's own fields. AddCommonPropertiesFrom then copies
            // the container settings and returns the same instance as the base type.
            return (new AzureBlobStorageCommandCopyFolder(action)
            {
                DestinationPath = this.DestinationPath.Clone(),
                FolderPath = this.FolderPath.Clone(),
                CopyFolderExistsOption = this.CopyFolderExistsOption
            }).AddCommonPropertiesFrom(this);
        }

        /// <summary>Generates documentation for the command in the specified
        /// step.</summary>
        /// <param name="step">Step the command is added to.</param>
        /// <param name="proj">Project containing the action containing the
        /// command.</param>
        /// <param name="sharedDataConnectors">Shared data connectors in the
        /// project.</param>
        public override void GenerateDocumentation(
            Step step,
            Project proj,
            DataConnectorCollection sharedDataConnectors)
        {
            // The description is built by appending, so the call order is the word order: folder,
            // destination, container, connection.
            step.Description.AddText(Resources.AzureBlobStorageCommandCopyFolder);
            this.FolderPath.AddAsPathToDocumentation(
                step.Description,
                Resources.GenericTable,
                string.Empty,
                false);
            step.Description.AddText(Resources.DocumentationDescriptionToTheFolder);
            this.DestinationPath.AddAsPathToDocumentation(
                step.Description,
                Resources.GenericTable,
                string.Empty,
                false);
            step.Description.AddText(Resources.DocumentationDescriptionToTheStorageContainer);
            // The explicit cast throws InvalidCastException if the action's connector is not an
            // AzureBlobStorageDataConnector.
            var dc = (AzureBlobStorageDataConnector)this.Action.DataConnectorDefinition.GetDataConnector(
                sharedDataConnectors,
                proj.DataConnectors,
                this.Action.Module.Parameters);
            // With the default container, the connector's DefaultPartition names the container.
            // Otherwise the container text is shown, with parameters and columns left unresolved.
            string container =
                this.UseDefaultContainer ? dc.DefaultPartition :
                this.Container.ToString(
                    string.Empty,
                    Resources.GenericTable,
                    false,
                    string.Empty);
            step.Description.AddFileName(container);
            step.Description.AddText(Resources.DocumentationDescriptionOfAzureConnection);
            this.Action.DataConnectorDefinition
                .GenerateDocumentation<AzureBlobStorageDataConnector>(
                step.Description,
                this.Action.Project,
                sharedDataConnectors,
                this.Action.Module.Parameters,
                string.Empty,
                string.Empty);
            // This ends the description sentence before the exists-option paragraph is added
            // separately.
            step.Description.AddText(Resources.DotString);
            // The enum description is lowercased so it reads mid-sentence after the prefix.
            step.AddParagraph(Resources.DocumentationDescriptionToCreateFolder +
                this.CopyFolderExistsOption.GetEnumDescription().ToLower() + Resources.DotString);
        }
    }

    /// <summary>
    /// This class represents creating folder.
    /// </summary>
    [HelpTopic("azureblobstoragecommand-createfolder")]
    [ActionCapability(ActionCapability.CreateFolder)]
    public class AzureBlobStorageCommandCreateFolder : AzureBlobStorageCommandBase
    {
        /// <summary>
        /// A new command starts with the enum's zero value, while Read uses Fail when the attribute
        /// is missing.
        /// </summary>
        FailDoNothingOption folderExistsOption;
        TypifiedText parentFolderPath = new TypifiedText(TypifiedTextType.Text);
        TypifiedText folderName = new TypifiedText(TypifiedTextType.Text);

        /// <summary>Initializes a new instance of the
        /// <see cref="AzureBlobStorageCommandCreateFolder"/> class.</summary>
        public AzureBlobStorageCommandCreateFolder(AzureBlobStorageCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Parent folder path.
        /// </summary>
        public TypifiedText ParentFolderPath
        {
            get { return parentFolderPath; }
            set { parentFolderPath = value; }
        }

        /// <summary>
        /// New folder name.
        /// </summary>
        public TypifiedText FolderName
        {
            get { return folderName; }
            set { folderName = value; }
        }

        /// <summary>Indicates the action when the folder already exists.
        /// </summary>
        public FailDoNothingOption FolderExistsOption
        {
            get { return folderExistsOption; }
            set { folderExistsOption = value; }
        }

        /// <summary>Collects the column names used in properties of the command.
        /// </summary>
        /// <param name="refColumnNames">List of column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            base.CollectColumnNames(refColumnNames);
            this.ParentFolderPath.CollectColumnNames(refColumnNames);
            this.FolderName.CollectColumnNames(refColumnNames);
        }

        /// <summary>Collects the parameter names used in properties of the
        /// command.</summary>
        /// <param name="refParameterNames">List of parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            base.CollectParameterNames(refParameterNames);
            this.ParentFolderPath.CollectParameterNames(refParameterNames);
            this.FolderName.CollectParameterNames(refParameterNames);
        }

        /// <summary>Validates the properties of the command.</summary>
        /// <param name="res">Resulting list of error messages.</param>
        /// <param name="parameters">Collection of parameters and their values.
        /// </param>
        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);
            // Only the folder name is required here, beyond the container check done by the base.
            this.FolderName.ValidateProperties(
                res,
                Resources.PropertyDisplayStringFolderName,
                true,
                parameters,
                this.FirstInput);
        }

        /// <summary>Returns a string that describes the object.</summary>
        /// <returns>A string that describes the object.</returns>
        public override string GetDescription()
        {
            return Resources.AzureBlobStorageCommandCreateFolder +
                this.FolderName.ToString(
                    Resources.SingleQuotesSurroundedMacro,
                    Resources.GenericTable,
                    false,
                    string.Empty);
        }

        /// <summary>Reads the command's properties from the specified XML
        /// element.</summary>
        /// <param name="data">XML element.</param>
        public override void Read(XElement data)
        {
            base.Read(data);
            this.ParentFolderPath.Read(data.Element(Resources.ElementParentFolderPath));
            this.FolderName.Read(data.Element(Resources.ElementFolderName));
            // A missing attribute reads as Fail.
            this.FolderExistsOption = XmlUtil.GetXAttributeEnumValue(
                data,
                Resources.AttributeFolderExistsOption,
                FailDoNothingOption.Fail);
        }

        /// <summary>Saves the command's properties as an XML element.</summary>
        /// <param name="name">Name to use for the XML element.</param>
        /// <returns>XML element containing the command's properties.</returns>
        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(
                this.ParentFolderPath.Save(Resources.ElementParentFolderPath),
                this.FolderName.Save(Resources.ElementFolderName),
                XmlUtil.CreateAttribute(Resources.AttributeFolderExistsOption, this.FolderExistsOption));
            return res;
        }

        /// <summary>Makes a copy of the command.</summary>
        /// <param name="action">Action that will contain the command.</param>
        /// <returns>Copy of the command.</returns>
        public override AzureBlobStorageCommandBase Clone(AzureBlobStorageCommandAction action)
        {
            // Same pattern as the copy command: the initializer sets the own fields, then the
            // container settings are copied and the same instance is returned.
            return (new AzureBlobStorageCommandCreateFolder(action)
            {
                ParentFolderPath = this.ParentFolderPath.Clone(),
                FolderName = this.FolderName.Clone(),
                FolderExistsOption = this.FolderExistsOption
            }).AddCommonPropertiesFrom(this);
        }

        /// <summary>Generates documentation for the command in the specified
        /// step.</summary>
        /// <param name="step">Step the command is added to.</param>
        /// <param name="proj">Project containing the action containing the
        /// command.</param>
        /// <param name="sharedDataConnectors">Shared data connectors in the
        /// project.</param>
        public override void GenerateDocumentation(
            Step step,
            Project proj,
            DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(Resources.AzureBlobStorageCommandCreateFolder);
            // The new folder name is documented before its parent path, because appends produce
            // the text in call order.
            this.FolderName.AddAsPathToDocumentation(
                step.Description,
                Resources.GenericTable,
                string.Empty,
                false);
            step.Description.AddText(Resources.DocumentationDescriptionToTheFolder);
            this.ParentFolderPath.AddAsPathToDocumentation(
                step.Description,
                Resources.GenericTable,
                string.Empty,
                false);
            step.Description.AddText(Resources.DocumentationDescriptionToTheStorageContainer);
            // The explicit cast throws InvalidCastException if the action's connector is not an
            // AzureBlobStorageDataConnector.
            var dc = (AzureBlobStorageDataConnector)this.Action.DataConnectorDefinition.GetDataConnector(
                sharedDataConnectors,
                proj.DataConnectors,
                this.Action.Module.Parameters);
            // With the default container, the connector's DefaultPartition names the container;
            // otherwise the container text is shown.
            string container =
                this.UseDefaultContainer ? dc.DefaultPartition :
                this.Container.ToString(
                    string.Empty,
                    Resources.GenericTable,
                    false,
                    string.Empty);
            step.Description.AddFileName(container);
            step.Description.AddText(Resources.DocumentationDescriptionOfAzureConnection);
            this.Action.DataConnectorDefinition
                .GenerateDocumentation<AzureBlobStorageDataConnector>(
                step.Description,
                this.Action.Project,
                sharedDataConnectors,
                this.Action.Module.Parameters,
                string.Empty,
                string.Empty);
            step.Description.AddText(Resources.DotString);
            // The enum description is lowercased so it reads mid-sentence after the prefix.
            step.AddParagraph(Resources.DocumentationDescriptionToCreateFolder +
                this.FolderExistsOption.GetEnumDescription().ToLower() + Resources.DotString);
        }
    }
}
