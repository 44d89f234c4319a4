/*
 * Holds the settings and OAuth 2 state for a Qlik Cloud connector: tenant URL, client credentials,
 * redirect URI, session token, an authorized flag and the last access date. OAuth2Configuration
 * turns the tenant URL and client settings into the endpoints, PKCE choice and scopes an OAuth 2
 * flow needs. GetSessionToken and SaveSessionTokenAsync hand token lookup and persistence to
 * OAuth2SessionTokenHelper, using the connector's mutable-state flags. Read, Save and Clone move
 * settings and token through XML attributes and a child element. The throttle and four name/ID
 * caches are never saved or cloned.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Represents Qlik Cloud data connector
    /// </summary>
    [DisplayName("Qlik Cloud")]
    [DataConnectorClass("Qlik Cloud", "Qlik Cloud connector", "", true)]
    [SystemAttribute(KnownSystem.QlikCloud)]
    public class QlikCloudDataConnector : DataConnectorBase, IOAuth2DataConnector
    {
        /// <summary>
        /// Class name
        /// </summary>
        public const string ClassName = "Qlik Cloud";
        
        /// <summary>
        /// TordaNix's client ID for Qlik Cloud
        /// </summary>
        public const string TordaNixClientId= "<QLIK_CLOUD_CLIENT_ID>";
        
        /// <summary>
        /// TordaNix's client secret for Qlik Cloud
        /// </summary>
        public const string TordaNixClientSecret = "<QLIK_CLOUD_CLIENT_SECRET>";
        
        /// <summary>
        /// TordaNix's redirect URI for Qlik Cloud
        /// </summary>
        public static readonly string TordaNixRedirectURI = Constants.CallbackUriPrefix +
                                                                 NetworkUtil.GetAvailableLoopbackHostname() +
                                                                 Constants.CallbackUriSuffix;
        
        public const int RateLimit = 10;
        public const int RateLimitingPeriod = 1000;

        private string tenantUrl;
        
        private readonly Lazy<IThrottle> throttle = new Lazy<IThrottle>(() => new SimpleThrottle());
        
        /// <summary>
        /// Each direction has its own cache instance, so filling the name-to-ID cache does not fill
        /// the ID-to-name one. Read does not clear these caches and Clone does not copy them.
        /// </summary>
        private readonly SimpleCache<string> appNameToIdCache = new SimpleCache<string>();
        private readonly SimpleCache<string> appIdToNameCache = new SimpleCache<string>();
        private readonly SimpleCache<string> spaceNameToIdCache = new SimpleCache<string>();
        private readonly SimpleCache<string> spaceIdToNameCache = new SimpleCache<string>();
        
        private static readonly Regex tenantDomainMatcher = new Regex("^(?:https?://)?(?<Domain>[^/]+)$",
            RegexOptions.Singleline);
        
        /// <summary>
        /// Defaults to the built-in client ID and secret, so IsDefaultClientId is true until Read
        /// or a setter replaces them.
        /// </summary>
        private string clientId = TordaNixClientId;
        private string clientSecret = TordaNixClientSecret;
        /// <summary>
        /// Built the same way as the static default redirect URI but evaluated per instance, so
        /// each new connector asks NetworkUtil for a loopback hostname again.
        /// </summary>
        private string redirectURI = $"{Constants.CallbackUriPrefix}{NetworkUtil.GetAvailableLoopbackHostname()}{Constants.CallbackUriSuffix}";
        
        /// <summary>
        /// Starts as no token, not authorized and no access date. Read, SaveSessionTokenAsync or
        /// the setters fill these in later.
        /// </summary>
        private OAuth2SessionToken oAuth2Session = default;
        private bool wasAuthorized = default;
        private DateTime? accessDate = default;

        /// <inheritdoc />
        public QlikCloudDataConnector()
        {
            // The session token is kept in mutable state. GetSessionToken passes both
            // IsMutableStateAvailable and UseMutableState to the helper, and Read switches
            // UseMutableState on again after base.Read.
            this.UseMutableState = true;
            this.DontDetachMutableState = true;
        }

        /// <summary>
        /// DataConnector request throttle.
        /// </summary>
        public Lazy<IThrottle> Throttle => throttle;

        /// <summary>
        /// Cache for App name to ID
        /// </summary>
        public SimpleCache<string> AppNameToIdCache => appNameToIdCache;
        
        /// <summary>
        /// Cache for App ID to name
        /// </summary>
        public SimpleCache<string> AppIdToNameCache => appIdToNameCache;
        
        /// <summary>
        /// Cache for Space name to ID
        /// </summary>
        public SimpleCache<string> SpaceNameToIdCache => spaceNameToIdCache;
        
        /// <summary>
        /// Cache for Space ID to name
        /// </summary>
        public SimpleCache<string> SpaceIdToNameCache => spaceIdToNameCache;

        /// <summary>
        /// The URL of the Qlik SaaS tenant
        /// </summary>
        public string TenantUrl
        {
            get => tenantUrl;
            set => tenantUrl = value;
        }
        
        /// <summary>
        /// Indicates if the connector uses OAuth2
        /// </summary>
        public bool IsOAuth2AuthType => true;
        /// <summary>
        /// The OAuth 2 client ID
        /// </summary>
        public string ClientId
        {
            get => clientId;
            set => clientId = value;
        }
        
        /// <summary>
        /// The OAuth 2 client secret
        /// </summary>
        public string ClientSecret
        {
            get => clientSecret;
            set => clientSecret = value;
        }
        
        /// <summary>
        /// The OAuth 2 callback URL
        /// </summary>
        public string RedirectURI
        {
            get => redirectURI;
            set => redirectURI = value;
        }
        
        /// <summary>
        /// The OAuth 2 session token
        /// </summary>
        public OAuth2SessionToken OAuth2Session
        {
            get => oAuth2Session;
            set => oAuth2Session = value;
        }
        
        /// <summary>
        /// Indicates if the connector was authorized
        /// </summary>
        public bool WasAuthorized
        {
            get => wasAuthorized;
            set => wasAuthorized = value;
        }

        /// <summary>
        /// Date of last access
        /// </summary>
        public DateTime? AccessDate
        {
            get => accessDate;
            set => accessDate = value;
        }

        /// <summary>
        /// Returns OAuth2 configuration
        /// </summary>
        public OAuth2Configuration OAuth2Configuration => new OAuth2Configuration
        {
            AuthorizationUrl = TenantUrl + Constants.OAuth2UriSufficies.PortalAuthorizationUrlSuffix,
            TokenUrl = TenantUrl + Constants.OAuth2UriSufficies.PortalTokenUrlSuffix,
            ClientId = ClientId,
            ClientSecret = ClientSecret,
            DontUsePkce = false,
            RedirectUri = this.RedirectURI,
            Scopes =
            {
                Constants.OAuth2ScopeNames.OffLine,
                Constants.OAuth2ScopeNames.User
            }
        };

        /// <summary>
        /// Checks if the client ID is the default TordaNix's client ID
        /// </summary>
        public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(ClientId, TordaNixClientId);

        /// <inheritdoc/>
        public Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token)
        {
            // The helper chooses between the stored OAuth2Session and whatever it finds in mutable
            // state; allowCache and the cancellation token are passed straight through.
            return OAuth2SessionTokenHelper.GetMostRecentSessionToken(
                this,
                IsMutableStateAvailable,
                UseMutableState,
                allowCache,
                OAuth2Session,
                token);
        }

        /// <inheritdoc/>
        public void SaveSessionToken(OAuth2SessionToken token)
        {
            // Blocks the calling thread until the async save finishes, with no cancellation.
            // GetResult rethrows the save's exception itself rather than wrapping it.
            SaveSessionTokenAsync(token, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public Task SaveSessionTokenAsync(OAuth2SessionToken token, CancellationToken cancellationToken)
        {
            // The in-memory token is replaced before persistence starts, so it holds the new token
            // even if the helper's save later fails or is cancelled.
            OAuth2Session = token;
            return OAuth2SessionTokenHelper.SaveOAuth2SessionStateAsync(this, token, cancellationToken);
        }

        /// <inheritdoc/>
        public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
        {
            // Returns a fresh configuration with no settings applied here; endpoints and
            // credentials come from OAuth2Configuration instead.
            return new OAuth2ClientConfiguration();
        }
        
        /// <summary>
        /// Conforms tenant URI
        /// </summary>
        /// <returns></returns>
        public static string ConformTenantUri(string input)
        {
            // Null, empty or whitespace-only input is returned unchanged.
            if (string.IsNullOrWhiteSpace(input))
                return input;

            var match = tenantDomainMatcher.Match(input);
            if (match.Groups["Domain"].Success)
                return Constants.HttpsPrefix + match.Groups["Domain"].Value;

            return input;
        }

        /// <inheritdoc />
        public override void Read(XElement data)
        {
            base.Read(data);
            // Set again after base.Read, so mutable state is switched on after reading whatever
            // base.Read left behind.
            this.UseMutableState = true;
            this.TenantUrl = XmlUtil.GetXAttributeValue(data, XConstants.QlikCloudTenantAttrName, true, false);
            this.ClientId = XmlUtil.GetXAttributeValue(data, XConstants.QlikCloudClientIdAttrName, true, false);
            this.ClientSecret = data.XReadStringAttr(XConstants.QlikCloudClientSecretAttrName);
            this.RedirectURI = XmlUtil.GetXAttributeValue(data, XConstants.QlikCloudRedirectUriAttrName, true, false);
            
            // A missing WasAuthorized attribute reads as false.
            this.WasAuthorized = XmlUtil.GetXAttributeBoolValue(data, XConstants.QlikCloudWasAuthorizedAttrName,
                defaultValue: false);
            this.AccessDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, XConstants.QlikCloudAccessDateAttrName);
            // The token is replaced only when the child element exists; otherwise the connector
            // keeps whatever token it already held. The constant is named like an attribute but is
            // used as an element name, the same way Save uses it.
            if (data.Element(XConstants.QlikCloudOAuth2SessionAttrName) != null)
            {
                this.OAuth2Session = new OAuth2SessionToken();
                this.OAuth2Session.Read(data.Element(XConstants.QlikCloudOAuth2SessionAttrName));
            }
        }

        /// <inheritdoc />
        public override XElement Save(string name)
        {
            XElement xml = base.Save(name);
            
            // Client ID, tenant and redirect URI are written only when non-empty, whereas
            // WasAuthorized is always written.
            xml.AddStringAttributeIfNotEmpty(XConstants.QlikCloudClientIdAttrName, this.ClientId, false);
            xml.AddStringAttributeIfNotEmpty(XConstants.QlikCloudTenantAttrName, this.TenantUrl, false);
            xml.AddStringAttributeIfNotEmpty(XConstants.QlikCloudRedirectUriAttrName, this.RedirectURI, false);
            xml.XWriteStringAttr(XConstants.QlikCloudClientSecretAttrName, this.ClientSecret);
            
            xml.Add(XmlUtil.CreateAttribute(XConstants.QlikCloudWasAuthorizedAttrName, this.WasAuthorized));
            // Access date and session are each written only when present; the session goes out as
            // a child element that Read looks for under the same name.
            if (this.AccessDate.HasValue)
            {
                xml.AddDateAttribute(XConstants.QlikCloudAccessDateAttrName, this.AccessDate.Value);
            }
            if (this.OAuth2Session != null)
            {
                xml.Add(this.OAuth2Session.Save(XConstants.QlikCloudOAuth2SessionAttrName));
            }
            
            return xml;
        }

        /// <inheritdoc />
        public override DataConnectorBase Clone()
        {
            var clonedConnector = base.Clone<QlikCloudDataConnector>();
            clonedConnector.TenantUrl = this.TenantUrl;
            clonedConnector.ClientId = this.ClientId;
            clonedConnector.ClientSecret = this.ClientSecret;
            clonedConnector.RedirectURI = this.RedirectURI;
            // The token is cloned rather than shared, so the two connectors hold separate token
            // objects. The throttle and caches are not copied here.
            clonedConnector.OAuth2Session = this.OAuth2Session?.Clone();
            clonedConnector.WasAuthorized = this.WasAuthorized;
            clonedConnector.AccessDate = this.AccessDate;

            return clonedConnector;
        }
        
        /// <inheritdoc />
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            // Documents the tenant, the client ID and whether the built-in client ID is in use.
            // The secret and token stay out of the table.
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            // table header
            table.AddRow(new[] { "Attribute", "Value" });

            // table values
            table.AddRow(new[] { "Tenant URL", this.TenantUrl });
            table.AddRow(new[] { "Client ID", this.ClientId });
            // Compares with exact, case-sensitive ==, unlike the case-insensitive comparison in
            // IsDefaultClientId.
            table.AddRow(new[] { "Using standard client integration?", this.ClientId == TordaNixClientId ? "Yes" : "No" });
        }
    }
}
