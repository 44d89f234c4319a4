namespace Morph.CSContracts.Commands
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Documentation;
    using Actions;
    using DataConnectors;
    using Errors;
    using Parameters;

    /// <summary>
    /// This class represents Amazon command base.
    /// </summary>
    public abstract class AmazonS3CommandBase : AmazonCommandBase
    {
        /// <summary>
        /// The bucket text is used only when UseDefaultBucket is false; otherwise validation and
        /// documentation ignore it.
        /// </summary>
        TypifiedText bucket = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// New commands use the default bucket, but Read treats a missing attribute as false.
        /// </summary>
        bool useDefaultBucket = true;

        /// <summary>Initializes a new instance of the
        /// <see cref="AmazonS3CommandBase"/> class.</summary>
        public AmazonS3CommandBase(AmazonCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Bucket name.
        /// </summary>
        /// <remarks>The bucket name is unique within the Amazon S3
        /// compatible repository.</remarks>
        public TypifiedText Bucket
        {
            get { return bucket; }
            set { bucket = value; }
        }

        /// <summary>True if using the default bucket name as configrured and
        /// relevant Data Connector.</summary>
        public bool UseDefaultBucket
        {
            get { return useDefaultBucket; }
            set { useDefaultBucket = value; }
        }

        /// <summary>True if command supports RequesterPaysOption.</summary>
        public virtual bool SupportsRequesterPaysOption => true;

        /// <summary>Collects the column names used in properties of the command.
        /// </summary>
        /// <param name="refColumnNames">List of column names.</param>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.Bucket.CollectColumnNames(refColumnNames);
        }

        /// <summary>Collects the parameter names used in properties of the
        /// command.</summary>
        /// <param name="refParameterNames">List of parameter names.</param>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            // The base parameters come first, then any parameters referenced by the bucket text.
            base.CollectParameterNames(refParameterNames);
            this.Bucket.CollectParameterNames(refParameterNames);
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
            // An explicit bucket is validated only when the default is off, so a blank Bucket
            // passes while UseDefaultBucket is true.
            if (!this.UseDefaultBucket)
            {
                this.Bucket.ValidateProperties(
                    res,
                    Resources.PropertyDisplayStringBucketName,
                    true,
                    parameters,
                    this.FirstInput);
            }
        }

        /// <summary>Reads the command's properties from the specified XML
        /// element.</summary>
        /// <param name="data">XML element.</param>
        public override void Read(XElement data)
        {
            base.Read(data);
            this.Bucket.Read(data.Element(Resources.ElementBucket));
            // A missing attribute reads as false, so a loaded element without it uses the explicit
            // Bucket, unlike a newly created command.
            this.UseDefaultBucket = Util.XmlUtil.GetXAttributeBoolValue(
                data,
                Resources.AttributeUseDefaultBucket,
                false);
        }

        /// <summary>Saves the command's properties as an XML element.</summary>
        /// <param name="name">Name to use for the XML element.</param>
        /// <returns>XML element containing the command's properties.</returns>
        public override XElement Save(string name)
        {
            var res = base.Save(name);
            // The bucket element and flag attribute are appended after whatever the base already
            // put in the element.
            res.Add(
                this.Bucket.Save(Resources.ElementBucket),
                Util.XmlUtil.CreateAttribute(Resources.AttributeUseDefaultBucket, this.UseDefaultBucket));
            return res;
        }

        /// <summary>Copies the properties of this command to the specified
        /// command.</summary>
        /// <param name="command">Command receiving the properties.</param>
        protected void CloneTo(AmazonS3CommandBase command)
        {
            // The base copy runs first. The bucket is then cloned so the source and the copy never
            // share one TypifiedText.
            base.CloneTo(command);
            command.Bucket = this.Bucket.Clone();
            command.UseDefaultBucket = this.UseDefaultBucket;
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
            // The conditional operator binds looser than +, so the prefix, bucket text and ending
            // all belong to the explicit-bucket branch. The default branch is the single
            // default-name message.
            var bucket = this.UseDefaultBucket ?
                Resources.ConfiguredBucketDefaultNameMessage :
                Resources.ConfiguredBucketMessage + this.Bucket.ToString(
                    Resources.QuoteStringForToDatabaseTable,
                    Resources.GenericTable,
                    false,
                    string.Empty)
                + Resources.ConfiguredBucketMessageEnding;
            // The bucket sentence is passed in so it is placed inside the connector's
            // documentation in the step description.
            DataConnectorDefinition.GenerateDocumentation<Morph.CSContracts.DataConnectors.AmazonS3CompatibleDataConnector>(
                step.Description,
                proj,
                sharedDataConnectors,
                this.Action.Module.Parameters,
                Resources.DocumentationAmazonConnection,
                bucket);
        }
    }
}
