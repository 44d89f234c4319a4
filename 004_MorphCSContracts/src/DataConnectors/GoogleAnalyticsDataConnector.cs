/*
 * Configures a Google Analytics connector that always authenticates through OAuth2 with a single
 * read-only analytics scope. It holds the property, view and service-version selection together
 * with the client credentials, session token and authorization state. Read and Save persist these
 * as XML, Clone copies them, and a documentation table summarizes them. Calls share a throttle
 * built from RateLimit and RateLimitingPeriod.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

#nullable enable

namespace Morph.CSContracts.DataConnectors;

[DisplayName(ClassName)]
[DataConnectorClass(GoogleAnalyticsDataConnector.ClassName, "Google Analytics connector", CategoryName, true)]
[System(KnownSystem.GoogleAnalytics)]
public class GoogleAnalyticsDataConnector : DataConnectorBase, IOAuth2DataConnector
{
    /// <summary>
    /// Fallback client credentials; IsDefaultClientId compares ClientId against DefaultClientId
    /// case-insensitively.
    /// </summary>
    public const string DefaultClientId = "YOUR_ANALYTICS_CLIENT_ID.apps.googleusercontent.com";
    public const string DefaultClientSecret = "YOUR_ANALYTICS_CLIENT_SECRET";
    public const string ClassName = "Google Analytics";
    public const string CategoryName = "Google";
    /// <summary>
    /// These two values feed the ThrottleTimeSpan that backs Throttle.
    /// </summary>
    public const int RateLimit = 10;
    public const int RateLimitingPeriod = 1000;
    /// <summary>
    /// Read and Save both pass this key for the client-secret value.
    /// </summary>
    private const string SecretCryptKey = "YOUR_ANALYTICS_CRYPT_KEY";
    /// <summary>
    /// Starts true and, being readonly, is not reassigned here, so CanAccessData reports true.
    /// </summary>
    private readonly bool canAccessData = true;
    /// <summary>
    /// AnalyticsV4 is also the default that Read uses and the value that Save leaves out.
    /// </summary>
    private GoogleAnalyticsServiceVersion serviceVersion = GoogleAnalyticsServiceVersion.AnalyticsV4;
    private string propertyId = string.Empty;
    private string viewId = string.Empty;
    private string viewDisplayName = string.Empty;

    public bool CanAccessData => canAccessData;
    public GoogleAnalyticsServiceVersion ServiceVersion
    {
        get => serviceVersion;
        set => serviceVersion = value;
    }

    public string PropertyId
    {
        get => propertyId;
        set => propertyId = value;
    }

    public string ViewId
    {
        get => viewId;
        set => viewId = value;
    }

    public string ViewDisplayName
    {
        get => viewDisplayName;
        set => viewDisplayName = value;
    }

    /// <summary>
    /// The throttle is created on the first read of Value and shared after that.
    /// </summary>
    public Lazy<IThrottle> Throttle { get; } = new Lazy<IThrottle>(() => new ThrottleTimeSpan(RateLimit, RateLimitingPeriod));

    /// <summary>
    /// Always OAuth2; this class has no other authentication type.
    /// </summary>
    public bool IsOAuth2AuthType => true;
    public string ClientId { get; set; } = DefaultClientId;
    public string ClientSecret { get; set; } = DefaultClientSecret;
    public OAuth2SessionToken? OAuth2Session { get; set; }
    public bool WasAuthorized { get; set; }
    public DateTime? AccessDate { get; set; }
    /// <summary>
    /// Built anew on each access. Unlike the mail connector, the redirect adds a path after port
    /// 9096 and the scope list is fixed.
    /// </summary>
    public OAuth2Configuration OAuth2Configuration => new OAuth2Configuration
    {
        AuthorizationUrl = "https://accounts.google.com/o/oauth2/v2/auth",
        TokenUrl = "https://www.googleapis.com/oauth2/v4/token",
        ClientId = ClientId,
        ClientSecret = ClientSecret,
        DontUsePkce = false,
        RedirectUri = "http://" + NetworkUtil.GetAvailableLoopbackHostname() + ":9096/ga/v1/oauth",
        Scopes =
        {
            "https://www.googleapis.com/auth/analytics.readonly",
        },
        Parameters =
        {
            { "access_type", "offline" },
        },
    };

    /// <summary>
    /// Ignores both arguments and returns the stored session, which may be null.
    /// </summary>
    public Task<OAuth2SessionToken?> GetSessionToken(bool allowCache, CancellationToken token)
    {
        return Task.FromResult(OAuth2Session);
    }

    public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
    {
        return new OAuth2ClientConfiguration();
    }

    /// <summary>
    /// Besides keeping the old refresh token, this fills in a missing expiration as one hour from
    /// now in UTC. For example, a token saved at 10:00 UTC with no expiration gets 11:00.
    /// </summary>
    public void SaveSessionToken(OAuth2SessionToken token)
    {
        // Google does not return refresh token on refreshes, so we need to save the old one
        var refreshTokenToSave = token.RefreshToken ?? OAuth2Session?.RefreshToken;
        this.OAuth2Session = token;
        this.OAuth2Session.RefreshToken = refreshTokenToSave;
        this.OAuth2Session.AccessTokenExpiration = token.AccessTokenExpiration ?? DateTime.UtcNow.AddMinutes(60);
    }

    public bool IsDefaultClientId
        => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);

    /// <summary>
    /// Base fields are read first. A missing service-version means AnalyticsV4 and a missing
    /// was-authorized means false. The session is replaced only when its element exists.
    /// </summary>
    public override void Read(XElement data)
    {
        base.Read(data);

        ClientId = data.GetXAttributeValue("client-id", true);
        ClientSecret = data.GetEncryptedXElementValue("client-secret", SecretCryptKey);
        ViewId = data.GetXAttributeValue("view-id", true);
        ViewDisplayName = data.GetXAttributeValue("view-display-name", true);
        PropertyId = data.GetXAttributeValue("property-id", true);
        ServiceVersion = data.GetXAttributeEnumValue("service-version", GoogleAnalyticsServiceVersion.AnalyticsV4);
        WasAuthorized = data.GetXAttributeBoolValue("was-authorized", false);
        AccessDate = data.GetXAttributeNullableDateTimeValue("access-date");
        if (data.Element("OAuth2SessionToken") != null)
        {
            OAuth2Session = new OAuth2SessionToken();
            OAuth2Session.Read(data.Element("OAuth2SessionToken")!);
        }
    }

    /// <summary>
    /// view-id is always written, even when empty, while the other strings are written only when
    /// non-empty. service-version is left out when it equals AnalyticsV4, which Read restores as
    /// the default.
    /// </summary>
    public override XElement Save(string? name)
    {
        var data = base.Save(name);

        data.Add(XmlUtil.CreateAttribute("view-id", ViewId));
        data.AddStringAttributeIfNotEmpty("view-display-name", ViewDisplayName);
        data.AddStringAttributeIfNotEmpty("property-id", PropertyId);
        data.AddStringAttributeIfNotEmpty("client-id", ClientId);
        data.AddEncryptedXElementValue("client-secret", ClientSecret, SecretCryptKey);
        data.AddEnumAttributeIfNotDefault("service-version", ServiceVersion, GoogleAnalyticsServiceVersion.AnalyticsV4);
        data.Add(XmlUtil.CreateAttribute("was-authorized", WasAuthorized));
        if (AccessDate.HasValue)
        {
            data.AddDateAttribute("access-date", AccessDate.Value);
        }

        if (OAuth2Session is not null)
        {
            data.Add(OAuth2Session.Save("OAuth2SessionToken"));
        }

        return data;
    }

    /// <summary>
    /// Copies every setting onto the base clone, passing the session through
    /// OAuth2SessionToken.Clone.
    /// </summary>
    public override DataConnectorBase Clone()
    {
        var cloned = base.Clone<GoogleAnalyticsDataConnector>();
        cloned.ViewId = ViewId;
        cloned.ViewDisplayName = ViewDisplayName;
        cloned.PropertyId = PropertyId;
        cloned.ServiceVersion = ServiceVersion;
        cloned.ClientId = ClientId;
        cloned.ClientSecret = ClientSecret;
        cloned.OAuth2Session = OAuth2Session?.Clone();
        cloned.WasAuthorized = WasAuthorized;
        cloned.AccessDate = AccessDate;
        return cloned;
    }

    /// <summary>
    /// Client ID appears only when it differs from the default. The View rows appear only when
    /// non-empty. PropertyId and ServiceVersion are not listed.
    /// </summary>
    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Property", "Value");
        table.AddRow("Can access data", ContractsUtil.BoolToYesNo(CanAccessData));
        table.AddRow("Use custom Client ID", ContractsUtil.BoolToYesNo(!IsDefaultClientId));
        if (!IsDefaultClientId)
        {
            table.AddRow("Client ID", this.ClientId);
        }

        if (!string.IsNullOrEmpty(this.ViewId))
        {
            table.AddRow("View ID", this.ViewId);
        }

        if (!string.IsNullOrEmpty(this.ViewDisplayName))
        {
            table.AddRow("View Display Name", this.ViewDisplayName);
        }
    }
}
