/*
 * Holds the settings of a Teams bot connection that gets tokens by the OAuth2 client-credentials
 * flow from the Bot Framework token endpoint. Client ID and secret start as built-in defaults. The
 * access token is kept in the Token property and, when mutable state is available and enabled,
 * also in mutable state, which SaveSessionToken writes and both GetSessionToken overloads consult
 * first. Read, Save and Clone carry the client ID, secret, token and custom-bot flag, while the
 * generated documentation shows only the name and client ID.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.OAuth2;
using Morph.CSContracts.RateLimiting;
using Morph.CSContracts.Util;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

[SystemAttribute(KnownSystem.Teams)]
[LogicOwner(CodeOwners.Eugene_Zaltezo)]
[UiOwner(CodeOwners.Eugene_Zaltezo)]
[DisplayName("Teams Bot")]
[DataConnectorClass(ClassName, "TeamsBot connector", CategoryName)]
public class TeamsBotDataConnector : DataConnectorBase, IOAuth2DataConnector
{
    public new const string ClassName = "TeamsBot";
    public const string CategoryName = "Microsoft";
    public const string DefaultClientId = "<default-client-id>";
    public const string DefaultClientSecret = "<default-client-secret>";
    private bool useCustomBot;
    private string? token;
    private string clientId = DefaultClientId;
    private string clientSecret = DefaultClientSecret;
    private readonly bool isOAuth2AuthType = true;
    /// <summary>
    /// Built on the first access to Throttle.Value and then reused by every caller of this
    /// connector instance.
    /// </summary>
    private readonly Lazy<IThrottle> throttle = new(() => new FixedWindowSlidingThrottleWithPerMinuteAndPerHour(25, 300, 18000));

    public TeamsBotDataConnector()
    {
        // Opts in to mutable state, so a token stored by SaveSessionToken can be read back by
        // GetSessionToken when a state provider is available.
        UseMutableState = true;
    }

    public string ClientId
    {
        get => clientId;
        set => clientId = value;
    }

    public string ClientSecret
    {
        get => clientSecret;
        set => clientSecret = value;
    }

    public bool UseCustomBot
    {
        get => useCustomBot;
        set => useCustomBot = value;
    }

    public string? Token
    {
        get => token;
        set => token = value;
    }

    public bool IsOAuth2AuthType => isOAuth2AuthType;

    public OAuth2Configuration OAuth2Configuration => new()
    {
        ClientId = ClientId,
        ClientSecret = ClientSecret,
        TokenUrl = "https://login.microsoftonline.com/botframework.com/oauth2/v2.0/token",
        OAuth2FlowType = OAuth2FlowType.ClientCredentials,
        Scopes = new StringCollection(Scopes),
    };

    /// <summary>
    /// Hands the locally held Token to the helper as the fallback token, together with the
    /// mutable-state flags and the caller's allowCache choice.
    /// </summary>
    public Task<OAuth2SessionToken?> GetSessionToken(bool allowCache, CancellationToken token) => OAuth2SessionTokenHelper.GetMostRecentSessionToken(this, IsMutableStateAvailable, UseMutableState, allowCache, new OAuth2SessionToken { AccessToken = Token }, token);
    public OAuth2ClientConfiguration BuildOAuth2ClientConfiguration() => new();

    public void SaveSessionToken(OAuth2SessionToken sessionToken)
    {
        Token = sessionToken.AccessToken;
        // Updates the local Token first, then writes to mutable state with the OnlyIfNewer
        // strategy, so an older token does not replace a newer one stored there.
        SetMutableStateAsync(OAuth2SessionState.FromToken(sessionToken), CancellationToken.None, MutableStateProvider.UpdateStrategy.OnlyIfNewer);
    }

    public async Task<string?> GetSessionToken(CancellationToken token)
    {
        if (IsMutableStateAvailable && UseMutableState)
        {
            OAuth2SessionState? state = await GetMutableStateAsync<OAuth2SessionState>(allowCache: true, token: token);
            // When mutable state has no entry, the locally held Token is returned instead.
            return state == null ? Token : state.SessionToken.AccessToken;
        }
        return Token;
    }

    public Lazy<IThrottle> Throttle => throttle;
    public bool WasAuthorized => !string.IsNullOrEmpty(Token);
    public bool IsDefaultClientId => clientId.AreStringsEqualCaseInsensitive(DefaultClientId);

    public static string[] Scopes => ["https://api.botframework.com/.default"];

    public override void Read(XElement data)
    {
        base.Read(data);
        // If lsc returns null, the default client ID is used, so ClientId is never null after
        // Read; the secret on the next line follows the same rule.
        ClientId = data.lsc("clientId", DefaultClientId) ?? DefaultClientId;
        ClientSecret = data.lsc("clientSecret", DefaultClientSecret) ?? DefaultClientSecret;

        // When the default client ID is paired with the "<legacy-client-secret>" value, the secret
        // is replaced by the current DefaultClientSecret on load.
        if (ClientId == "<default-client-id>" && ClientSecret == "<legacy-client-secret>")
        {
            ClientSecret = DefaultClientSecret;
        }

        Token = data.lsc("token", "XmlMorph:ConxSecSvc");
        UseCustomBot = data.GetXAttributeBoolValue("useCustomBot", false);
    }

    public override XElement Save(string name)
    {
        XElement ret = base.Save(name);
        ret.Add(XmlUtil.CreateAttribute("useCustomBot", UseCustomBot));
        // Each lsc call gets the value and the same default that Read passes for that key.
        ret.lsc("clientId", ClientId, DefaultClientId);
        ret.lsc("clientSecret", ClientSecret, DefaultClientSecret);
        ret.lsc("token", Token, "XmlMorph:ConxSecSvc");
        return ret;
    }

    public override DataConnectorBase Clone()
    {
        TeamsBotDataConnector ret = Clone<TeamsBotDataConnector>();
        ret.ClientId = ClientId;
        ret.ClientSecret = ClientSecret;
        ret.Token = Token;
        ret.UseCustomBot = UseCustomBot;
        return ret;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        Documentation.Table table = new(2);
        subsection.Items.Add(table);
        table.AddRow("Connection name", Name);
        // A local copy, so the " (server-side)" suffix is shown in the table without being written
        // back to ClientId.
        string clientId = ClientId;
        if (IsDefaultClientId)
        {
            clientId += " (server-side)";
        }
        table.AddRow("Client ID", clientId);
    }
}
