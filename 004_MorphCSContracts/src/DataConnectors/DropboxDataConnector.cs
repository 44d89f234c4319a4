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

/// <summary>
/// Dropbox connector, signed in with OAuth2 (offline access, so a refresh token is issued). It
/// reads files unless FullAccess is set, which also asks for the write scopes.
/// </summary>
[DisplayName(ClassName)]
[DataConnectorClass(ClassName, "Dropbox connector", "", true)]
[System(KnownSystem.Dropbox)]
public class DropboxDataConnector : DataConnectorBase, IOAuth2DataConnector, IHasAuthVersion
{
    public const string ClassName = "Dropbox";
    public const string DefaultClientId = "YOUR_DROPBOX_CLIENT_ID";
    public const string DefaultClientSecret = "YOUR_DROPBOX_CLIENT_SECRET";
    private const string SecretCryptKey = "Cloudservicedata";

    public bool IsOAuth2AuthType => true;
    public string? ClientId { get; set; } = DefaultClientId;
    public string? ClientSecret { get; set; } = DefaultClientSecret;
    public bool FullAccess { get; set; }
    public OAuth2SessionToken? OAuth2Session { get; set; }
    public bool WasAuthorized { get; set; }
    public DateTime? AccessDate { get; set; }

    /// <summary>
    /// Created on first access and shared; it starts without a quota (Dropbox answers 429 with a
    /// retry delay instead of publishing a fixed rate).
    /// </summary>
    public Lazy<IThrottle> Throttle { get; } = new Lazy<IThrottle>(() => new SimpleThrottle());

    /// <summary>
    /// https://www.dropbox.com/developers/documentation/http/documentation#auth-token-revoke
    /// </summary>
    public string RevokeUrl => "https://api.dropboxapi.com/2/auth/token/revoke";

    public bool IsDefaultClientId
        => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);

    /// <summary>
    /// Changes whenever the client or the granted refresh token changes, so pooled sessions of an
    /// older authorization are not reused.
    /// </summary>
    public string AuthVersion
        => DataConnectorHelpers.ComputeAuthHash(ClientId, ClientSecret, OAuth2Session?.RefreshToken ?? string.Empty, AccessDate?.ToString("yyyy-MM-dd"));

    /// <summary>
    /// A new configuration on every access, so client and access changes apply at once.
    /// </summary>
    public OAuth2Configuration OAuth2Configuration
    {
        get
        {
            var configuration = new OAuth2Configuration
            {
                AuthorizationUrl = "https://www.dropbox.com/oauth2/authorize",
                TokenUrl = "https://api.dropboxapi.com/oauth2/token",
                ClientId = ClientId ?? string.Empty,
                ClientSecret = ClientSecret ?? string.Empty,
                DontUsePkce = false,
                RedirectUri = "http://localhost",
                Scopes = { "account_info.read", "files.metadata.read", "files.content.read" },
                Parameters = { { "token_access_type", "offline" } },
            };
            if (FullAccess)
            {
                configuration.Scopes.Add("files.metadata.write");
                configuration.Scopes.Add("files.content.write");
            }

            return configuration;
        }
    }

    public Task<OAuth2SessionToken?> GetSessionToken(bool allowCache, CancellationToken token)
        => Task.FromResult(OAuth2Session);

    public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
        => new OAuth2ClientConfiguration();

    /// <summary>
    /// A refresh answer carries no refresh token, so the one held so far is kept; a token without
    /// expiry counts as valid for four hours (the lifetime of Dropbox access tokens).
    /// </summary>
    public void SaveSessionToken(OAuth2SessionToken token)
    {
        var refreshTokenToSave = token.RefreshToken ?? OAuth2Session?.RefreshToken;
        OAuth2Session = token;
        OAuth2Session.RefreshToken = refreshTokenToSave;
        OAuth2Session.AccessTokenExpiration = token.AccessTokenExpiration ?? DateTime.UtcNow.AddHours(4);
    }

    public override void Read(XElement data)
    {
        base.Read(data);

        ClientId = XmlUtil.GetXAttributeValue(data, "ClientId", DefaultClientId);
        var secret = XmlUtil.GetXAttributeValue(data, "ClientSecret", true, false);
        ClientSecret = string.IsNullOrEmpty(secret) ? DefaultClientSecret : StringProtector.Decrypt(secret, SecretCryptKey);
        FullAccess = XmlUtil.GetXAttributeBoolValue(data, "FullAccess", false);
        WasAuthorized = XmlUtil.GetXAttributeBoolValue(data, "WasAuthorized", false);
        AccessDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "AccessDate");
        // An already loaded session survives a read without one.
        var session = data.Element("OAuth2Session");
        if (session != null)
        {
            OAuth2Session = new OAuth2SessionToken();
            OAuth2Session.Read(session);
        }
    }

    public override XElement Save(string name)
    {
        var el = base.Save(name);

        XmlUtil.AddStringAttributeIfNotEmpty(el, "ClientId", ClientId);
        if (!string.IsNullOrEmpty(ClientSecret))
        {
            el.Add(XmlUtil.CreateAttribute("ClientSecret", StringProtector.Encrypt(ClientSecret, SecretCryptKey)));
        }
        el.Add(XmlUtil.CreateAttribute("FullAccess", FullAccess), XmlUtil.CreateAttribute("WasAuthorized", WasAuthorized));
        if (AccessDate.HasValue)
        {
            XmlUtil.AddDateAttribute(el, "AccessDate", AccessDate.Value);
        }

        if (OAuth2Session != null)
        {
            el.Add(OAuth2Session.Save("OAuth2Session"));
        }

        return el;
    }

    public override DataConnectorBase Clone()
    {
        var clone = Clone<DropboxDataConnector>();
        clone.ClientId = ClientId;
        clone.ClientSecret = ClientSecret;
        clone.FullAccess = FullAccess;
        clone.OAuth2Session = OAuth2Session?.Clone();
        clone.WasAuthorized = WasAuthorized;
        clone.AccessDate = AccessDate;

        return clone;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Property", "Value");
        table.AddRow("Authorized", ContractsUtil.BoolToYesNo(WasAuthorized));
        table.AddRow("Full access", ContractsUtil.BoolToYesNo(FullAccess));
        // The built-in client id is not shown.
        table.AddRow("Use custom Client ID", ContractsUtil.BoolToYesNo(!IsDefaultClientId));
        if (!IsDefaultClientId)
        {
            table.AddRow("Client ID", ClientId ?? string.Empty);
        }
    }
}
