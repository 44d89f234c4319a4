using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

/// <summary>
/// Class containing information about Renmerix Server session
/// </summary>
public class ServerInfo
{
    /// <summary>
    /// Starts as None rather than null, so callers reading ServerId before a server is identified
    /// get a defined value.
    /// </summary>
    private CSContracts.ServerLink.ServerIdentifier _serverId = CSContracts.ServerLink.ServerIdentifier.None;
    /// <summary>
    /// Initialised to an empty list so readers can enumerate without a null check, although the
    /// setter can still replace it with null.
    /// </summary>
    private List<IdentityProviderBase> _authConfigurations = new();
    /// <summary>
    /// Left at the enum's default value until a status is assigned.
    /// </summary>
    private ServerStatus _serverStatus;

    /// <summary>
    /// Returns a new instance of ServerInfo
    /// </summary>
    public ServerInfo()
    {

    }

    /// <summary>
    /// Returns server ID
    /// </summary>
    public CSContracts.ServerLink.ServerIdentifier ServerId
    {
        get { return _serverId; }
        set {  _serverId = value; }
    }

    /// <summary>
    /// Returns list of auth configurations
    /// </summary>
    public List<IdentityProviderBase> AuthProviders
    {
        get { return _authConfigurations; }
        // The setter stores the caller's list reference, so later changes to that list show
        // through this property.
        set  { _authConfigurations = value; }
    }

    /// <summary>
    /// Status of the connected Renmerix Server
    /// </summary>
    public ServerStatus ServerStatus
    {
        get { return _serverStatus; }
        set { _serverStatus = value; }
    }
}

/// <summary>
/// Class containing information about Renmerix Server user
/// </summary>
public class ServerSessionInfo
{
    /// <summary>
    /// Both flags start false, so a fresh instance describes an unresolved but not expired session.
    /// </summary>
    private bool _isRealUser = false;
    private bool _isWrongSession = false;
    private List<IdentityProviderBase> _providers = new List<IdentityProviderBase>();
    /// <summary>
    /// Starts empty rather than null, matching the unresolved state of IsRealUser.
    /// </summary>
    private string _userName = String.Empty;

    /// <summary>
    /// Returns a new instance of ServerSessionInfo
    /// </summary>
    public ServerSessionInfo()
    {

    }

    /// <summary>
    /// Authentication providers available for the server pointed to by the RenmerixServerLink
    /// </summary>
    public List<IdentityProviderBase> Providers
    {
        get { return _providers; }
        // Like AuthProviders on ServerInfo, this keeps the reference supplied rather than a copy.
        set { _providers = value; }
    }

    /// <summary>
    /// The resolved username as Renmerix Server understands is based on the supplied authentication data and the response from an IDP.
    /// </summary>
    public string UserName
    {
        get { return _userName; }
        set { _userName = value; }
    }

    /// <summary>
    /// True only when a real user has been resolved
    /// </summary>
    public bool IsRealUser
    {
        get { return _isRealUser; }
        set { _isRealUser = value; }
    }

    /// <summary>
    /// This will be true if any cookies, tokens or user are expired
    /// </summary>
    public bool IsWrongSession
    {
        get { return _isWrongSession; }
        set { _isWrongSession = value; }
    }
}
