/*
 * Configures a Gmail mail connector that sits on the email base class and authenticates with
 * either Basic credentials or OAuth2. For OAuth2 it holds the client credentials, the stored
 * session token and four scope flags, and turns these into an OAuth2Configuration on demand. Read
 * and Save persist the settings as XML with matching attribute names, and handle OAuth fields only
 * when the authentication type is OAuth2. Clone copies every setting, and DeauthorizeAsync
 * discards the OAuth2 session.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

#nullable enable

namespace Morph.CSContracts.DataConnectors;

[DisplayName("Gmail")]
[DataConnectorClass("Email", "Email server connector", "", true)]
[System(KnownSystem.Gmail)]
[LogicOwner(CodeOwners.JaldaVo)]
public partial class GmailDataConnector: EmailDataConnector, IOAuth2DataConnector, ICanSendEmail, ICanFetchEmail, ICanModifyEmail
{
    /// <summary>
    /// Fallback client credentials used until others are set or read; IsDefaultClientId compares
    /// ClientId against DefaultClientId.
    /// </summary>
    public const string DefaultClientId = "YOUR_GMAIL_CLIENT_ID.apps.googleusercontent.com";
    public const string DefaultClientSecret = "YOUR_GMAIL_CLIENT_SECRET";
    /// <summary>
    /// Read and Save both pass this key for the password and client-secret values, so the two must
    /// stay in step.
    /// </summary>
    private const string SecretCryptKey = "YOUR_EMAIL_CRYPT_KEY";

    private GmailAuthenticationType authenticationType;

    /// <summary>
    /// Presets SMTP on port 587 and IMAP on port 993, both with TLS, and leaves both server
    /// addresses empty.
    /// </summary>
    public GmailDataConnector()
    {
        SmtpServerAddress = "";
        SmtpEncryption = EmailEncryption.TLS;
        SmtpPort = 587;
        MaxAttachmentSize = 25;
        ImapServerAddress = "";
        ImapEncryption = EmailEncryption.TLS;
        ImapPort = 993;
    }

    public GmailAuthenticationType AuthenticationType
    {
        get => authenticationType;
        set => authenticationType = value;
    }

    #region OAuth
    public string ClientId { get; set; } = DefaultClientId;
    public string ClientSecret { get; set; } = DefaultClientSecret;

    public bool IsOAuth2AuthType
        => AuthenticationType == GmailAuthenticationType.OAuth2;

    /// <summary>
    /// Built anew on every access, so it reflects the current ClientId, ClientSecret and scope
    /// flags, and picks the loopback hostname again each time.
    /// </summary>
    public OAuth2Configuration OAuth2Configuration => BuildConfiguration();
    public OAuth2SessionToken? OAuth2Session { get; set; }

    /// <summary>
    /// The throttle is created once, on the first read of Value, from GetThrottleLimit and
    /// GetThrottlePeriod; later reads share that instance.
    /// </summary>
    public Lazy<IThrottle> Throttle { get; } = new Lazy<IThrottle>(() => new ThrottleTimeSpan(GetThrottleLimit(), GetThrottlePeriod()));

    public bool WasAuthorized { get; set; }
    public DateTime? AccessDate { get; set; }


    /// <summary>
    /// All four flags start true; GetApiScopes requests one scope URL for each flag that is true.
    /// </summary>
    public bool ScopeReadonly { get; set; } = true;
    public bool ScopeSendEmail { get; set; } = true;
    public bool ScopeModify { get; set; } = true;
    public bool ScopeAll { get; set; } = true;

    public static class Scopes
    {
        public const string Readonly = "https://www.googleapis.com/auth/gmail.readonly";
        public const string SendEmail = "https://www.googleapis.com/auth/gmail.send";
        public const string Modify = "https://www.googleapis.com/auth/gmail.modify";
        public const string All = "https://mail.google.com/";
    }

    #endregion


    /// <summary>
    /// Reports changing message ids only under Basic authentication; OAuth2 reports false.
    /// </summary>
    public override bool MessageIdChangesAfterMove => AuthenticationType == GmailAuthenticationType.Basic;

    /// <summary>
    /// PKCE stays on and access_type=offline is sent, which asks Google for a refresh token. The
    /// redirect uses port 9096 on a loopback host. With only ScopeSendEmail and ScopeAll true, two
    /// scopes are requested: send, then full mail access.
    /// </summary>
    private OAuth2Configuration BuildConfiguration()
    {
        return new OAuth2Configuration
        {
            AuthorizationUrl = "https://accounts.google.com/o/oauth2/v2/auth",
            TokenUrl = "https://www.googleapis.com/oauth2/v4/token",
            ClientId = ClientId,
            ClientSecret = ClientSecret,
            DontUsePkce = false,
            RedirectUri = "http://" + NetworkUtil.GetAvailableLoopbackHostname() + ":9096",
            Scopes = new StringCollection(GetApiScopes()),
            Parameters =
            {
                { "access_type", "offline" },
            },
        };
    }

    /// <summary>
    /// Ignores allowCache and the cancellation token and returns the stored session, which is null
    /// until one is read or saved.
    /// </summary>
    public Task<OAuth2SessionToken?> GetSessionToken(bool allowCache, CancellationToken token)
    {
        return Task.FromResult(OAuth2Session);
    }

    /// <summary>
    /// Returns a default-constructed client configuration with nothing set.
    /// </summary>
    public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
    {
        return new OAuth2ClientConfiguration();
    }

    /// <summary>
    /// Example: if the stored session holds refresh token "r1" and the new token has none, the new
    /// token becomes the session and keeps "r1". If neither has one, it stays null.
    /// </summary>
    public void SaveSessionToken(OAuth2SessionToken @object)
    {
        // Google does not return refresh token on refreshes, so we need to save the old one
        var refreshTokenToSave = @object.RefreshToken ?? OAuth2Session?.RefreshToken;
        OAuth2Session = @object;
        OAuth2Session.RefreshToken = refreshTokenToSave;
    }

    public bool IsDefaultClientId
        => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);


    /// <summary>
    /// Base fields are read first. The sender address is read only when use-login-email is false. A
    /// missing authentication-type means OAuth2. Under Basic, the OAuth fields keep their current
    /// values. Missing scope flags default to true, and a missing was-authorized defaults to false.
    /// </summary>
    public override void Read(XElement data)
    {
        BaseRead(data);

        LoginEmail = data.GetXAttributeValue("login-email", true);
        Domain = data.GetXAttributeValue("domain", true);
        Password = data.GetEncryptedXElementValue("password", SecretCryptKey);
        IsAccountSender = data.GetXAttributeBoolValue("use-login-email", true);
        if (!IsAccountSender) SenderEmail = data.GetXAttributeValue("sender-email", true); // for backward compatibility

        AuthenticationType = data.GetXAttributeEnumValue("authentication-type", GmailAuthenticationType.OAuth2);
        if (AuthenticationType == GmailAuthenticationType.OAuth2)
        {
            ClientId = data.GetXAttributeValue("client-id", true);
            ClientSecret = data.GetEncryptedXElementValue("client-secret", SecretCryptKey);

            WasAuthorized = data.GetXAttributeBoolValue("was-authorized", false);
            ScopeAll = data.GetXAttributeBoolValue("scope-all", true);
            ScopeModify = data.GetXAttributeBoolValue("scope-modify", true);
            ScopeSendEmail = data.GetXAttributeBoolValue("scope-sendemail", true);
            ScopeReadonly = data.GetXAttributeBoolValue("scope-readonly", true);

            AccessDate = data.GetXAttributeNullableDateTimeValue("access-date");
            // The session is replaced only when the element exists; otherwise the current
            // OAuth2Session is left as it is.
            if (data.Element("OAuth2SessionToken") != null)
            {
                OAuth2Session = new OAuth2SessionToken();
                OAuth2Session.Read(data.Element("OAuth2SessionToken")!);
            }
        }
    }

    /// <summary>
    /// Mirrors Read with the same names and key. Because the OAuth block is written only under
    /// OAuth2, saving a Basic connector leaves out the client id, session and scope flags.
    /// </summary>
    public override XElement Save(string? name)
    {
        var data = BaseSave(name);
        data.AddStringAttributeIfNotEmpty("login-email", LoginEmail);

        data.AddStringAttributeIfNotEmpty("domain", Domain);

        data.AddEncryptedXElementValue("password", Password, SecretCryptKey);
        data.Add(XmlUtil.CreateAttribute("use-login-email", IsAccountSender));
        if (!IsAccountSender)
        {
            data.AddStringAttributeIfNotEmpty("sender-email", SenderEmail);
        }

        data.Add(XmlUtil.CreateAttribute("authentication-type", AuthenticationType));
        if (AuthenticationType == GmailAuthenticationType.OAuth2)
        {
            data.AddStringAttributeIfNotEmpty("client-id", ClientId);
            data.AddEncryptedXElementValue("client-secret", ClientSecret, SecretCryptKey);

            data.Add(
                XmlUtil.CreateAttribute("was-authorized", WasAuthorized));
            if (AccessDate.HasValue)
            {
                data.AddDateAttribute("access-date", AccessDate.Value);
            }

            if (OAuth2Session is not null)
            {
                data.Add(OAuth2Session.Save("OAuth2SessionToken"));
            }

            data.Add(
                XmlUtil.CreateAttribute("scope-all", ScopeAll),
                XmlUtil.CreateAttribute("scope-modify", ScopeModify),
                XmlUtil.CreateAttribute("scope-readonly", ScopeReadonly),
                XmlUtil.CreateAttribute("scope-sendemail", ScopeSendEmail));
        }

        return data;
    }

    /// <summary>
    /// Copies every setting onto the base clone. The session goes through OAuth2SessionToken.Clone,
    /// and a null session stays null.
    /// </summary>
    public override DataConnectorBase Clone()
    {
        var cloned = base.Clone<GmailDataConnector>();
        cloned.AuthenticationType = AuthenticationType;
        cloned.LoginEmail = LoginEmail;
        cloned.Domain = Domain;
        cloned.Password = Password;
        cloned.IsAccountSender = IsAccountSender;
        cloned.SenderEmail = SenderEmail;

        cloned.ClientId = ClientId;
        cloned.ClientSecret = ClientSecret;
        cloned.OAuth2Session = OAuth2Session?.Clone();
        cloned.WasAuthorized = WasAuthorized;
        cloned.AccessDate = AccessDate;

        cloned.ScopeAll = ScopeAll;
        cloned.ScopeReadonly = ScopeReadonly;
        cloned.ScopeModify = ScopeModify;
        cloned.ScopeSendEmail = ScopeSendEmail;

        return cloned;
    }

    /// <summary>
    /// Builds a two-column table. The sender row shows "Same as Login Email" when IsAccountSender
    /// is set, and the default client id gets a " (built-in)" suffix. Scopes are listed in a fixed
    /// order; for example, only Modify and All set gives "Modify, All", and no flags gives an empty
    /// value.
    /// </summary>
    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Property", "Value");
        table.AddRow("Login Email", LoginEmail);
        table.AddRow("Sender Email Address", IsAccountSender ? "Same as Login Email" : SenderEmail);
        table.AddRow("Authentication Type", AuthenticationType.GetEnumDescription()!);
        if (AuthenticationType == GmailAuthenticationType.OAuth2)
        {
            string clientIdValue = ClientId;
            if (IsDefaultClientId)
            {
                clientIdValue += " (built-in)";
            }
            table.AddRow("Client ID", clientIdValue);
            IEnumerable<string> scopes = new[]
            {
                ScopeReadonly ? "Readonly" : null,
                ScopeModify ? "Modify" : null,
                ScopeSendEmail ? "Send Email" : null,
                ScopeAll ? "All" : null,
            }.Where(static item => item is not null)!;
            table.AddRow("Scopes", string.Join(", ", scopes));
        }
    }



    public override bool ShouldDeauthOnClone
        => AuthenticationType == GmailAuthenticationType.OAuth2;

    /// <summary>
    /// Only OAuth2 connectors act here. State is deleted first, so if DeleteStateAsync throws, the
    /// session and WasAuthorized stay as they were. Basic is a no-op.
    /// </summary>
    public override async Task DeauthorizeAsync(CancellationToken token)
    {
        if (ShouldDeauthOnClone)
        {
            await DeleteStateAsync(token);
            OAuth2Session = null;
            WasAuthorized = false;
        }
    }

    /// <summary>
    /// Under OAuth2 this answers from the stored WasAuthorized flag without looking at the token;
    /// Basic defers to the base check.
    /// </summary>
    public override Task<bool> IsAuthorizedAsync(CancellationToken token)
    {
        if (AuthenticationType == GmailAuthenticationType.OAuth2)
        {
            return Task.FromResult(WasAuthorized);
        }

        return base.IsAuthorizedAsync(token);
    }

    /// <summary>
    /// A lazy iterator that yields in the order send, readonly, modify, all. It runs when
    /// BuildConfiguration passes it to the StringCollection.
    /// </summary>
    private IEnumerable<string> GetApiScopes()
    {
        if (ScopeSendEmail)
        {
            yield return Scopes.SendEmail;
        }

        if (ScopeReadonly)
        {
            yield return Scopes.Readonly;
        }

        if (ScopeModify)
        {
            yield return Scopes.Modify;
        }

        if (ScopeAll)
        {
            yield return Scopes.All;
        }
    }
}
