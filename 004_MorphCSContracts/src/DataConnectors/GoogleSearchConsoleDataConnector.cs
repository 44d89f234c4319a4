using Morph.CSContracts.Attributes;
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

/// <summary>
/// Google Search Console connector. Like the Google Analytics connector it always signs in with
/// OAuth2 and asks only for read access (the webmasters.readonly scope).
/// </summary>
[DisplayName(ClassName)]
[DataConnectorClass(ClassName, "Google Search Console connector", CategoryName, true)]
public class GoogleSearchConsoleDataConnector : DataConnectorBase, IOAuth2DataConnector, IHasAuthVersion
{
    public const string DefaultClientId = "YOUR_GOOGLE_CLIENT_ID";
    public const string DefaultClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
    public const string ClassName = "Google Search Console";
    public const string CategoryName = "Google";
    private const string SecretCryptKey = "Cloudservicedata";

    /// <summary>
    /// Created on first access and shared; it starts without a quota.
    /// </summary>
    public Lazy<IThrottle> Throttle { get; } = new Lazy<IThrottle>(() => new SimpleThrottle());

    public bool IsOAuth2AuthType => true;
    public string ClientId { get; set; } = DefaultClientId;
    public string ClientSecret { get; set; } = DefaultClientSecret;
    public OAuth2SessionToken? OAuth2Session { get; set; }
    public bool WasAuthorized { get; set; }
    public DateTime? AccessDate { get; set; }

    public bool IsDefaultClientId
        => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);

    /// <summary>
    /// Changes whenever the client or the granted refresh token changes.
    /// </summary>
    public string AuthVersion
        => DataConnectorHelpers.ComputeAuthHash(ClientId, ClientSecret, OAuth2Session?.RefreshToken ?? string.Empty, AccessDate?.ToString("yyyy-MM-dd"));

    /// <summary>
    /// A new configuration on every access, so client changes apply at once.
    /// </summary>
    public OAuth2Configuration OAuth2Configuration => new OAuth2Configuration
    {
        AuthorizationUrl = "https://accounts.google.com/o/oauth2/v2/auth",
        TokenUrl = "https://oauth2.googleapis.com/token",
        ClientId = ClientId,
        ClientSecret = ClientSecret,
        DontUsePkce = false,
        RedirectUri = "http://localhost",
        Scopes =
        {
            "https://www.googleapis.com/auth/webmasters.readonly",
        },
        Parameters =
        {
            { "access_type", "offline" },
        },
    };

    public Task<OAuth2SessionToken?> GetSessionToken(bool allowCache, CancellationToken token)
        => Task.FromResult(OAuth2Session);

    public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
        => new OAuth2ClientConfiguration();

    /// <summary>
    /// Google returns no refresh token on a refresh, so the one held so far is kept; a token without
    /// expiry counts as valid for one hour.
    /// </summary>
    public void SaveSessionToken(OAuth2SessionToken token)
    {
        var refreshTokenToSave = token.RefreshToken ?? OAuth2Session?.RefreshToken;
        OAuth2Session = token;
        OAuth2Session.RefreshToken = refreshTokenToSave;
        OAuth2Session.AccessTokenExpiration = token.AccessTokenExpiration ?? DateTime.UtcNow.AddMinutes(60);
    }

    public override void Read(XElement data)
    {
        base.Read(data);

        ClientId = XmlUtil.GetXAttributeValue(data, "client-id", DefaultClientId);
        var secret = XmlUtil.GetXAttributeValue(data, "client-secret", true, false);
        ClientSecret = string.IsNullOrEmpty(secret) ? DefaultClientSecret : StringProtector.Decrypt(secret, SecretCryptKey);
        WasAuthorized = XmlUtil.GetXAttributeBoolValue(data, "was-authorized", false);
        AccessDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "access-date");
        // An already loaded session survives a read without one.
        var session = data.Element("OAuth2SessionToken");
        if (session != null)
        {
            OAuth2Session = new OAuth2SessionToken();
            OAuth2Session.Read(session);
        }
    }

    public override XElement Save(string? name)
    {
        var data = base.Save(name!);

        XmlUtil.AddStringAttributeIfNotEmpty(data, "client-id", ClientId);
        if (!string.IsNullOrEmpty(ClientSecret))
        {
            data.Add(XmlUtil.CreateAttribute("client-secret", StringProtector.Encrypt(ClientSecret, SecretCryptKey)));
        }
        data.Add(XmlUtil.CreateAttribute("was-authorized", WasAuthorized));
        if (AccessDate.HasValue)
        {
            XmlUtil.AddDateAttribute(data, "access-date", AccessDate.Value);
        }

        if (OAuth2Session is not null)
        {
            data.Add(OAuth2Session.Save("OAuth2SessionToken"));
        }

        return data;
    }

    public override DataConnectorBase Clone()
    {
        var cloned = Clone<GoogleSearchConsoleDataConnector>();
        cloned.ClientId = ClientId;
        cloned.ClientSecret = ClientSecret;
        cloned.OAuth2Session = OAuth2Session?.Clone();
        cloned.WasAuthorized = WasAuthorized;
        cloned.AccessDate = AccessDate;
        return cloned;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Property", "Value");
        table.AddRow("Authorized", ContractsUtil.BoolToYesNo(WasAuthorized));
        // The built-in client id is not shown.
        table.AddRow("Use custom Client ID", ContractsUtil.BoolToYesNo(!IsDefaultClientId));
        if (!IsDefaultClientId)
        {
            table.AddRow("Client ID", ClientId);
        }
    }
}
