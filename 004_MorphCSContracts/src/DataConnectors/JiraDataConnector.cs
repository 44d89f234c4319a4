/*
 * Holds the settings for connecting to Jira under the API key, server login, personal access token
 * or OAuth2 authentication type, and round-trips them through XML. Read and Save branch on
 * AuthenticationType and touch only that type's fields, with secrets going through the
 * protected-value helpers, while Clone copies every field whatever the type. For OAuth2 it builds
 * the authorization configuration from the client credentials and a scope list that widens when
 * FullAccess is set. It keeps the session token in OAuth2Session and loads and persists it through
 * OAuth2SessionTokenHelper.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

[DataConnectorClass(ClassName, "Jira connector")]
[SystemAttribute(KnownSystem.Jira)]
[DisplayName(ClassName)]
[UiOwner(CodeOwners.Prileren_Zaltezo)]
[LogicOwner(CodeOwners.Prileren_Zaltezo)]
public class JiraDataConnector : DataConnectorBase, IOAuth2DataConnector
{
    public const string ClassName = "Jira";

    public JiraDataConnector()
    {
        // Enabled for every instance; GetSessionToken passes this flag to the session helper along
        // with IsMutableStateAvailable.
        UseMutableState = true;
    }
    /// <summary>
    /// Read checks membership in this list to choose the default for JiraCloudOnly when the XML
    /// lacks that attribute.
    /// </summary>
    public static readonly JiraAuthenticationType[] CloudOnlyAuthTypes =
    [
        JiraAuthenticationType.ApiKey, JiraAuthenticationType.OAuth2
    ];

    public static readonly JiraAuthenticationType[] ServerOnlyAuthTypes =
    [
        JiraAuthenticationType.JiraServer, JiraAuthenticationType.PersonalAccessToken
    ];

    public const string DefaultClientId = "YOUR_JIRA_CLIENT_ID";
    public const string DefaultClientSecret = "YOUR_JIRA_CLIENT_SECRET"; 

    bool fullAccess;
    string siteId;
    string siteUrl;
    /// <summary>
    /// Credentials start empty rather than null, so the fields of a type that Read never touches
    /// stay empty strings; siteId and siteUrl start null.
    /// </summary>
    string apiKey = string.Empty;
    string userEmail = string.Empty;
    string username = string.Empty;
    string userPassword = string.Empty;
    string personalAccessToken = string.Empty;
    bool jiraCloudOnly = true;

    public bool FullAccess
    {
        get => fullAccess;
        set => fullAccess = value;
    }

    public string SiteId
    {
        get => siteId;
        set => siteId = value;
    }

    public string SiteUrl
    {
        get => siteUrl;
        set => siteUrl = value;
    }

    public string ApiKey
    {
        get => apiKey;
        set => apiKey = value;
    }

    public string UserEmail
    {
        get => userEmail;
        set => userEmail = value;
    }

    public string Username
    {
        get => username;
        set => username = value;
    }

    public string UserPassword
    {
        get => userPassword;
        set => userPassword = value;
    }

    public string PersonalAccessToken
    {
        get => personalAccessToken;
        set => personalAccessToken = value;
    }

    public bool JiraCloudOnly { get => jiraCloudOnly; set => jiraCloudOnly = value; }

    public bool IsOAuth2AuthType => AuthenticationType == JiraAuthenticationType.OAuth2;

    string clientId = DefaultClientId;
    string clientSecret = DefaultClientSecret;
    OAuth2SessionToken? oAuth2Session;
    bool wasAuthorized;
    DateTime? accessDate;
    JiraAuthenticationType authenticationType;

    public string ClientId { get => clientId; set => clientId = value; }
    public string ClientSecret { get => clientSecret; set => clientSecret = value; }
    public OAuth2SessionToken? OAuth2Session { get => oAuth2Session; set => oAuth2Session = value; }
    public bool WasAuthorized { get => wasAuthorized; set => wasAuthorized = value; }
    public DateTime? AccessDate { get => accessDate; set => accessDate = value; }
    public JiraAuthenticationType AuthenticationType { get => authenticationType; set => authenticationType = value; }

    /// <summary>
    /// Builds a new configuration on each access, so the scopes and client credentials follow their
    /// current values, including a later change to FullAccess.
    /// </summary>
    public OAuth2Configuration OAuth2Configuration => GetOAuth2Configuration();

    private OAuth2Configuration GetOAuth2Configuration()
    {
        return new OAuth2Configuration
        {
            AuthorizationUrl = "https://auth.atlassian.com/authorize",
            TokenUrl = "https://auth.atlassian.com/oauth/token",
            ClientId = ClientId,
            ClientSecret = ClientSecret,
            RedirectUri = "https://store-test.example/oauth2/callback",
            Scopes = new StringCollection(ScopeGenerator()),
            OAuth2ResponseType = OAuth2ResponseType.Code,
            OAuth2ResponseMode = OAuth2ResponseMode.None,
        };
    }

    public Task<OAuth2SessionToken> GetSessionToken(bool allowCache, CancellationToken token)
    {
        // Hands the helper both whether mutable state is available and whether it is wanted, plus
        // the session currently held in memory.
        return OAuth2SessionTokenHelper.GetMostRecentSessionToken(this, IsMutableStateAvailable, UseMutableState, allowCache, OAuth2Session, token);
    }

    public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration()
    {
        return new OAuth2ClientConfiguration();
    }

    public void SaveSessionToken(OAuth2SessionToken token)
    {
        // Waits for the save, so a failed save reaches the caller.
        SaveSessionTokenAsync(token, default).GetAwaiter().GetResult();
    }

    public Task SaveSessionTokenAsync(OAuth2SessionToken token, CancellationToken cancellationToken)
    {
        // Assigned before the persistence call, so the in-memory session already holds the new
        // token even if the returned task later faults.
        OAuth2Session = token;
        return OAuth2SessionTokenHelper.SaveOAuth2SessionStateAsync(this, token, cancellationToken);
    }

    /// <summary>
    /// Compares ignoring case, so the default ID in different casing still counts as the default.
    /// </summary>
    public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);

    /// <summary>
    /// The throttle is created on the first access to Value and then reused for the life of this
    /// connector instance.
    /// </summary>
    readonly Lazy<IThrottle> throttle = new(() => new LambdaThrottle());
    public Lazy<IThrottle> Throttle => throttle;

    public override void Read(XElement data)
    {
        base.Read(data);

        // A missing attribute gives ApiKey; this must be read first because the JiraCloudOnly
        // default and every branch below depend on it.
        AuthenticationType = XmlUtil.GetXAttributeEnumValue(data, "authenticationType", JiraAuthenticationType.ApiKey);

        // With no attribute, ApiKey or OAuth2 gives true and JiraServer or PersonalAccessToken
        // gives false.
        JiraCloudOnly = XmlUtil.GetXAttributeBoolValue(data, ConstantsXml.JiraCloudOnlyAtt, Array.IndexOf(CloudOnlyAuthTypes, AuthenticationType) >= 0);
        SiteUrl = XmlUtil.GetXAttributeValue(data, "siteUrl", true);

        // Only the branch for the current type runs; other credential properties keep whatever
        // values they had, since Read does not clear them.
        if (AuthenticationType == JiraAuthenticationType.ApiKey)
        {
            UserEmail = XmlUtil.GetXAttributeValue(data, ConstantsXml.JiraEmailAtt, true);
            ApiKey = data.ProtectedValue("APIKey", ConstantsXml.JiraApiKeyAtt);
        }

        if (AuthenticationType == JiraAuthenticationType.JiraServer)
        {
            Username = XmlUtil.GetXAttributeValue(data, ConstantsXml.JiraUsernameAtt, true);
            UserPassword = data.ProtectedValue("UserPassword", ConstantsXml.JiraUserPasswordAtt);
        }

        if (AuthenticationType == JiraAuthenticationType.OAuth2)
        {
            ClientId = XmlUtil.GetXAttributeValue(data, ConstantsXml.ClientIdAtt, true);
            ClientSecret = data.ProtectedValue("ClientSecret", ConstantsXml.ClientSecretAtt);
            AccessDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, ConstantsXml.AccessDateAtt);

            SiteId = XmlUtil.GetXAttributeValue(data, ConstantsXml.JiraSiteIdAtt, true);

            WasAuthorized = XmlUtil.GetXAttributeBoolValue(data, ConstantsXml.WasAuthorizedAtt, false);
            FullAccess = XmlUtil.GetXAttributeBoolValue(data, ConstantsXml.FullAccessAtt, false);
            // The session is replaced only when the state node exists; without it OAuth2Session
            // keeps its previous value.
            if (data.Element(ConstantsXml.OAuth2StateNode) != null)
            {
                OAuth2Session = new OAuth2SessionToken();
                OAuth2Session.Read(data.Element(ConstantsXml.OAuth2StateNode)!);
            }
        }

        if (AuthenticationType == JiraAuthenticationType.PersonalAccessToken)
        {
            PersonalAccessToken = data.ProtectedValue("PersonalAccessToken", ConstantsXml.JiraPersonalAccessTokenAtt);
        }
    }

    public override XElement Save(string name)
    {
        var a = base.Save(name);
        // JiraCloudOnly and the authentication type are always written, so reading back restores
        // them without falling to defaults; siteUrl is dropped when empty.
        a.Add(XmlUtil.CreateAttribute(ConstantsXml.JiraCloudOnlyAtt, JiraCloudOnly));
        a.AddStringAttributeIfNotEmpty("siteUrl", SiteUrl);

        a.Add(XmlUtil.CreateAttribute("authenticationType", AuthenticationType));

        // Mirrors Read: only the current type's credentials are written, so after switching type
        // and saving, the old type's credentials are left out of the XML.
        if (AuthenticationType == JiraAuthenticationType.ApiKey)
        {
            a.AddStringAttributeIfNotEmpty(ConstantsXml.JiraEmailAtt, UserEmail);
            a.ProtectedValue("APIKey", ApiKey, ConstantsXml.JiraApiKeyAtt);
        }

        if (AuthenticationType == JiraAuthenticationType.JiraServer)
        {
            a.AddStringAttributeIfNotEmpty(ConstantsXml.JiraUsernameAtt, Username);
            a.ProtectedValue("UserPassword", UserPassword, ConstantsXml.JiraUserPasswordAtt);
        }

        if (AuthenticationType == JiraAuthenticationType.OAuth2)
        {
            a.AddStringAttributeIfNotEmpty(ConstantsXml.ClientIdAtt, ClientId);
            a.ProtectedValue("ClientSecret", ClientSecret, ConstantsXml.ClientSecretAtt);
            a.Add(XmlUtil.CreateAttribute(ConstantsXml.WasAuthorizedAtt, WasAuthorized));
            a.Add(XmlUtil.CreateAttribute(ConstantsXml.FullAccessAtt, FullAccess));
            a.AddStringAttributeIfNotEmpty(ConstantsXml.JiraSiteIdAtt, SiteId);
            // AccessDate and the session node are written only when present, matching Read, which
            // leaves them unchanged when absent.
            if (AccessDate.HasValue)
            {
                a.AddDateAttribute(ConstantsXml.AccessDateAtt, AccessDate.Value);
            }
            if (OAuth2Session != null)
            {
                a.Add(OAuth2Session.Save(ConstantsXml.OAuth2StateNode));
            }
        }

        if (AuthenticationType == JiraAuthenticationType.PersonalAccessToken)
        {
            a.ProtectedValue("PersonalAccessToken", PersonalAccessToken, ConstantsXml.JiraPersonalAccessTokenAtt);
        }

        return a;
    }

    public override DataConnectorBase Clone()
    {
        // Unlike Save, every credential is copied regardless of AuthenticationType, so a clone
        // keeps the inactive types' values too.
        var clone = base.Clone<JiraDataConnector>();
        clone.JiraCloudOnly = JiraCloudOnly;
        clone.ApiKey = ApiKey;
        clone.UserEmail = UserEmail;
        clone.ClientId = ClientId;
        clone.ClientSecret = ClientSecret;
        clone.Username = Username;
        clone.UserPassword = UserPassword;
        // The session goes through its own Clone rather than being assigned, and a null session
        // stays null.
        clone.OAuth2Session = OAuth2Session?.Clone();
        clone.WasAuthorized = WasAuthorized;
        clone.FullAccess = FullAccess;
        clone.AccessDate = AccessDate;
        clone.SiteId = SiteId;
        clone.SiteUrl = SiteUrl;
        clone.AuthenticationType = AuthenticationType;
        clone.PersonalAccessToken = PersonalAccessToken;
        return clone;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);
        table.AddRow("Connection", "Web service");

        // The suffix goes only into this local copy for the table; ClientId itself is left
        // unchanged.
        var clientId = ClientId;
        if (IsDefaultClientId) { clientId += CommonsConstants.CommonsArguments.DefaultAppSuffix; }

        table.AddRow("Client ID", clientId);
    }

    private IEnumerable<string> ScopeGenerator()
    {
        // With FullAccess false this gives three scopes; with it true the two write and webhook
        // scopes follow, five in all.
        var scopes = new List<string> { "read:jira-work", "read:jira-user", "offline_access" };
        if (FullAccess) { scopes.Add("write:jira-work"); scopes.Add("manage:jira-webhook"); }
        return scopes;
    }
}
