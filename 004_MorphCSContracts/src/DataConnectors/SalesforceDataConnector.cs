/*
 * Holds the settings and OAuth2 session state for connecting to Salesforce: client credentials,
 * environment, instance URL, authorization flags and the current session token. The authorization,
 * token, revoke and introspect endpoints are all built from one base URL. That URL is either an
 * internally set override or the production or sandbox login host, chosen by Environment. Reading
 * and saving session tokens go through OAuth2SessionTokenHelper, while this object keeps the
 * latest token in OAuth2Session, and ClearAuthorization resets that state. Read and Save map the
 * settings to XML attributes and a child element, storing the client ID and secret under the
 * Username and Password names.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.DataConnectors
{
    [DisplayName("Salesforce")]
    [DataConnectorClass(ClassName, "Salesforce connector")]
    [SystemAttribute(KnownSystem.Salesforce)]
    public partial class SalesforceDataConnector : DataConnectorBase, IOAuth2DataConnector
    {
        /// <summary>
        /// Name passed to the DataConnectorClass attribute above to identify this connector class.
        /// </summary>
        public const string ClassName = "Salesforce";
        /// <summary>
        /// CLI for Java default client ID
        /// </summary>
        public const string DefaultConsumerKey = "YOUR_SALESFORCE_CONSUMER_KEY";

        /// <summary>
        /// CLI for Java default secret key
        /// </summary>
        public const string DefaultConsumerSecret = "YOUR_SALESFORCE_CONSUMER_SECRET";

        private string _instanceUri;
        private OAuth2SessionToken _oAuth2Session;
        private bool _wasAuthorized;
        private EnvironmentType environment;
        private DateTime? _accessDate;

        /// <summary>
        /// Set and read only through the internal accessors below; when it is not null, it replaces
        /// the environment-based login host in GetBaseURL.
        /// </summary>
        private string globalInstanceURLHACK;

        /// <summary>
        /// Created on the first access to Value, once per connector instance, as a rate limit named
        /// Salesforce using RateLimitValues.Salesforce.
        /// </summary>
        private readonly Lazy<IThrottle> _throttle = new Lazy<IThrottle>(() => Throttling.CreateRateLimit("Salesforce", RateLimitValues.Salesforce));

        /// <summary>
        /// Starts equal to DefaultConsumerKey, so a new connector reports IsDefaultClientId as true
        /// until another ID is set or read.
        /// </summary>
        private string _clientId = "YOUR_SALESFORCE_CONSUMER_KEY";
        private string _clientSecret = "YOUR_SALESFORCE_CONSUMER_SECRET";
        /// <summary>
        /// Both mutable-state flags are switched on here; Read and Clone set UseMutableState again.
        /// </summary>
        public SalesforceDataConnector()
        {
            UseMutableState = true;
            DontDetachMutableState = true;
        }

        public bool IsOAuth2AuthType => true;

        public string ClientId { get { return _clientId; } set => _clientId = value; }
        public string ClientSecret { get { return _clientSecret; } set => _clientSecret = value; }
        public string InstanceURI { get => _instanceUri; set => _instanceUri = value; }
        public OAuth2SessionToken OAuth2Session { get => _oAuth2Session; set => _oAuth2Session = value; }
        public bool WasAuthorized { get => _wasAuthorized; set => _wasAuthorized = value; }
        public EnvironmentType Environment { get => environment; set => environment = value; }
        public DateTime? AccessDate { get => _accessDate; set => _accessDate = value; }
        internal string GetGlobalInstanceURLHACK() => globalInstanceURLHACK;
        internal void SetGlobalInstanceURLHACK(string value) => globalInstanceURLHACK = value;
        /// <summary>
        /// The override wins when it is non-null. Otherwise Sandbox selects the test login host,
        /// and every other Environment value selects the production login host.
        /// </summary>
        private string GetBaseURL()
        {
            string url = GetGlobalInstanceURLHACK();
            if (url == null)
            {
                if (Environment == EnvironmentType.Sandbox)
                {
                    url = "https://test.salesforce.com";
                }
                else
                {
                    url = "https://login.salesforce.com";
                }
            }

            return url;
        }
        /// <summary>
        /// Builds a new configuration on each read. For a Sandbox connector with no override,
        /// TokenUrl becomes the test host followed by /services/oauth2/token. PKCE stays on, the
        /// redirect goes to localhost, and the refresh_token and chatter_api scopes are requested.
        /// </summary>
        public OAuth2Configuration OAuth2Configuration
        {
            get
            {
                // https://test.salesforce.com
                // https://login.salesforce.com

                return new OAuth2Configuration
                {
                    AuthorizationUrl = GetBaseURL() + $"/services/oauth2/authorize",
                    TokenUrl = GetBaseURL() + $"/services/oauth2/token",
                    ClientId = ClientId,
                    ClientSecret = ClientSecret,
                    DontUsePkce = false,
                    RedirectUri = "http://localhost",
                    Scopes = { "refresh_token", "chatter_api" }
                };
            }
        }
        /// <summary>
        /// Recomputed from the base URL on every read, like IntrospectUrl, so a change to
        /// Environment takes effect immediately.
        /// </summary>
        public string RevokeUrl { get => $"{GetBaseURL()}/services/oauth2/revoke"; }

        public string IntrospectUrl { get => $"{GetBaseURL()}/services/oauth2/introspect"; }

        public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
        {
            var configuration = new OAuth2ClientConfiguration();

            return configuration;
        }

        /// <summary>
        /// Drops the session and the authorization flags but keeps the credentials, environment and
        /// instance URL.
        /// </summary>
        public void ClearAuthorization()
        {
            OAuth2Session = null;
            WasAuthorized = false;
            AccessDate = null;
        }

        /// <summary>
        /// Delegates the choice of token to OAuth2SessionTokenHelper, passing the mutable-state
        /// flags, the caching choice and the token held in OAuth2Session.
        /// </summary>
        public Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token)
        {
            return OAuth2SessionTokenHelper.GetMostRecentSessionToken(this, IsMutableStateAvailable,
                UseMutableState, allowCache, OAuth2Session, token);
        }

        /// <summary>
        /// Blocks on the async save; GetResult rethrows the original exception rather than an
        /// AggregateException.
        /// </summary>
        public void SaveSessionToken(OAuth2SessionToken token)
        {
            SaveSessionTokenAsync(token, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The incoming token object itself becomes OAuth2Session and is modified. If it has no
        /// refresh token, the previous session's refresh token is kept: a new token without one,
        /// arriving after a session holding R1, is stored with R1. A missing expiration is set to
        /// one hour after the current UTC time. The helper then saves this same, completed token.
        /// </summary>
        public Task SaveSessionTokenAsync(OAuth2SessionToken token, CancellationToken cancellationToken)
        {
            var refreshToken = token.RefreshToken ?? OAuth2Session?.RefreshToken;
            OAuth2Session = token;
            OAuth2Session.RefreshToken = refreshToken;
            OAuth2Session.AccessTokenExpiration = token.AccessTokenExpiration ?? DateTime.UtcNow.AddMinutes(60); // 1 hour default

            return OAuth2SessionTokenHelper.SaveOAuth2SessionStateAsync(this, token, cancellationToken);
        }

        /// <summary>
        /// Case-insensitive comparison with DefaultConsumerKey.
        /// </summary>
        public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultConsumerKey);

        public Lazy<IThrottle> Throttle => _throttle;

        /// <summary>
        /// The client ID comes from the Username attribute and the secret from the Password secret
        /// attribute, matching Save. Environment falls back to Production when absent. If there is
        /// no OAuth2Session element, the current session is left untouched rather than cleared.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);

            InstanceURI = XmlUtil.GetXAttributeValue(data, "InstanceURL", true);
            ClientId = XmlUtil.GetXAttributeValue(data, "Username", true);
            ClientSecret = XmlUtil.GetSecretAttributeValue(data, "Password", _secretPrefix);
            Environment = XmlUtil.GetXAttributeEnumValue<EnvironmentType>(data, "Environment", EnvironmentType.Production);

            WasAuthorized = XmlUtil.GetXAttributeBoolValue(data, "WasAuthorized");
            AccessDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "AccessDate");

            var oauth2 = data.Element("OAuth2Session");
            if (oauth2 != null)
            {
                OAuth2Session = new OAuth2SessionToken();
                OAuth2Session.Read(oauth2);
            } 

            // Set last, so the flag is true once reading finishes.
            UseMutableState = true;
        }

        /// <summary>
        /// WasAuthorized and Environment are always written. The instance URL, client ID and secret
        /// are written only when not empty, AccessDate only when set, and the session only when
        /// present.
        /// </summary>
        public override XElement Save(string name)
        {
            var el = base.Save(name);

            el.AddStringAttributeIfNotEmpty("InstanceURL", InstanceURI);
            el.AddStringAttributeIfNotEmpty("Username" , ClientId);
            XmlUtil.AddSecretAttributeIfNotEmpty(el, "Password", ClientSecret, _secretPrefix);
            el.Add(XmlUtil.CreateAttribute("WasAuthorized", WasAuthorized), XmlUtil.CreateAttribute("Environment", Environment));
            if (AccessDate.HasValue)
                el.AddDateAttribute("AccessDate", AccessDate.Value);

            if (OAuth2Session != null)
            {
                el.Add(OAuth2Session.Save("OAuth2Session"));
            }

            return el;
        }

        /// <summary>
        /// The session is copied through its own Clone, so the clone and the original do not share
        /// one token object; UseMutableState is forced on, as in the constructor.
        /// </summary>
        public override DataConnectorBase Clone()
        {
            var clone = Clone<SalesforceDataConnector>();
            clone.InstanceURI = InstanceURI;
            clone.ClientId = ClientId;
            clone.ClientSecret = ClientSecret;
            clone.OAuth2Session = OAuth2Session?.Clone();
            clone.WasAuthorized = WasAuthorized;
            clone.AccessDate = AccessDate;
            clone.Environment = Environment;
            clone.UseMutableState = true;

            return clone;
        }

        /// <summary>
        /// A blank instance URL is shown as a fixed generic Salesforce address, and the default
        /// client ID gets a suffix. Rows come out in this order: the Parameter header, then
        /// Instance URL, Environment and Client ID.
        /// </summary>
        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            var table = new Documentation.Table(2);
            subsection.Items.Add(table);

            table.AddRow("Parameter", "Value");
            table.AddRow("Instance URL", string.IsNullOrWhiteSpace(InstanceURI) ? "https://my.salesforce.com" : InstanceURI);
            var clientId = ClientId;
            if (IsDefaultClientId)
                clientId += " (CLI for Java default)";
            table.AddRow("Environment", Environment.ToString());
            table.AddRow("Client ID", clientId);
        }
    }
}
