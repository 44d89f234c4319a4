/*
 * Holds the settings of a web connector (base URL, authentication choice with its credentials,
 * timeout, throttling, HTTP options, proxy, URL parameters, headers, OAuth2 state and API key) and
 * moves them to and from XML, between instances and into a documentation table. Read and Save
 * mirror each other: each group of values is written and read only under the same switches, which
 * are authentication type, UseThrottling, UseProxy and API key placement. Values outside an active
 * group keep their prior or default values on load. CloneTo copies every setting whatever the
 * switches are. A lazily built rate limiter is made from the throttling settings on first use. The
 * OAuth2 members pass token retrieval and persistence to OAuth2SessionTokenHelper and keep the
 * in-memory session current.
 */
using System;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Web Location data connector configuration
    /// </summary>
    [DisplayName("Web Location")]
    [DataConnectorClass("Web Location", "Web Location connector", "", true)]
    [SystemAttribute(KnownSystem.WebApi, KnownSystem.OData)]
    [LogicOwner(CodeOwners.ElriVik)]
    public class WebLocationDataConnector : DataConnectorBase, IOAuth2DataConnector
    {
        /// <summary>
        /// Same text as the name given in the DisplayName and DataConnectorClass attributes on the
        /// class.
        /// </summary>
        public const string ClassName = "Web Location";

        #region Fields

        private string url = String.Empty;
        private string urlTestFolder = String.Empty;

        /// <summary>
        /// Left at the enum's default until assigned; Read falls back to None when the attribute is
        /// missing, and this value selects which credential group Read, Save and the documentation
        /// handle.
        /// </summary>
        private WebLocationAuthenticationType authenticationType;
        private string login = String.Empty;
        private string password = String.Empty;
        private bool preAuthenticate;

        /// <summary>
        /// Seconds, as BuildOAuth2ClientConfiguration and the documentation table treat it; Read
        /// passes the current value as its fallback, so a fresh instance with no stored attribute
        /// keeps 100.
        /// </summary>
        private int requestTimeout = 100;
        private bool useThrottling;
        /// <summary>
        /// requestLimit and requestLimitInterval both start at 1, so a throttled connector whose
        /// stored element lacks these attributes allows 1 request per 1 interval unit, because Read
        /// uses the current values as fallbacks.
        /// </summary>
        private int requestLimit = 1;
        private int requestLimitInterval = 1;
        private TimeIntervalType requestLimitIntervalType;
        private bool handleHHTP429;

        /// <summary>
        /// These three flags are read, saved and cloned together; in Read, DontSendUserAgent falls
        /// back to true while the other two fall back to false.
        /// </summary>
        private bool noUserAgent;
        private bool noNonStandardAuthorizationHeader;
        private bool noExpectHeader;

        private bool useProxy;
        private string proxyHost = String.Empty;
        /// <summary>
        /// The starting port is only the fallback Read uses when UseProxy is true but no ProxyPort
        /// attribute is stored.
        /// </summary>
        private int proxyPort = 222;
        private string proxyLogin = String.Empty;
        private string proxyPassword = String.Empty;

        /// <summary>
        /// Both collections start empty rather than null, so Read can fill them in place and Save
        /// and the documentation skip them while they hold no entries.
        /// </summary>
        private KeyValuePairCollection urlParameters = new KeyValuePairCollection();
        private KeyValuePairCollection headers = new KeyValuePairCollection();

        /// <summary>
        /// Both stay null unless Read finds their elements under OAuth2 authentication or they are
        /// assigned, which is why Save, CloneTo and the documentation check for null.
        /// </summary>
        private OAuth2Configuration oauth2Configuration;
        private OAuth2SessionToken oauth2Session;

        /// <summary>
        /// Assigned once in the constructor; the limiter itself is built only when Value is first
        /// read.
        /// </summary>
        private readonly Lazy<IRateLimiter> rateLimiter;

        private WebLocationApiKeyPlacement apiKeyPlacement;
        private string apiKeyHeaderName = string.Empty;
        private string apiKeyParameterName = string.Empty;
        private string apiKey = string.Empty;

        #endregion

        #region Constructors

        public WebLocationDataConnector()
        {
            // ExecutionAndPublication makes CreateRateLimiter run at most once even if several
            // threads read Value together. The limiter therefore reflects the throttling settings
            // present at that first access, and later changes to UseThrottling or the limits do
            // not rebuild it.
            rateLimiter = new Lazy<IRateLimiter>(
                CreateRateLimiter,
                LazyThreadSafetyMode.ExecutionAndPublication
            );
        }

        #endregion

        #region Properties

        public string BaseUrl
        {
            get { return url; }
            set { url = value; }
        }

        public string TestUrlSegment
        {
            get { return urlTestFolder; }
            set { urlTestFolder = value; }
        }

        public WebLocationAuthenticationType AuthenticationType
        {
            get { return authenticationType; }
            set { authenticationType = value; }
        }

        public string Login
        {
            get { return login; }
            set { login = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Send the first request with credentials, otherwise we try until we get a 401
        /// </summary>
        public bool PreAuthenticate
        {
            get { return preAuthenticate; }
            set { preAuthenticate = value; }
        }

        /// <summary>
        /// Number of seconds before we timeout
        /// </summary>
        public int RequestTimeout
        {
            get { return requestTimeout; }
            set { requestTimeout = value; }
        }

        /// <summary>
        /// Decides both which limiter CreateRateLimiter builds and whether Read and Save handle the
        /// three limit values.
        /// </summary>
        public bool UseThrottling
        {
            get { return useThrottling; }
            set { useThrottling = value; }
        }

        /// <summary>
        /// How many request are we allowed to make in the request limit interval
        /// </summary>
        public int RequestLimit
        {
            get { return requestLimit; }
            set { requestLimit = value; }
        }

        /// <summary>
        /// Integer amount for the request limit interval
        /// </summary>
        public int RequestLimitInterval
        {
            get { return requestLimitInterval; }
            set { requestLimitInterval = value; }
        }

        public TimeIntervalType RequestLimitIntervalType
        {
            get { return requestLimitIntervalType; }
            set { requestLimitIntervalType = value; }
        }

        public bool HandleHttp429
        {
            get { return handleHHTP429; }
            set { handleHHTP429 = value; }
        }

        public bool AllowNonStandardAuthorizationHeader
        {
            get { return noNonStandardAuthorizationHeader; }
            set { noNonStandardAuthorizationHeader = value; }
        }

        /// <summary>
        /// Stored in the negative sense; the documentation table shows the negation as "Send Header
        /// Expect 100 Continue".
        /// </summary>
        public bool DontSendHeaderExpect100Continue
        {
            get { return noExpectHeader; }
            set { noExpectHeader = value; }
        }

        /// <summary>
        /// Negative sense as well: true is reported as "Send User Agent: No" in the documentation
        /// table.
        /// </summary>
        public bool DontSendUserAgent
        {
            get { return noUserAgent; }
            set { noUserAgent = value; }
        }

        public bool UseProxy
        {
            get { return useProxy; }
            set { useProxy = value; }
        }

        public string ProxyHost
        {
            get { return proxyHost; }
            set { proxyHost = value; }
        }

        public int ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }

        public string ProxyLogin
        {
            get { return proxyLogin; }
            set { proxyLogin = value; }
        }

        public string ProxyPassword
        {
            get { return proxyPassword; }
            set { proxyPassword = value; }
        }

        /// <summary>
        /// The setter replaces the whole collection, which CloneTo uses to give a copy the result
        /// of Clone instead of the source instance.
        /// </summary>
        public KeyValuePairCollection UrlParameters
        {
            get { return urlParameters; }
            set { urlParameters = value; }
        }

        public KeyValuePairCollection Headers
        {
            get { return headers; }
            set { headers = value; }
        }

        /// <summary>
        /// Derived from AuthenticationType and not stored, so it changes as soon as
        /// AuthenticationType does; Read and Save gate the OAuth2 elements on the same comparison.
        /// </summary>
        public bool IsOAuth2AuthType
        {
            get { return AuthenticationType == WebLocationAuthenticationType.OAuth2; }
        }

        public OAuth2Configuration OAuth2Configuration
        {
            get { return oauth2Configuration; }
            set { oauth2Configuration = value; }
        }

        /// <summary>
        /// Also set by SaveSessionTokenAsync and passed to the helper by GetSessionToken as the
        /// current in-memory token.
        /// </summary>
        public OAuth2SessionToken OAuth2Session
        {
            get { return oauth2Session; }
            set { oauth2Session = value; }
        }

        /// <summary>
        /// Per-instance rate limiter bounded by the request limit interval type and value,
        /// or a pass-through limiter when <see cref="WebLocationDataConnector.UseThrottling"/> is false.
        /// It is created on first use and shared for the lifetime of the connector instance.
        /// </summary>
        public Lazy<IRateLimiter> RateLimiter => rateLimiter;

        // API key

        public WebLocationApiKeyPlacement ApiKeyPlacement
        {
            // Picks which of ApiKeyHeaderName and ApiKeyParameterName Read and Save handle; the
            // other name is neither stored nor loaded.
            get { return apiKeyPlacement; }
            set { apiKeyPlacement = value; }
        }

        public string ApiKeyHeaderName
        {
            get { return apiKeyHeaderName; }
            set { apiKeyHeaderName = value; }
        }

        public string ApiKeyParameterName
        {
            get { return apiKeyParameterName; }
            set { apiKeyParameterName = value; }
        }

        public string ApiKey
        {
            get { return apiKey; }
            set { apiKey = value; }
        }

        #endregion

        #region Public methods

        public override void Read(XElement data)
        {
            // Inherited settings are loaded from the same element before the connector's own
            // attributes and child elements.
            base.Read(data);

            // Base url and test folder
            BaseUrl = XmlUtil.GetXAttributeValue(data, Constants.AttributeKey.BaseUrl, true);
            TestUrlSegment = XmlUtil.GetXAttributeValue(data, Constants.AttributeKey.TestUrlSegment, true);

            // Authentication
            AuthenticationType =
                XmlUtil.GetXAttributeEnumValue(data, Constants.AttributeKey.AuthenticationType, WebLocationAuthenticationType.None);
            // Credentials are read only for Basic or Digest; for any other type Login, Password
            // and PreAuthenticate keep their current values. Login and Password go through
            // XmlUtil.lsd with a value key and a matching Iv key, the same pairs Save uses, and
            // PreAuthenticate falls back to true.
            if (AuthenticationType.IsOneOf(WebLocationAuthenticationType.Basic, WebLocationAuthenticationType.Digest))
            {
                Login = XmlUtil.lsd(data, Constants.AttributeKey.Login, Constants.AttributeKey.LoginIv);
                Password = XmlUtil.lsd(data, Constants.AttributeKey.Password, Constants.AttributeKey.PasswordIv);
                PreAuthenticate = XmlUtil.GetXAttributeBoolValue(data, Constants.AttributeKey.PreAuthenticate, true);
            }

            // Connection timeout
            RequestTimeout = XmlUtil.GetXAttributeIntValue(data, Constants.AttributeKey.RequestTimeout, RequestTimeout);

            // Throttling
            UseThrottling = XmlUtil.GetXAttributeBoolValue(data, Constants.AttributeKey.UseThrottling, false);
            // Limits are read only when throttling is on. Missing limits keep their current values
            // and the interval type falls back to Second, so UseThrottling true with only
            // RequestLimit 10 stored loads as 10 requests per 1 Second on a fresh instance.
            if (UseThrottling)
            {
                RequestLimit = XmlUtil.GetXAttributeIntValue(data, Constants.AttributeKey.RequestLimit, RequestLimit);
                RequestLimitInterval = XmlUtil.GetXAttributeIntValue(data, Constants.AttributeKey.RequestLimitInterval, RequestLimitInterval);
                RequestLimitIntervalType = XmlUtil.GetXAttributeEnumValue(data, Constants.AttributeKey.RequestLimitIntervalType, TimeIntervalType.Second);
            }

            // HTTP429 handling
            HandleHttp429 = XmlUtil.GetXAttributeBoolValue(data, Constants.AttributeKey.HandleHTTP429, false);

            // Additional options
            AllowNonStandardAuthorizationHeader = XmlUtil.GetXAttributeBoolValue(data, Constants.AttributeKey.AllowNonStandardAuthorizationHeader, false);
            DontSendHeaderExpect100Continue = XmlUtil.GetXAttributeBoolValue(data, Constants.AttributeKey.DontSendHeaderExpect100Continue, false);
            // The fallback here is true, unlike its neighbours, so an element without this
            // attribute loads as not sending a user agent.
            DontSendUserAgent = XmlUtil.GetXAttributeBoolValue(data, Constants.AttributeKey.DontSendUserAgent, true);

            UseProxy = XmlUtil.GetXAttributeBoolValue(data, Constants.AttributeKey.UseProxy, false);
            // Proxy details are read only when UseProxy is true; the port falls back to its
            // current value, and the proxy credentials use XmlUtil.lsd with their Iv keys like the
            // login and password.
            if (UseProxy)
            {
                ProxyHost = XmlUtil.GetXAttributeValue(data, Constants.AttributeKey.ProxyHost, true);
                ProxyPort = XmlUtil.GetXAttributeIntValue(data, Constants.AttributeKey.ProxyPort, ProxyPort);
                ProxyLogin = XmlUtil.lsd(data, Constants.AttributeKey.ProxyLogin, Constants.AttributeKey.ProxyLoginIv);
                ProxyPassword = XmlUtil.lsd(data, Constants.AttributeKey.ProxyPassword, Constants.AttributeKey.ProxyPasswordIv);
            }

            // Parameters
            if (data.Element(Constants.ElementKey.UrlParameters) != null)
            {
                // Entries are read into the existing collections rather than new ones, and when an
                // element is absent the collection keeps whatever it already held.
                UrlParameters.Read(data.Element(Constants.ElementKey.UrlParameters));
            }
            if (data.Element(Constants.ElementKey.Headers) != null)
            {
                Headers.Read(data.Element(Constants.ElementKey.Headers));
            }

            // The OAuth2 objects are created fresh only when their elements exist; otherwise the
            // previous values stay, which is null on a new instance.
            if (AuthenticationType == WebLocationAuthenticationType.OAuth2)
            {
                if (data.Element(Constants.ElementKey.OAuth2Configuration) != null)
                {
                    OAuth2Configuration = new OAuth2Configuration();
                    OAuth2Configuration.Read(data.Element(Constants.ElementKey.OAuth2Configuration));
                }
                if (data.Element(Constants.ElementKey.OAuth2Session) != null)
                {
                    OAuth2Session = new OAuth2SessionToken();
                    OAuth2Session.Read(data.Element(Constants.ElementKey.OAuth2Session));
                }
            }
            else if (AuthenticationType == WebLocationAuthenticationType.ApiKey)
            {
                // Placement falls back to Header. Only the name for the chosen placement is read,
                // and a placement that is neither Header nor Parameter reads no name.
                ApiKeyPlacement = XmlUtil.GetXAttributeEnumValue(data, Constants.AttributeKey.ApiKeyPlacement, WebLocationApiKeyPlacement.Header);
                ApiKey = XmlUtil.lsd(data, Constants.AttributeKey.ApiKey, Constants.AttributeKey.ApiKeyIv);
                if (ApiKeyPlacement == WebLocationApiKeyPlacement.Header)
                {
                    ApiKeyHeaderName = XmlUtil.GetXAttributeValue(data, Constants.AttributeKey.ApiKeyHeaderName, true);
                }
                else if (ApiKeyPlacement == WebLocationApiKeyPlacement.Parameter)
                {
                    ApiKeyParameterName = XmlUtil.GetXAttributeValue(data, Constants.AttributeKey.ApiKeyParameterName, true);
                }
            }
        }

        public override XElement Save(string name)
        {
            // Starts from the base element and appends to it; AuthenticationType is always written
            // because Read needs it to choose which groups to look for.
            XElement dataConnectorElement = base.Save(name);

            // Base url and test folder
            dataConnectorElement.Add(
                XmlUtil.CreateAttribute(Constants.AttributeKey.BaseUrl, BaseUrl),
                XmlUtil.CreateAttribute(Constants.AttributeKey.TestUrlSegment, TestUrlSegment),
                XmlUtil.CreateAttribute(Constants.AttributeKey.AuthenticationType, AuthenticationType)
            );

            // Authentication
            if (AuthenticationType.IsOneOf(WebLocationAuthenticationType.Basic, WebLocationAuthenticationType.Digest))
            {
                // Written only for Basic or Digest, mirroring Read; XmlUtil.lsd receives the
                // element, the value key, the value and the Iv key.
                XmlUtil.lsd(dataConnectorElement, Constants.AttributeKey.Login, Login, Constants.AttributeKey.LoginIv);
                XmlUtil.lsd(dataConnectorElement, Constants.AttributeKey.Password, Password, Constants.AttributeKey.PasswordIv);
                dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.PreAuthenticate, PreAuthenticate));
            }

            // Connection timeout
            dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.RequestTimeout, RequestTimeout));

            // Throttling
            dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.UseThrottling, UseThrottling));
            // UseThrottling is always written so Read knows whether to look for the limits, which
            // appear only when it is true.
            if (UseThrottling)
            {
                dataConnectorElement.Add(
                    XmlUtil.CreateAttribute(Constants.AttributeKey.RequestLimit, RequestLimit),
                    XmlUtil.CreateAttribute(Constants.AttributeKey.RequestLimitInterval, RequestLimitInterval),
                    XmlUtil.CreateAttribute(Constants.AttributeKey.RequestLimitIntervalType, RequestLimitIntervalType)
                );
            }

            // HTTP429 handling
            dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.HandleHTTP429, HandleHttp429));

            // Additional options            
            dataConnectorElement.Add(
                XmlUtil.CreateAttribute(Constants.AttributeKey.AllowNonStandardAuthorizationHeader, AllowNonStandardAuthorizationHeader),
                XmlUtil.CreateAttribute(Constants.AttributeKey.DontSendHeaderExpect100Continue, DontSendHeaderExpect100Continue),
                XmlUtil.CreateAttribute(Constants.AttributeKey.DontSendUserAgent, DontSendUserAgent)
            );
            
            // Same pattern as throttling: the switch is always written, and host, port and
            // credentials only when it is on.
            dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.UseProxy, UseProxy));
            if (UseProxy)
            {
                dataConnectorElement.Add(
                    XmlUtil.CreateAttribute(Constants.AttributeKey.ProxyHost, ProxyHost),
                    XmlUtil.CreateAttribute(Constants.AttributeKey.ProxyPort, ProxyPort)
                );
                XmlUtil.lsd(dataConnectorElement, Constants.AttributeKey.ProxyLogin, ProxyLogin, Constants.AttributeKey.ProxyLoginIv);
                XmlUtil.lsd(dataConnectorElement, Constants.AttributeKey.ProxyPassword, ProxyPassword, Constants.AttributeKey.ProxyPasswordIv);
            }
            
            // Parameters
            if (!CollectionUtil.IsListNullOrEmpty(UrlParameters))
            {
                // Empty collections are not written; Read then finds no element and leaves its
                // collection as it was.
                dataConnectorElement.Add(UrlParameters.Save(Constants.ElementKey.UrlParameters));
            }
            if (!CollectionUtil.IsListNullOrEmpty(Headers))
            {
                dataConnectorElement.Add(Headers.Save(Constants.ElementKey.Headers));
            }

            // Each OAuth2 element is written only under OAuth2 authentication and only when its
            // object is not null, matching Read's element checks.
            if (AuthenticationType == WebLocationAuthenticationType.OAuth2)
            {
                if (OAuth2Configuration != null)
                {
                    dataConnectorElement.Add(OAuth2Configuration.Save(Constants.ElementKey.OAuth2Configuration));
                }
                if (OAuth2Session != null)
                {
                    dataConnectorElement.Add(OAuth2Session.Save(Constants.ElementKey.OAuth2Session));
                }
            }
            else if (AuthenticationType == WebLocationAuthenticationType.ApiKey)
            {
                // Placement and key are always written for ApiKey, followed only by the name that
                // matches the placement.
                dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.ApiKeyPlacement, ApiKeyPlacement));
                XmlUtil.lsd(dataConnectorElement, Constants.AttributeKey.ApiKey, ApiKey, Constants.AttributeKey.ApiKeyIv);
                if (ApiKeyPlacement == WebLocationApiKeyPlacement.Header)
                {
                    dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.ApiKeyHeaderName, ApiKeyHeaderName));
                }
                else if (ApiKeyPlacement == WebLocationApiKeyPlacement.Parameter)
                {
                    dataConnectorElement.Add(XmlUtil.CreateAttribute(Constants.AttributeKey.ApiKeyParameterName, ApiKeyParameterName));
                }
            }
                        
            return dataConnectorElement;
        }

        public override DataConnectorBase Clone()
        {
            // The base creates the typed instance and copies its own data, then CloneTo adds the
            // connector-specific settings.
            WebLocationDataConnector connector = base.Clone<WebLocationDataConnector>();
            CloneTo(connector);
            return connector;
        }

        /// <summary>
        /// Copies every setting regardless of the authentication type and switches, unlike Save,
        /// which drops inactive groups. The collections and OAuth2 objects are given the results of
        /// their Clone methods. When the source's OAuth2 values are null, the target keeps its own,
        /// and the rate limiter is not copied, so the target keeps its own lazy instance.
        /// </summary>
        public void CloneTo(WebLocationDataConnector dataConnector)
        {
            dataConnector.BaseUrl = BaseUrl;
            dataConnector.TestUrlSegment = TestUrlSegment;
            dataConnector.AuthenticationType = AuthenticationType;
            dataConnector.Login = Login;
            dataConnector.Password = Password;
            dataConnector.PreAuthenticate = PreAuthenticate;
            dataConnector.RequestTimeout = RequestTimeout;
            dataConnector.UseThrottling = UseThrottling;
            dataConnector.RequestLimit = RequestLimit;
            dataConnector.RequestLimitIntervalType = RequestLimitIntervalType;
            dataConnector.RequestLimitInterval = RequestLimitInterval;
            dataConnector.HandleHttp429 = HandleHttp429;
            dataConnector.DontSendUserAgent = DontSendUserAgent;
            dataConnector.AllowNonStandardAuthorizationHeader = AllowNonStandardAuthorizationHeader;
            dataConnector.DontSendHeaderExpect100Continue = DontSendHeaderExpect100Continue;
            dataConnector.UseProxy = UseProxy;
            dataConnector.ProxyHost = ProxyHost;
            dataConnector.ProxyPort = ProxyPort;
            dataConnector.ProxyLogin = ProxyLogin;
            dataConnector.ProxyPassword = ProxyPassword;
            dataConnector.UrlParameters = UrlParameters.Clone();
            dataConnector.Headers = Headers.Clone();
            if (OAuth2Configuration is not null)
            {
                dataConnector.OAuth2Configuration = OAuth2Configuration.Clone();
            }
            if (OAuth2Session is not null)
            {
                dataConnector.OAuth2Session = OAuth2Session.Clone();
            }

            // API key
            dataConnector.ApiKeyPlacement = ApiKeyPlacement;
            dataConnector.ApiKeyHeaderName = ApiKeyHeaderName;
            dataConnector.ApiKeyParameterName = ApiKeyParameterName;
            dataConnector.ApiKey = ApiKey;
        }

        #endregion

        #region Documentation

        protected override void GenerateDocumentationOverride(Subsection subsection)
        {
            // A two-column table whose first row is the header; later blocks add further tables to
            // the same subsection.
            Documentation.Table summaryTable = new Documentation.Table(2);
            subsection.Items.Add(summaryTable);
            summaryTable.AddRow("Property", "Value");
            summaryTable.AddRow("Base Url", BaseUrl);
            // API key authentication gets its placement appended to the label. Any placement other
            // than Header is shown as "Parameter" and followed by the parameter name.
            if (AuthenticationType == WebLocationAuthenticationType.ApiKey)
            {
                summaryTable.AddRow(
                    "Authentication", AuthenticationType.GetEnumDescription() + " - " +
                    (ApiKeyPlacement == WebLocationApiKeyPlacement.Header ? "Header" : "Parameter")
                );
                if (ApiKeyPlacement == WebLocationApiKeyPlacement.Header)
                {
                    summaryTable.AddRow("Header Name", ApiKeyHeaderName);
                }
                else
                {
                    summaryTable.AddRow("Parameter Name", ApiKeyParameterName);
                }
            }
            else
            {
                summaryTable.AddRow("Authentication", AuthenticationType.GetEnumDescription());
            }
            // Shown only for the same types under which Read and Save handle PreAuthenticate.
            if (AuthenticationType.IsOneOf(WebLocationAuthenticationType.Basic, WebLocationAuthenticationType.Digest))
            {
                summaryTable.AddRow("Pre-Authenticate", PreAuthenticate.BoolToYesNo());
            }
            // With the starting value this row reads "100 seconds".
            summaryTable.AddRow("Request Timeout", $"{RequestTimeout} seconds");
            summaryTable.AddRow("Throttling", UseThrottling.BoolToYesNo());
            if (UseThrottling)
            {
                // An unlabelled row that continues the Throttling row. For RequestLimit 10 it
                // reads "Up to 10 requests per " followed by QuantityString on
                // RequestLimitInterval with the interval type's description.
                summaryTable.AddRow(String.Empty, $"Up to {RequestLimit} requests per {RequestLimitInterval.QuantityString(RequestLimitIntervalType.GetEnumDescription())}");
            }
            summaryTable.AddRow("Handle HTTP 429", HandleHttp429.BoolToYesNo());
            summaryTable.AddRow("Send User Agent", (!DontSendUserAgent).BoolToYesNo());
            summaryTable.AddRow("Use Non-Standard Authorization Header", AllowNonStandardAuthorizationHeader.BoolToYesNo());
            summaryTable.AddRow("Send Header Expect 100 Continue", (!DontSendHeaderExpect100Continue).BoolToYesNo());
            summaryTable.AddRow("Use Proxy", UseProxy.BoolToYesNo());
            if (UseProxy)
            {
                summaryTable.AddRow("Proxy Host", ProxyHost);
                summaryTable.AddRow("Proxy Port", $"{ProxyPort}");
            }            
            // Each non-empty collection gets its own paragraph and a new two-column table;
            // summaryTable is reused for the new table after the first one has been added.
            if (!CollectionUtil.IsListNullOrEmpty(UrlParameters))
            {
                subsection.AddParagraph("URL Parameters:");
                summaryTable = new Documentation.Table(2);
                subsection.Items.Add(summaryTable);
                summaryTable.AddRow("Parameter Name", "Value");
                foreach (KeyValuePair item in UrlParameters)
                {
                    summaryTable.AddRow(item.Key, item.Value);
                }
            }
            if (!CollectionUtil.IsListNullOrEmpty(Headers))
            {
                subsection.AddParagraph("Headers:");
                summaryTable = new Documentation.Table(2);
                subsection.Items.Add(summaryTable);
                summaryTable.AddRow("Header Name", "Value");
                foreach (KeyValuePair item in Headers)
                {
                    summaryTable.AddRow(item.Key, item.Value);
                }
            }
            // OAuth2 documentation is appended last, only under OAuth2 authentication and when a
            // configuration exists.
            if (AuthenticationType == WebLocationAuthenticationType.OAuth2 && oauth2Configuration is not null)
            {
                oauth2Configuration.GenerateDocumentation(subsection);
            }
        }
        #endregion

        #region IOAuth2DataConnector

        /// <summary>
        /// Passes the connector, the inherited IsMutableStateAvailable and UseMutableState,
        /// allowCache, the in-memory OAuth2Session and the cancellation token to the helper, which
        /// decides which token is returned.
        /// </summary>
        public Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token)
            => OAuth2SessionTokenHelper.GetMostRecentSessionToken(this, IsMutableStateAvailable, UseMutableState, allowCache, OAuth2Session, token);

        public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
        {
            // Converts the stored seconds, so RequestTimeout 100 gives a 100-second timeout for
            // the OAuth2 client.
            OAuth2ClientConfiguration config = new()
            {
                Timeout = TimeSpan.FromSeconds(RequestTimeout)
            };
            // The proxy configuration is set only when UseProxy is true; otherwise it is left as
            // the initializer made it.
            if (UseProxy)
            {
                config.ProxyConfiguration = new ProxyConfiguration
                {
                    ProxyHost = ProxyHost,
                    ProxyLogin = ProxyLogin,
                    ProxyPassword = ProxyPassword,
                    ProxyPort = ProxyPort
                };
            }

            return config;
        }

        /// <summary>
        /// GetAwaiter().GetResult() blocks the calling thread and rethrows the task's own exception
        /// rather than an AggregateException.
        /// </summary>
        public void SaveSessionToken(OAuth2SessionToken sessionToken)
        {
            // Waits for the save, so a failed save reaches the caller.
            SaveSessionTokenAsync(sessionToken, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The in-memory token is replaced before persisting starts, so OAuth2Session already holds
        /// the new token even if the save then fails.
        /// </summary>
        public Task SaveSessionTokenAsync(OAuth2SessionToken sessionToken, CancellationToken token)
        {
            // Update the in-memory session token so GetSessionToken picks it up without waiting for a re-deserialise.
            OAuth2Session = sessionToken;
            // The helper's task is returned without awaiting, so the caller sees its completion
            // and any failure.
            return OAuth2SessionTokenHelper.SaveOAuth2SessionStateAsync(this, sessionToken, token);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Runs once, at the rate limiter's first Value access. With throttling on, RequestLimit 5,
        /// RequestLimitInterval 1 and type Second give Create(5, 1, Second); with throttling off,
        /// the parameterless Create is used.
        /// </summary>
        private IRateLimiter CreateRateLimiter()
            => UseThrottling
            ? RateLimiting.RateLimiter.Create(RequestLimit, RequestLimitInterval, RequestLimitIntervalType)
            : RateLimiting.RateLimiter.Create();

        #endregion
    }
}
