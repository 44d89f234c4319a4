using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

using static Morph.CSContracts.Util.XmlUtil;

namespace Morph.CSContracts.DataConnectors
{
    /// <remarks>
    /// <para>
    /// This class is dumb enough to make minimal use of functions declared in <see cref="ContractsUtil"/>. Where do we
    /// have to get this boilerplate code from?
    /// </para>
    /// </remarks>
    [DisplayName("Amazon S3")]
    [DataConnectorClass(AmazonS3DataConnector.ClassName, "Amazon S3 connector", "", true)]
    [SystemAttribute(KnownSystem.AwsS3)]
    public class AmazonS3DataConnector : AmazonS3CompatibleDataConnector
    {
        /// <summary>
        /// Holds the same text as AmazonS3CompatibleDataConnector.ClassName.
        /// </summary>
        public const string ClassName = "Amazon S3";


        public AmazonS3DataConnector()
            : base()
        {
        }


        /// <summary>
        /// Explicitly disallows setting ServiceUrl property
        /// </summary>
        public override string ServiceUrl
        {
            // Always empty. The base class's Read, CloneAmazonS3, AuthVersion and documentation
            // code therefore never see a service URL on this type. The documentation row for it is
            // always skipped, and Save always writes an empty value.
            get
            {
                return string.Empty;
            }
            // Discards the value, so the base class assigning ServiceUrl from XML or from the
            // cloned source has no effect.
            set
            {
            }
        }


        /// <remarks>
        /// <para>
        /// This very senselessly looking mess is to make sure that <see cref="System.ICloneable.Clone"/> returns an object of the same type ("-compatible" data connector in our case) it is called upon, but with the base
        /// properties initialized.
        /// </para>
        ///
        /// <para>
        /// Yes... unless you inherit from the class, and do not override the base method again, that is.
        /// </para>
        /// </remarks>
        public override DataConnectorBase Clone()
        {
            // Creates the clone as this exact type. base.Clone() would return an
            // AmazonS3CompatibleDataConnector instead.
            AmazonS3DataConnector resultBase = base.Clone<AmazonS3DataConnector>();
            return base.CloneAmazonS3<AmazonS3DataConnector>(resultBase);
        }
    }
}
