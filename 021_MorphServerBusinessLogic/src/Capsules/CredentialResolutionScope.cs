using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Describes who is asking for connector credentials. Phase-2 callers identify themselves through
/// this scope so capsule eligibility matters — a signed-in user gets per-user rows when one exists,
/// everyone else falls through to the shared payload.
/// <para>
/// <see cref="SharedOnly"/> is the default for callers that have no authenticated user context
/// (migrations, system reads, anonymous flows). Phase-1 behavior.
/// </para>
/// <para>
/// <see cref="ForUser"/> binds the lookup to a specific user account; the key built downstream is
/// <c>(ConnectorId, ScopeRef=<see cref="UserAccountId"/>, RevisionKind=Runtime)</c> with
/// <c>IsCredentialCapsule=true</c>. Profiles revisions are excluded by the partial filter, so
/// profile-driver payloads stay on the shared path even when this record carries a user id.
/// </para>
/// </summary>
public sealed record CredentialResolutionScope
{
    /// <summary>
    /// Positional parameters are copied as given; nothing here checks that UserAccountId is null
    /// for SharedOnly. Use the factories to keep that pairing.
    /// </summary>
    public CredentialResolutionScope(CredentialResolutionScopeKind Kind, string? UserAccountId)
    {
        this.Kind = Kind;
        this.UserAccountId = UserAccountId;
    }

    /// <summary>
    /// The kind of credential lookup this scope requests.
    /// </summary>
    public CredentialResolutionScopeKind Kind { get; init; }

    /// <summary>
    /// Account id to scope per-user lookups against. Non-null only when
    /// <see cref="Kind"/> == <see cref="CredentialResolutionScopeKind.ForUser"/>.
    /// </summary>
    public string? UserAccountId { get; init; }

    /// <summary>
    /// Carries no user id, so downstream lookups can only reach the shared payload.
    /// </summary>
    public static CredentialResolutionScope SharedOnly() =>
        new(CredentialResolutionScopeKind.SharedOnly, UserAccountId: null);

    /// <summary>
    /// Null or empty ids are rejected so a ForUser scope always has an id to key per-user rows on.
    /// Whitespace-only ids still pass here.
    /// </summary>
    public static CredentialResolutionScope ForUser(string userId)
    {
        if (string.IsNullOrEmpty(userId))
            throw new ArgumentException("ForUser requires a non-empty user id", nameof(userId));
        return new(CredentialResolutionScopeKind.ForUser, userId);
    }

    /// <summary>
    /// Builds an initiator context from a request's ambient principal. The capsule eligibility
    /// is identity-only by design — anonymous or unauthenticated resolves to <see cref="SharedOnly"/>
    /// and any authenticated real user identity resolves to <see cref="ForUser"/> against its
    /// canonical user account id.
    /// </summary>
    public static CredentialResolutionScope FromInitiatorContext(InitiatorContext? initiatorContext)
    {
        // A null context, a non-RealUserIdentity, or an unauthenticated identity all fall to
        // SharedOnly, so a lookup without a signed-in user never reaches per-user rows.
        if (initiatorContext?.UserIdentity is not RealUserIdentity realUserIdentity || !realUserIdentity.IsAuthenticated)
            // Anonymous, unauthenticated, or non-user-bound request -> shared payload
            return SharedOnly();

        // Use the canonical user account id.
        var userId = realUserIdentity.UserId.AsString();
        // The whitespace check comes before ForUser because ForUser would accept a whitespace-only
        // id and build a per-user key from it.
        if (!string.IsNullOrWhiteSpace(userId))
            return ForUser(userId);

        // An authenticated user without a usable id is treated as anonymous rather than failing
        // the request.
        return SharedOnly();
    }

    /// <summary>
    /// Log-friendly label of the scope, e.g. <c>"ForUser(alice)"</c> or <c>"SharedOnly"</c>. Used
    /// by resolver diagnostics; do not rely on the exact format for parsing.
    /// </summary>
    public override string ToString() => Kind switch
    {
        CredentialResolutionScopeKind.ForUser => $"ForUser({UserAccountId})",
        _ => "SharedOnly"
    };
}
