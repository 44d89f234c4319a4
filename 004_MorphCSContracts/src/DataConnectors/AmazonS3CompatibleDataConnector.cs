/*
 * Holds the connection settings for an S3-style storage endpoint: access keys, an optional session
 * token, the endpoint URL, region handling, a default partition, request flags and proxy details.
 * Read fills the properties from an XML element and Save writes them back, and both call the base
 * class first. Clone copies the same settings into a new instance. AuthVersion condenses the
 * credential and endpoint settings into one hash, and GenerateDocumentationOverride lists the
 * non-secret settings in a two-column table. The AutoDetectRegion and UseProxy flags control
 * whether region and proxy values are read, saved, cloned, hashed or documented, so each flag has
 * to be set before its dependent fields.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using System.Xml.Linq;

using static Morph.CSContracts.Util.XmlUtil;

namespace Morph.CSContracts.DataConnectors
{
    /// <remarks>
    /// <para>
    /// This class is dumb enough to make minimal use of functions declared in <see cref="ContractsUtil"/>. Where do we
    /// have to get this boilerplate code from?
    /// </para>
    /// </remarks>
    [DisplayName("Amazon S3 Compatible")]
    [DataConnectorClass(ClassName, "Amazon S3 Compatible connector", "", true)]
    [SystemAttribute(KnownSystem.AwsS3Compatible)]
    public class AmazonS3CompatibleDataConnector : DataConnectorBase, IRequiresPartition, IHasDefaultPartition, IHasAuthVersion
    {
        #region constants
        /// <summary>
        /// This is the same text as the ClassName declared by AmazonS3DataConnector, and it is what
        /// the DataConnectorClass attribute above receives.
        /// </summary>
        public const string ClassName = "Amazon S3";
        #endregion

        #region member variables

        /// <summary>
        /// Save writes the key id only when it is non-empty. The secret goes through the
        /// protected-attribute helpers, with Cs.g17 as an extra argument.
        /// </summary>
        private string m_AccessKeyId = string.Empty;
        private string m_SecretAccessKey = string.Empty;

        private bool m_RequesterPays;
        private bool m_ForcePathStyleUrls;
        /// <summary>
        /// The token is read, saved and cloned whatever UseSessionToken holds, but it only affects
        /// AuthVersion while UseSessionToken is true.
        /// </summary>
        private string m_SessionToken = string.Empty;
        private bool m_UseSessionToken;

        /// <summary>
        /// This field is nullable. Save and the documentation table both skip it when it is null or
        /// empty.
        /// </summary>
        private string? m_DefaultPartition;
        /// <summary>
        /// This defaults to true, and Read also passes true as the value for a missing attribute.
        /// </summary>
        private bool m_DeleteIncompleteMultipartUploads = true;

        private string m_ServiceUrl = string.Empty;
        /// <summary>
        /// While this is true, Region is not read from XML, saved, cloned, hashed or documented, so
        /// Region keeps whatever it held before.
        /// </summary>
        private bool m_AutoDetectRegion = true;
        private string m_Region = string.Empty;

        private bool m_UseProxy;
        private string m_ProxyHost = string.Empty;
        /// <summary>
        /// On a fresh instance this initial value is what Read passes to the integer lookup for the
        /// port attribute. It is also the value kept when UseProxy is false, since proxy fields are
        /// then not read at all.
        /// </summary>
        private int m_ProxyPort = 1234;
        private string m_ProxyLogin = string.Empty;
        private string m_ProxyPassword = string.Empty;

        #endregion


        public AmazonS3CompatibleDataConnector()
            : base()
        {
        }

        #region properties

        public string AccessKeyId
        {
            get
            {
                return m_AccessKeyId;
            }
            set
            {
                m_AccessKeyId = value;
            }
        }


        public string SecretAccessKey
        {
            get
            {
                return m_SecretAccessKey;
            }
            set
            {
                m_SecretAccessKey = value;
            }
        }

        public bool RequesterPays
        {
            get
            {
                return m_RequesterPays;
            }
            set
            {
                m_RequesterPays = value;
            }
        }

        public bool ForcePathStyleUrls
        {
            get
            {
                return m_ForcePathStyleUrls;
            }
            set
            {
                m_ForcePathStyleUrls = value;
            }
        }


        public string SessionToken
        {
            get
            {
                return m_SessionToken;
            }
            set
            {
                m_SessionToken = value;
            }
        }

        public bool UseSessionToken
        {
            get
            {
                return m_UseSessionToken;
            }
            set
            {
                m_UseSessionToken = value;
            }
        }


        public string? DefaultPartition
        {
            get
            {
                return m_DefaultPartition;
            }
            set
            {
                m_DefaultPartition = value;
            }
        }

        public bool DeleteIncompleteMultipartUploads
        {
            get
            {
                return m_DeleteIncompleteMultipartUploads;
            }
            set
            {
                m_DeleteIncompleteMultipartUploads = value;
            }
        }


        /// <summary>
        /// This property is virtual so that AmazonS3DataConnector can pin it to an empty string.
        /// Save, Clone, AuthVersion and the documentation all go through the property, so an
        /// override changes what each of them sees.
        /// </summary>
        public virtual string ServiceUrl
        {
            get
            {
                return m_ServiceUrl;
            }
            set
            {
                m_ServiceUrl = value;
            }
        }

        public bool AutoDetectRegion
        {
            get
            {
                return m_AutoDetectRegion;
            }
            set
            {
                m_AutoDetectRegion = value;
            }
        }

        public string Region
        {
            get
            {
                return m_Region;
            }
            set
            {
                m_Region = value;
            }
        }


        public bool UseProxy
        {
            get
            {
                return m_UseProxy;
            }
            set
            {
                m_UseProxy = value;
            }
        }


        public string ProxyHost
        {
            get
            {
                return m_ProxyHost;
            }
            set
            {
                m_ProxyHost = value;
            }
        }

        public int ProxyPort
        {
            get
            {
                return m_ProxyPort;
            }
            set
            {
                m_ProxyPort = value;
            }
        }

        public string ProxyLogin
        {
            get
            {
                return m_ProxyLogin;
            }
            set
            {
                m_ProxyLogin = value;
            }
        }

        public string ProxyPassword
        {
            get
            {
                return m_ProxyPassword;
            }
            set
            {
                m_ProxyPassword = value;
            }
        }

        #endregion


        #region IHasAuthVersion

        /// <summary>
        /// Settings that are switched off contribute a fixed Cs constant instead of their field, so
        /// editing an inactive value leaves the hash alone. For example, with UseSessionToken
        /// false, changing SessionToken from "a" to "b" gives the same AuthVersion. Turning
        /// UseSessionToken on makes the token part of the hash.
        /// </summary>
        public string AuthVersion => DataConnectorHelpers.ComputeAuthHash(AccessKeyId, SecretAccessKey, AutoDetectRegion ? Cs.g1Au : Region, ServiceUrl, UseSessionToken ? SessionToken : Cs.g6m_, UseProxy ? ProxyLogin : Cs.g3, UseProxy ? ProxyPassword : Cs.g3);

        #endregion



        #region read/write

        /// <remarks>
        /// <para>We are using direct <b>strings</b> for node/attribute names on purpose, to prevent their accidental
        /// change without taking into account consequences.</para>
        /// </remarks>
        public override void Read(XElement data)
        {
            // The base class loads its shared attributes first, and the S3-specific attributes are
            // then layered onto the same element.
            base.Read(data);

            AccessKeyId = GetXAttributeValue(data, Cs.g22, true, false);
            SecretAccessKey = GetProtectedXAttributeValue(data, Cs.g20, Cs.g17);

            DeleteIncompleteMultipartUploads = GetXAttributeBoolValue(data, Cs.g13, true);
            // This flag must be read before the region block below, because that block tests it.
            AutoDetectRegion = GetXAttributeBoolValue(data, Cs.g23, true);
            ServiceUrl = GetXAttributeValue(data, Cs.g14, true, false);

            RequesterPays = GetXAttributeBoolValue(data, Cs.g8, false);
            ForcePathStyleUrls = GetXAttributeBoolValue(data, Cs.g9, false);
            UseSessionToken = GetXAttributeBoolValue(data, Cs.g12, false);
            // The token is loaded even when UseSessionToken is false, so a saved token survives
            // being switched off and on again.
            SessionToken = GetProtectedXAttributeValue(data, Cs.g10, Cs.g6m_);

            DefaultPartition = GetXAttributeValue(data, Cs.g11, true, false);

            #region region

            // When auto-detection is on, any region attribute in the element is ignored and Region
            // keeps its previous value.
            if (!AutoDetectRegion)
            {
                Region = GetXAttributeValue(data, Cs.g7, true, false);
            }

            #endregion

            #region proxy

            // UseProxy is read before the block that depends on it. When it is false, host, port,
            // login and password keep their current values instead of being cleared.
            UseProxy = GetXAttributeBoolValue(data, Cs.g2, false);
            if (UseProxy)
            {
                ProxyHost = GetXAttributeValue(data, Cs.g1, true, false);
                ProxyPort = GetXAttributeIntValue(data, Cs.g3, ProxyPort);
                ProxyLogin = GetXAttributeValue(data, Cs.g6, true, false);
                ProxyPassword = GetProtectedXAttributeValue(data, Cs.g4, Cs.g5);
            }

            #endregion
        }

        public override XElement Save(string name)
        {
            // The base class creates the element and adds its shared attributes, and this method
            // appends the S3 attributes to it.
            XElement element = base.Save(name);

            AddStringAttributeIfNotEmpty(element, Cs.g22, AccessKeyId);
            AddProtectedAttribute(element, Cs.g20, SecretAccessKey, Cs.g17);

            // Unlike AccessKeyId, the service URL attribute is always written, even when it is
            // empty. For AmazonS3DataConnector, whose ServiceUrl always returns an empty string,
            // that means an empty attribute.
            element.Add(CreateAttribute(Cs.g14, ServiceUrl));

            if (!string.IsNullOrEmpty(DefaultPartition))
            {
                element.Add(CreateAttribute(Cs.g11, DefaultPartition));
            }

            element.Add(CreateAttribute(Cs.g13, DeleteIncompleteMultipartUploads),
                                                        CreateAttribute(Cs.g23, AutoDetectRegion),
                                                        CreateAttribute(Cs.g8, RequesterPays),
                                                        CreateAttribute(Cs.g9, ForcePathStyleUrls));

            element.Add(CreateAttribute(Cs.g12, UseSessionToken));
            // The token is saved regardless of UseSessionToken, which matches Read loading it
            // unconditionally.
            AddProtectedAttribute(element, Cs.g10, SessionToken, Cs.g6m_);

            #region region

            // The region is written only when it is set manually and is non-empty.
            if (!AutoDetectRegion)
            {
                AddStringAttributeIfNotEmpty(element, Cs.g7, Region);
            }

            #endregion

            #region proxy

            // UseProxy is always written so that Read can decide whether to look for the proxy
            // attributes. Those attributes are written only when the flag is true.
            element.Add(CreateAttribute(Cs.g2, UseProxy));
            if (UseProxy)
            {
                element.Add(CreateAttribute(Cs.g1, ProxyHost), CreateAttribute(Cs.g3, ProxyPort));
                AddStringAttributeIfNotEmpty(element, Cs.g6, ProxyLogin);
                AddProtectedAttribute(element, Cs.g4, ProxyPassword, Cs.g5);
            }

            #endregion

            return element;
        }

        public override DataConnectorBase Clone()
        {
            // base.Clone creates an instance of this type carrying the base-class state, and
            // CloneAmazonS3 then copies the S3 fields onto it.
            AmazonS3CompatibleDataConnector resultBase = base.Clone<AmazonS3CompatibleDataConnector>();
            return CloneAmazonS3(resultBase);
        }

        /// <summary>
        /// The generic form with a new() constraint lets derived connectors, such as
        /// AmazonS3DataConnector, copy these fields into an instance of their own type. It fills in
        /// and returns the object it was given.
        /// </summary>
        protected T CloneAmazonS3<T>(T dataConnector) where T : AmazonS3CompatibleDataConnector, new()
        {
            dataConnector.AccessKeyId = AccessKeyId;
            dataConnector.SecretAccessKey = SecretAccessKey;

            dataConnector.DeleteIncompleteMultipartUploads = DeleteIncompleteMultipartUploads;
            // This assignment goes through the virtual property, so an override like the one in
            // AmazonS3DataConnector can discard the value.
            dataConnector.ServiceUrl = ServiceUrl;
            dataConnector.AutoDetectRegion = AutoDetectRegion;

            // With auto-detection on, Region is not copied, so the clone keeps its own empty
            // default.
            if (!AutoDetectRegion)
            {
                dataConnector.Region = Region;
            }
            dataConnector.RequesterPays = RequesterPays;
            dataConnector.ForcePathStyleUrls = ForcePathStyleUrls;

            dataConnector.UseSessionToken = UseSessionToken;
            dataConnector.SessionToken = SessionToken;

            dataConnector.UseProxy = UseProxy;
            dataConnector.ProxyHost = ProxyHost;
            dataConnector.ProxyPort = ProxyPort;
            dataConnector.ProxyLogin = ProxyLogin;
            dataConnector.ProxyPassword = ProxyPassword;

            dataConnector.DefaultPartition = DefaultPartition;

            return dataConnector;
        }

        #endregion


        /// <remarks>
        /// <para>That is how properties of this data connector instance are documented.</para>
        /// </remarks>
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            // The table has two columns and is attached to the subsection before its rows are
            // added.
            Documentation.Table configurationTable = new(2);

            subsection.Items.Add(configurationTable);

            // The first row is a fixed pair of Cs constants rather than instance data.
            configurationTable.AddRow(Cs.g18, Cs.g15);

            // Among the credentials only the key id is shown. The secret key, session token and
            // proxy password never appear in the table.
            configurationTable.AddRow(Cs.g19, AccessKeyId);

            configurationTable.AddRow(Cs.g21, ContractsUtil.BoolToYesNo(DeleteIncompleteMultipartUploads));
            configurationTable.AddRow(Cs.g24, ContractsUtil.BoolToYesNo(AutoDetectRegion));
            // The region row appears only when the region is set manually.
            if (!AutoDetectRegion)
            {
                configurationTable.AddRow(Cs.g7, Region);
            }

            if (!string.IsNullOrEmpty(ServiceUrl))
            {
                configurationTable.AddRow(Cs.g25, ServiceUrl);
            }

            if (!string.IsNullOrEmpty(DefaultPartition))
            {
                configurationTable.AddRow(Cs.g26, DefaultPartition);
            }

            configurationTable.AddRow(Cs.g27, ContractsUtil.BoolToYesNo(RequesterPays));
            configurationTable.AddRow(Cs.g28, ContractsUtil.BoolToYesNo(ForcePathStyleUrls));

            configurationTable.AddRow(Cs.g29, ContractsUtil.BoolToYesNo(UseSessionToken));

            configurationTable.AddRow(Cs.g30, ContractsUtil.BoolToYesNo(UseProxy));
            // Proxy host and port are listed only when the proxy is enabled, and the login is
            // listed only if it is also non-empty.
            if (UseProxy)
            {
                configurationTable.AddRow(Cs.g31, ProxyHost);
                configurationTable.AddRow(Cs.g32, ProxyPort.ToString());
                if (!string.IsNullOrEmpty(ProxyLogin))
                {
                    configurationTable.AddRow(Cs.g33, ProxyLogin);
                }
            }
        }
    }
}
