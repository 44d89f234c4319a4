/*
 * Base class for a user session. Data fixed at sign-in (IP, scope, token hash, id, issue time,
 * permissions, claims principal, identity) sits in internal fields that only code in the same
 * assembly can set, and public read-only properties expose it. State that changes over the
 * session's life (last activity IP, expiry, last renewal, session state, validity) is abstract, as
 * are renewing and closing.
 */
using System;
using Microsoft.FSharp.Core;
using System.Security.Claims;
using System.Net;
namespace Morph.Server.FSLogic.Models;

/// <summary>
/// Represents the user session.
/// </summary>
[Serializable]
public abstract class UserSessionBase {

    internal UserProtoContext userProtoContext;


    internal IPAddress signinIp;
    internal Models.UserPermissions.SignInScopes signInScope;
    internal string sessionTokenHash;
    internal UserSessionId sessionId;
    internal System.DateTime issuedOn;
    internal Models.UserPermissions.IEffectivePermissions EffectivePermissions;
    internal ClaimsPrincipal claimsPrincipal;

    internal UserIdentities.MorphUserIdentityBase UserIdentity;


    public UserSessionId Id => sessionId;
    public string SessionTokenHash => sessionTokenHash;
    public Models.UserPermissions.SignInScopes SignInScope => signInScope;
    public System.DateTime IssuedOn => issuedOn;
    public Models.UserPermissions.IEffectivePermissions Permissions => EffectivePermissions;
    public UserProtoContext UserProtoContext => userProtoContext;
    public IPAddress SigninIp => signinIp;

    public abstract IPAddress LastActivityIpAddress { get; }
    public abstract System.DateTime ValidTillUtc { get; }
    public abstract System.DateTime LastRenewal { get; }
    public abstract IdentitiesEntities.SessionState SessionState { get; }

    /// <summary>
    /// Takes the current UTC time and the caller's IP. The bool return says whether the session was
    /// renewed, and each subclass decides the rule.
    /// </summary>
    public abstract bool TryRenewSession(System.DateTime utcNow, IPAddress ipAddress);
    public abstract bool IsValid { get ; }
    public abstract void Close();

}
