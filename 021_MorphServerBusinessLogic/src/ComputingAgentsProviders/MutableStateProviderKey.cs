using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Composite identity for a per-(space, caching-scope, user-account) mutable-state provider.
/// </summary>
/// <example>
/// <code>
/// let details =
///     { SpaceName = "single-user-app-datastore"
///       ScopeKind = RepositoryCachingScopeKind.ForUser
///       UserAccountId = Some "alice" }
///
/// let key = MutableStateProviderKey.FromCachingDetails details
///
/// printfn "kind           : %A" key.ScopeKind
/// printfn "user account id: %s" key.UserAccountId
/// printfn "as string      : %s" (key.ToString())
///
/// (* output:
///    kind           : ForUser
///    user account id: alice
///    as string      : single-user-app-datastore#ForUser(alice) *)
/// </code>
/// </example>
public readonly struct MutableStateProviderKey : IEquatable<MutableStateProviderKey> {
    /// <param name="spaceName">
    /// Repository space name, stored verbatim (not case-normalised); <c>null</c> is stored as
    /// the empty string. Equality / hash use <c>OrdinalIgnoreCase</c> so <c>Alpha</c> and
    /// <c>alpha</c> collapse to one cache slot.
    /// </param>
    /// <param name="scopeKind">
    /// <see cref="RepositoryCachingScopeKind.SharedOnly"/> for shared entries;
    /// <see cref="RepositoryCachingScopeKind.ForUser"/> for per-user entries.
    /// </param>
    /// <param name="userAccountId">
    /// Account id for <see cref="RepositoryCachingScopeKind.ForUser"/> entries; the empty string
    /// for <see cref="RepositoryCachingScopeKind.SharedOnly"/> ones. <c>null</c> is stored as the
    /// empty string.
    /// </param>
    public MutableStateProviderKey (string spaceName, RepositoryCachingScopeKind scopeKind, string userAccountId) {
        // Null is normalised here so that constructed keys compare, hash and print the same as
        // keys built with an explicit empty string.
        this.SpaceName = spaceName ?? string.Empty;
        this.ScopeKind = scopeKind;
        // A SharedOnly key with a null account and one with "" therefore collapse to the same
        // cache slot.
        this.UserAccountId = userAccountId ?? string.Empty;
    }

    public string SpaceName { get; }

    public RepositoryCachingScopeKind ScopeKind { get; }

    public string UserAccountId { get; }

    /// <summary>
    /// Build a composite cache key from a request-payload <see cref="RepositoryCachingDetails"/>.
    /// Folds <see cref="RepositoryCachingDetails.UserAccountId"/>'s F# option to the
    /// empty-string sentinel when no account id is present.
    /// <example>
    /// <code>
    /// // SharedOnly path: UserAccountId = None → folded to ""
    /// let details = { SpaceName = "shared-space"
    ///                 ScopeKind = RepositoryCachingScopeKind.SharedOnly
    ///                 UserAccountId = None }
    /// let key = MutableStateProviderKey.FromCachingDetails details
    /// assert(key.UserAccountId = "")
    /// </code>
    /// </example>
    /// </summary>
    public static MutableStateProviderKey FromCachingDetails (RepositoryCachingDetails details) {
        // Fails fast on a null payload rather than inside the property reads below.
        ArgumentNullException.ThrowIfNull(details);

        return new MutableStateProviderKey(
            details.SpaceName,
            details.ScopeKind,
            FSharpOption<string>.get_IsSome(details.UserAccountId) ? details.UserAccountId.Value : string.Empty);
    }

    /// <summary>
    /// Equality by (<see cref="SpaceName"/> case-insensitive, <see cref="ScopeKind"/>,
    /// <see cref="UserAccountId"/> case-sensitive).
    /// </summary>
    /// <example>
    /// <code>
    /// let a = MutableStateProviderKey("Space", RepositoryCachingScopeKind.ForUser, "alice")
    /// let b = MutableStateProviderKey("SPACE", RepositoryCachingScopeKind.ForUser, "alice")
    /// assert(a = b)
    /// </code>
    /// </example>
    public bool Equals (MutableStateProviderKey other) =>
        String.Equals(this.SpaceName, other.SpaceName, StringComparison.OrdinalIgnoreCase)
        && this.ScopeKind == other.ScopeKind
        && String.Equals(this.UserAccountId, other.UserAccountId, StringComparison.Ordinal);

    /// <summary>
    /// Boxed comparisons only match another MutableStateProviderKey. Null or other types give
    /// false.
    /// </summary>
    public override bool Equals (object obj) =>
        obj is MutableStateProviderKey other && this.Equals(other);

    /// <summary>
    /// Hash consistent with <see cref="Equals(MutableStateProviderKey)"/>.
    /// </summary>
    public override int GetHashCode () =>
        HashCode.Combine(
            SpaceName?.ToLowerInvariant(),
            (int)ScopeKind,
            UserAccountId);

    /// <summary>
    /// Human-readable key — <c>#SharedOnly</c> / <c>#ForUser(account)</c> — for logs, dump helpers, and
    /// exception messages.
    /// </summary>
    /// <example>
    /// <code>
    /// let key = MutableStateProviderKey("Space", RepositoryCachingScopeKind.ForUser, "alice")
    /// assert(key.ToString() = "Space#ForUser(alice)")
    /// </code>
    /// </example>
    public override string ToString () {
        // Every kind other than ForUser renders as "#SharedOnly", so a new scope kind would appear
        // shared in logs even though Equals still tells it apart.
        if (this.ScopeKind != RepositoryCachingScopeKind.ForUser) {
            return this.SpaceName + "#SharedOnly";
        }
        return this.SpaceName + "#ForUser(" + this.UserAccountId + ")";
    }
}
