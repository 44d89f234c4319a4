namespace Morph.CSContracts.Commands
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Documentation;
    using Actions;
    using DataConnectors;
    using Errors;
    using Parameters;
    using Util;
    using Capabilities;
    using Morph.CSContracts.Attributes;

    /// <summary>
    /// This class represents file upload.
    /// </summary>
    [HelpTopic("amazoncommand-uploadfile")]
    [ActionCapability(ActionCapability.UploadFile)]
    public class AmazonCommandUploadFile : AmazonS3CommandBase
    {
        /// <summary>
        /// Each command owns its path objects. Clone replaces them with copies, so editing a clone
        /// never changes the source command.
        /// </summary>
        TypifiedPath localFilePath = new TypifiedPath();
        TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// A new command halts the project when the remote file exists. Read falls back to
        /// Overwrite when the attribute is missing, so the two defaults differ.
        /// </summary>
        FileExistsOption fileExistsOption = FileExistsOption.HaltProjectExecution;

        /// <summary>Initializes a new instance of the
        /// <see cref="AmazonCommandUploadFile"/> class.</summary>
        public AmazonCommandUploadFile(AmazonCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// File path within the Attachments subfolder
        /// of the project folder or any directly accessible path.
        /// </summary>
        public TypifiedPath LocalFilePath
        {
            get { return localFilePath; }
            set { localFilePath = value; }
        }

        /// <summary>
        /// Destination folder location within the bucket.
        /// </summary>
        public TypifiedText RemoteFolderPath
        {
            get { return remoteFolderPath; }
            set { remoteFolderPath = value; }
        }

        /// <summary>Indicates whether to overwrite the file in
        /// the remote location.</summary>
        public FileExistsOption FileExistsOption
        {
            get { return fileExistsOption; }
            set { fileExistsOption = value; }
        }

        /// <summary>Collects the parameter names used in properties of the
        /// command.</summary>
        /// <param name="refParameterNames">List of parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The base runs first, so bucket parameters are listed ahead of the local and remote
            // path parameters.
            base.CollectParameterNames(refParameterNames);
            this.LocalFilePath.CollectParameterNames(refParameterNames);
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>Collects the column names used in properties of the command.
        /// </summary>
        /// <param name="refColumnNames">List of column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.LocalFilePath.CollectColumnNames(refColumnNames);
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>Validates the properties of the command.</summary>
        /// <param name="res">Resulting list of error messages.</param>
        /// <param name="parameters">Collection of parameters and their values.
        /// </param>
        public override void ValidateProperties(
            ErrorCollection res,
            ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);
            this.LocalFilePath.ValidateProperties(
                res,
                Resources.PropertyDisplayStringFileToUpload,
                true,
                this.Project,
                parameters,
                this.FirstInput,
                true);
            // The remote folder is required and is checked against parameters and the first input
            // dataset, like the local file.
            this.RemoteFolderPath.ValidateProperties(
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
            // Only the local file appears in the short description; the bucket and remote folder
            // are left out.
            return Resources.ActionCommandAmazonUploadFileDescription + this.LocalFilePath.ToString(
                true,
                Resources.MacroLocalFile);
        }

        /// <summary>Reads the command's properties from the specified XML
        /// element.</summary>
        /// <param name="data">XML element.</param>
        public override void Read(XElement data)
        {
            // The base reads the bucket element and its attribute from this same element, so
            // element and attribute names used here must stay distinct from the base's.
            base.Read(data);
            this.LocalFilePath.Read(data.Element(Resources.ElementLocalFilePath));
            this.RemoteFolderPath.Read(data.Element(Resources.ElementRemoteFolderPath));
            // A missing attribute yields Overwrite, so elements saved without it overwrite instead
            // of halting.
            this.FileExistsOption = XmlUtil.GetXAttributeEnumValue(
                data,
                Resources.AttributeFileExistsOption,
                FileExistsOption.Overwrite);
        }

        /// <summary>Saves the command's properties as an XML element.</summary>
        /// <param name="name">Name to use for the XML element.</param>
        /// <returns>XML element containing the command's properties.</returns>
        public override XElement Save(string name)
        {
            // The base creates the element and adds the bucket data; this method only appends to
            // it.
            var res = base.Save(name);
            res.Add(this.LocalFilePath.Save(Resources.ElementLocalFilePath));
            res.Add(this.RemoteFolderPath.Save(Resources.ElementRemoteFolderPath));
            res.Add(XmlUtil.CreateAttribute(Resources.AttributeFileExistsOption, this.FileExistsOption));
            return res;
        }

        /// <summary>Makes a copy of the command.</summary>
        /// <param name="action">Action that will contain the command.</param>
        /// <returns>Copy of the command.</returns>
        public override AmazonCommandBase Clone(AmazonCommandAction action)
        {
            // CloneTo copies the bucket settings and the inherited state. The paths are cloned so
            // the copy can change independently. The enum is copied by value.
            var res = new AmazonCommandUploadFile(action);
            this.CloneTo(res);
            res.LocalFilePath = this.LocalFilePath.Clone();
            res.RemoteFolderPath = this.RemoteFolderPath.Clone();
            res.FileExistsOption = this.FileExistsOption;
            return res;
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
            base.GenerateDocumentation(step, proj, sharedDataConnectors);

            var par = new Paragraph(Resources.DocumentationDescriptionUploadFile);
            this.LocalFilePath.AddToDocumentation(par, Resources.GenericFile, string.Empty);
            // The value is trimmed so that surrounding spaces still match Resources.DotString.
            // That value is documented as the root folder, not as a folder name.
            var remoteDir = this.RemoteFolderPath.ToString(string.Empty, Resources.GenericFile, false, string.Empty).Trim();
            // string.Equals here is ordinal and case-sensitive, so only an exact match counts as
            // the root.
            if (string.Equals(remoteDir, Resources.DotString))
            {
                par.AddText(Resources.DocumentationDescriptionToTheRootFolder);
            }
            else
            {
                // Any other value, including an empty one, is written out as a named folder.
                par.AddText(Resources.DocumentationDescriptionToTheFolder);
                par.AddFileName(remoteDir);
            }

            // The paragraph is built by appending, so the order of these calls is the order of the
            // words in the generated text.
            par.AddText(Resources.DocumentationDescriptionOfAmazonConnection);
            // The overwrite or halt behaviour closes the sentence, after the connection text.
            par.Document(this.FileExistsOption);
            step.AddParagraph(par);
        }
    }

    /// <summary>
    /// This class represents uploading folder.
    /// </summary>
    [HelpTopic("amazoncommand-uploadfolder")]
    [ActionCapability(ActionCapability.UploadFolder)]
    public class AmazonCommandUploadFolder : AmazonS3CommandBase
    {
        bool uploadSubfoldersRecursively;
        bool useFileFilter;
        TypifiedPath localFolderPath = new TypifiedPath();
        TypifiedText remoteFolderPath = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// This starts as empty rather than null, so validation, saving and documentation always
        /// get a string even if no filter was ever set.
        /// </summary>
        string fileFilterCondition = string.Empty;

        /// <summary>Initializes a new instance of the
        /// <see cref="AmazonCommandUploadFolder"/> class.</summary>
        public AmazonCommandUploadFolder(AmazonCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Local folder path.
        /// </summary>
        public TypifiedPath LocalFolderPath
        {
            get { return localFolderPath; }
            set { localFolderPath = value; }
        }

        /// <summary>
        /// Destination folder location within the bucket.
        /// </summary>
        public TypifiedText RemoteFolderPath
        {
            get { return remoteFolderPath; }
            set { remoteFolderPath = value; }
        }

        /// <summary>
        /// True if the connector must upload subfolders recursively.
        /// </summary>
        public bool UploadSubfoldersRecursively
        {
            get { return uploadSubfoldersRecursively; }
            set { uploadSubfoldersRecursively = value; }
        }

        /// <summary>
        /// True if file filter condition must be used.
        /// </summary>
        public bool UseFileFilter
        {
            get { return useFileFilter; }
            set { useFileFilter = value; }
        }

        /// <summary>
        /// Logical expression used as a condition to upload a file.
        /// </summary>
        public string FileFilterCondition
        {
            get { return fileFilterCondition; }
            set { fileFilterCondition = value; }
        }

        /// <summary>Collects the column names used in properties of the command.
        /// </summary>
        /// <param name="refColumnNames">List of column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.LocalFolderPath.CollectColumnNames(refColumnNames);
            this.RemoteFolderPath.CollectColumnNames(refColumnNames);
        }

        /// <summary>Collects the parameter names used in properties of the
        /// command.</summary>
        /// <param name="refParameterNames">List of parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            base.CollectParameterNames(refParameterNames);
            this.LocalFolderPath.CollectParameterNames(refParameterNames);
            this.RemoteFolderPath.CollectParameterNames(refParameterNames);
        }

        /// <summary>Validates the properties of the command.</summary>
        /// <param name="res">Resulting list of error messages.</param>
        /// <param name="parameters">Collection of parameters and their values.
        /// </param>
        public override void ValidateProperties(
            ErrorCollection res,
            ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);
            this.LocalFolderPath.ValidateProperties(
                res,
                Resources.PropertyDisplayStringFolderToUpload,
                true,
                this.Project,
                parameters,
                this.FirstInput,
                false);
            this.RemoteFolderPath.ValidateProperties(
                res,
                Resources.PropertyDisplayStringFolderName,
                true,
                parameters,
                this.FirstInput);

            // The condition is required only while the filter is on. A blank condition with the
            // filter off is accepted.
            if (this.UseFileFilter)
            {
                ValidationUtil.ValidateRequiredStringProperty(
                    res,
                    this.FileFilterCondition,
                    Resources.PropertyDisplayStringFileFilterCondition,
                    false);
            }
        }

        /// <summary>Returns a string that describes the object.</summary>
        /// <returns>A string that describes the object.</returns>
        public override string GetDescription()
        {
            return Resources.ActionCommandAmazonUploadFolderDescription +
                this.LocalFolderPath.ToString(true, Resources.MacroLocalFolder);
        }

        /// <summary>Reads the command's properties from the specified XML
        /// element.</summary>
        /// <param name="data">XML element.</param>
        public override void Read(XElement data)
        {
            base.Read(data);
            this.LocalFolderPath.Read(data.Element(Resources.ElementLocalFolderPath));
            this.RemoteFolderPath.Read(data.Element(Resources.ElementRemoteFolderPath));
            // Missing attributes read as false, matching the field defaults, so an element without
            // them leaves recursion and filtering off.
            this.UploadSubfoldersRecursively = XmlUtil.GetXAttributeBoolValue(
                data,
                Resources.AttributeUploadSubfoldersRecursively,
                false);
            this.UseFileFilter = XmlUtil.GetXAttributeBoolValue(
                data,
                Resources.AttributeUseFileFilter,
                false);
            // The condition is read only when the filter is on. Otherwise FileFilterCondition
            // keeps its current value, which is empty on a new command.
            if (this.UseFileFilter)
            {
                this.FileFilterCondition = XmlUtil.GetXAttributeValue(
                    data,
                    Resources.AttributeFileFilterCondition,
                    true,
                    false);
            }
        }

        /// <summary>Saves the command's properties as an XML element.</summary>
        /// <param name="name">Name to use for the XML element.</param>
        /// <returns>XML element containing the command's properties.</returns>
        public override XElement Save(string name)
        {
            var res = base.Save(name);
            res.Add(
                this.LocalFolderPath.Save(Resources.ElementLocalFolderPath),
                this.RemoteFolderPath.Save(Resources.ElementRemoteFolderPath),
                XmlUtil.CreateAttribute(
                    Resources.AttributeUploadSubfoldersRecursively,
                    this.UploadSubfoldersRecursively),
                XmlUtil.CreateAttribute(
                    Resources.AttributeUseFileFilter,
                    this.UseFileFilter));
            // Save mirrors Read: the condition is written only with the filter on, so a condition
            // kept while the filter is off is lost on a save and reload.
            if (this.UseFileFilter)
            {
                res.Add(
                    XmlUtil.CreateAttribute(
                    Resources.AttributeFileFilterCondition,
                    this.FileFilterCondition));
            }

            return res;
        }

        /// <summary>Makes a copy of the command.</summary>
        /// <param name="action">Action that will contain the command.</param>
        /// <returns>Copy of the command.</returns>
        public override AmazonCommandBase Clone(AmazonCommandAction action)
        {
            var res = new AmazonCommandUploadFolder(action);
            this.CloneTo(res);
            res.LocalFolderPath = this.LocalFolderPath.Clone();
            res.RemoteFolderPath = this.RemoteFolderPath.Clone();
            res.UploadSubfoldersRecursively = this.UploadSubfoldersRecursively;
            res.UseFileFilter = this.UseFileFilter;
            // The condition is copied even when the filter is off, so a clone keeps text that Save
            // would not write.
            res.FileFilterCondition = this.FileFilterCondition;
            return res;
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
            base.GenerateDocumentation(step, proj, sharedDataConnectors);

            var par = new Paragraph(Resources.DocumentationDescriptionUploadFolder);
            this.LocalFolderPath.AddToDocumentation(par, Resources.GenericFolder, string.Empty);
            var remoteDir = this.RemoteFolderPath.ToString(string.Empty, Resources.GenericFolder, false, string.Empty).Trim();
            if (string.Equals(remoteDir, Resources.DotString))
            {
                par.AddText(Resources.DocumentationDescriptionToTheRootFolder);
            }
            else
            {
                par.AddText(Resources.DocumentationDescriptionToTheFolder);
                par.AddFileName(remoteDir);
            }

            par.AddText(Resources.DocumentationDescriptionOfAmazonConnection);
            // The recursion remark is added only when subfolders are uploaded; nothing is said
            // otherwise.
            if (this.UploadSubfoldersRecursively)
            {
                par.AddText(Resources.DocumentationDescriptionUploadFolderRecursivelyWithSubfolders);
            }

            step.AddParagraph(par);

            // The filter goes to items of its own after the paragraph above, so it follows the
            // main sentence as a separate expression.
            if (this.UseFileFilter)
            {
                step.AddParagraph(Resources.DocumentationUploadFloderFileFilterProperty);
                step.Items.Add(new Paragraph(new ExpressionText(this.FileFilterCondition, false)));
            }
        }
    }
}
