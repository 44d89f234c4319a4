/*
 * Holds the settings for a Pipedrive connection: an API key or an OAuth 2.0 client, the company
 * domain, and the OAuth session with its authorization state. Read and Save move these settings to
 * and from XML, encrypting the key, the client secret and the session. The OAuth fields are read
 * and written only when AuthenticationType is OAuth2. The OAuth2 region builds the authorization
 * request settings and stores tokens returned by the flow. Clone copies every setting onto a new
 * instance, and GenerateDocumentationOverride lists the non-secret settings.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

/// <summary>
/// Represents a connector for Pipedrive, where CRM data can be accessed in real time at a Data Access Point via an Access Method.</summary>
[DisplayName("Pipedrive")]
[DataConnectorClass(ClassName, "Pipedrive connector", "", true)]
[SystemAttribute(KnownSystem.Pipedrive)]
public class PipedriveDataConnector : DataConnectorBase, IOAuth2DataConnector
{
    private string _apiKey = String.Empty;
    private string _companyDomain = String.Empty;
    private PipedriveAuthenticationType _authenticationType;

    private OAuth2SessionToken _oauth2SessionToken;
    private bool _wasAuthorized;
    private DateTime? _accessDate;

    /// <summary>
    /// Placeholder client credentials that _clientId and _clientSecret start from;
    /// IsDefaultClientId compares ClientId against the first.
    /// </summary>
    public const string DefaultClientId = "YOUR_PIPEDRIVE_CLIENT_ID";
    public const string DefaultClientSecret = @"YOUR_PIPEDRIVE_CLIENT_SECRET";

    public const string ClassName = "Pipedrive";
    public const int MaxApiKeyLength = 40;
    public const int MaxCompanyDomainLength = 100;

    /// <summary>
    /// Created on first access to Throttle.Value and shared by every caller of this instance.
    /// </summary>
    private readonly Lazy<IThrottle> _throttle = new Lazy<IThrottle>(() => new NoThrottle());

    public PipedriveDataConnector()
    {
    }

    /// <summary>
    /// Gets or sets the Api Key used for authentication against the Pipedrive API.
    /// </summary>
    public string ApiKey
    {
        get => _apiKey;
        set => _apiKey = value;
    }

    /// <summary>
    /// Gets or sets the company domain name: the subdomain used for accessing the Pipedrive UI
    /// for this company.
    /// </summary>
    public string CompanyDomain
    {
        get => _companyDomain;
        set => _companyDomain = value;
    }

    /// <summary>
    /// Gets or sets the type of Pipedrive authentication to be used (Api key, or OAuth 2.0).
    /// </summary>
    public PipedriveAuthenticationType AuthenticationType
    {
        get => _authenticationType;
        set => _authenticationType = value;
    }

    /// <inheritdoc/>
    public Lazy<IThrottle> Throttle => _throttle;

    /// <summary>
    /// True only for OAuth2; every other AuthenticationType value counts as API-key style here.
    /// </summary>
    public bool IsOAuth2AuthType => AuthenticationType == PipedriveAuthenticationType.OAuth2;

    #region OAuth2

    private string _clientId = DefaultClientId;
    private string _clientSecret = DefaultClientSecret;

    public string ClientId
    {
        get => _clientId;
        set => _clientId = value;
    }

    public string ClientSecret
    {
        get => _clientSecret;
        set => _clientSecret = value;
    }

    public OAuth2SessionToken OAuth2Session
    {
        get => _oauth2SessionToken;
        set => _oauth2SessionToken = value;
    }

    public bool WasAuthorized
    {
        get => _wasAuthorized;
        set => _wasAuthorized = value;
    }

    public DateTime? AccessDate
    {
        get => _accessDate;
        set => _accessDate = value;
    }

    public OAuth2Configuration OAuth2Configuration
    {
        // A new configuration, with its scopes, is built on every get, so later changes to
        // ClientId or ClientSecret show up in the next call.
        get
        {
            OAuth2Configuration configuration = new OAuth2Configuration()
            {
                AuthorizationUrl = "https://oauth.pipedrive.com/oauth/authorize",
                TokenUrl = "https://oauth.pipedrive.com/oauth/token",
                ClientId = ClientId,
                ClientSecret = ClientSecret,
                DontUsePkce = false,
                RedirectUri = @"http://localhost:11200/",
            };

            configuration.Scopes.Add(@"base:read");
            configuration.Scopes.Add(@"base:write");
            configuration.Scopes.Add(@"deals:full");
            configuration.Scopes.Add(@"contacts:full");

            return configuration;
        }
    }

    public Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token)
    {
        // Returns the stored session as an already completed task, without a network call, and
        // null if no session was saved or read; allowCache and the cancellation token do not
        // change the result.
        return Task.FromResult(OAuth2Session);
    }

    public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
    {
        return new OAuth2ClientConfiguration();
    }

    public void SaveSessionToken(OAuth2SessionToken token)
    {
        // The refresh token is captured before OAuth2Session is replaced, so a token response
        // without a refresh token keeps the previous one; a null token throws here.
        var refresh = token.RefreshToken ?? OAuth2Session?.RefreshToken;

        // The caller's token object becomes the session and is changed in place by the next two
        // lines.
        OAuth2Session = token;
        OAuth2Session.RefreshToken = refresh;
        // With no expiration in the response, the token is treated as valid for 60 minutes; for
        // example, a token saved at 10:00 UTC expires at 11:00 UTC.
        OAuth2Session.AccessTokenExpiration = token.AccessTokenExpiration ?? DateTime.UtcNow.AddMinutes(60);
    }

    public bool IsDefaultClientId
    {
        // Compared case-insensitively, so a ClientId that differs from DefaultClientId only in
        // letter case still counts as the default.
        get { return StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId); }
    }

    #endregion

    #region I/O

    /// <inheritdoc />
    public override void Read(XElement data)
    {
        // Base settings are read first, then the Pipedrive-specific ones; Save keeps the same
        // order.
        base.Read(data);

        this.ApiKey = XmlUtil.GetDecryptedString(data, "ApiKey", string.Empty);

        this.CompanyDomain = XmlUtil.GetXAttributeValue(data, "CompanyDomain", true);

        // A missing attribute falls back to ApiKey, so older XML without this attribute loads as
        // API-key authentication.
        this.AuthenticationType = XmlUtil.GetXAttributeEnumValue<PipedriveAuthenticationType>(data, "AuthenticationType", PipedriveAuthenticationType.ApiKey);

        // For API-key connectors the OAuth properties are not read and keep their current values,
        // which are the placeholder defaults on a new instance.
        if (this.AuthenticationType == PipedriveAuthenticationType.OAuth2)
        {
            this.ClientId = XmlUtil.GetXAttributeValue(data, "ClientId", true);
            this.ClientSecret = XmlUtil.GetDecryptedString(data, "ClientSecret", string.Empty);
            this.WasAuthorized = XmlUtil.GetXAttributeBoolValue(data, "WasAuthorized");
            this.AccessDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "AccessDate");

            // The session is replaced only when the element exists; otherwise any session already
            // held stays in place.
            if (data.Element("OAuth2Session") != null)
            {
                this.OAuth2Session = new OAuth2SessionToken();
                this.OAuth2Session.Read(data.Element("OAuth2Session"));
            }
        }
    }

    /// <inheritdoc />
    public override XElement Save(string name)
    {
        XElement result = base.Save(name);

        XmlUtil.AddEncryptedStringElement(result, "ApiKey", this.ApiKey, string.Empty);

        XmlUtil.AddStringAttributeIfNotEmpty(result, "CompanyDomain", this.CompanyDomain);
        result.Add(XmlUtil.CreateAttribute("AuthenticationType", this.AuthenticationType));

        // Mirrors Read: OAuth fields are written only for OAuth2, so saving an API-key connector
        // drops any client and session data it holds.
        if (this.AuthenticationType == PipedriveAuthenticationType.OAuth2)
        {
            XmlUtil.AddStringAttributeIfNotEmpty(result, "ClientId", this.ClientId);
            XmlUtil.AddEncryptedStringElement(result, "ClientSecret", this.ClientSecret, string.Empty);
            result.Add(XmlUtil.CreateAttribute("WasAuthorized", this.WasAuthorized));

            // A null AccessDate writes no attribute, and Read turns a missing attribute back into
            // null.
            if (this.AccessDate.HasValue)
            {
                XmlUtil.AddDateAttribute(result, "AccessDate", this.AccessDate.Value);
            }

            if (this.OAuth2Session != null)
            {
                result.Add(this.OAuth2Session.Save("OAuth2Session"));
            }
        }

        return result;
    }

    /// <inheritdoc />
    public override DataConnectorBase Clone()
    {
        PipedriveDataConnector result = base.Clone<PipedriveDataConnector>();
        result.ApiKey = this.ApiKey;
        result.CompanyDomain = this.CompanyDomain;
        result.AuthenticationType = this.AuthenticationType;
        result.ClientId = this.ClientId;
        result.ClientSecret = this.ClientSecret;
        // The session goes through its own Clone, and a null session stays null.
        result.OAuth2Session = this.OAuth2Session?.Clone();
        result.WasAuthorized = this.WasAuthorized;
        result.AccessDate = this.AccessDate;
        return result;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        Documentation.Table table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Setting", "Value");
        table.AddRow("Company Domain", this.CompanyDomain);
        table.AddRow("Authentication", this.AuthenticationType.GetEnumDescription());

        // API key and client secret are never listed; the client id appears only for OAuth2 and is
        // marked when it still equals the placeholder.
        if (this.AuthenticationType == PipedriveAuthenticationType.OAuth2)
        {
            string clientId = this.ClientId;
            if (this.IsDefaultClientId)
            {
                clientId += " (default connector Client Id)";
            }

            table.AddRow("Client Id", clientId);
        }
    }

    #endregion
}
