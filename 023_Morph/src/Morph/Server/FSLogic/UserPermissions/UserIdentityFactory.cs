/*
 * Builds MorphUserIdentityBase values for the different kinds of caller. System and anonymous
 * identities come from the service users collection given to the constructor. A
 * password-protected-space identity comes from one fixed service user id. Real-user identities are
 * built from accounts that are verified and active. An existing real identity can also be
 * refreshed from its updated account. Each failure, whether a missing user, an unsupported user
 * kind, an inactive account or an id mismatch, throws a plain Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.UserPermissions;

[SuppressMessage("ReSharper", "ConvertClosureToMethodGroup")]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
[Serializable]
public class UserIdentityFactory : IUserIdentityFactory
{
    internal IServiceUsersCollection serviceUsersCollection;

    public UserIdentityFactory(IServiceUsersCollection serviceUsersCollection)
    {
        this.serviceUsersCollection = serviceUsersCollection;
    }

    public Tuple<MorphUserIdentityBase, UserAccountEntity> CreateSystemIdentity(UserId userId)
    {
        // A None result skips straight to the not-found exception.
        var maybeServiceUser = this.serviceUsersCollection.TryGetUser(userId);
        if (maybeServiceUser is not null)
        {
            var accountEntity = maybeServiceUser.Value;
            var email = accountEntity.UserName;
            // The display name falls back to the raw user name when no full name is set.
            var username = accountEntity.FullName is not null ? accountEntity.FullName.Value : accountEntity.UserName._value;
            var userIdentifier = accountEntity.UserId;
            // Only Anonymous and System kinds are accepted, and both get an empty group list. Any
            // other kind throws.
            MorphUserIdentityBase identity = accountEntity.UserKind.Tag switch
            {
                UserKind.Tags.Anonymous => new AnonymousUserIdentity(email, username, userIdentifier, ArrayModule.Empty<UserGroupId>()),
                UserKind.Tags.System => new SystemUserIdentity(email, username, userIdentifier, ArrayModule.Empty<UserGroupId>()),
                _ => throw new Exception("Not supported UserKind")
            };

            return new Tuple<MorphUserIdentityBase, UserAccountEntity>(identity, accountEntity);
        }

        throw new Exception($"User {userId._id.ToString()} not found in service users");
    }

    public Tuple<MorphUserIdentityBase, UserAccountEntity> CreateLegacyIdentity(IServerSpace serverSpace)
    {
        // The same fixed service user id is looked up on every call, whatever the space.
        var maybeServiceUser = this.serviceUsersCollection.TryGetUser(UserId.FromString("usr_0a235b4682624eda99197a9ae7905de7"));
        if (maybeServiceUser is not null)
        {
            var accountEntity = maybeServiceUser.Value;
            var email = accountEntity.UserName;
            var knownSpaceName = serverSpace.Name;
            var userId = accountEntity.UserId;
            // Only the PwdSpaceLegacy kind is accepted. The identity is bound to the given space's
            // name.
            MorphUserIdentityBase identity = accountEntity.UserKind.Tag switch
            {
                UserKind.Tags.PwdSpaceLegacy => new PasswordProtectedSpaceIdentity(email, userId, serverSpace.Name, ArrayModule.Empty<UserGroupId>()),
                _ => throw new Exception("Not supported UserKind")
            };

            return new Tuple<MorphUserIdentityBase, UserAccountEntity>(identity, accountEntity);
        }

        throw new Exception($"User {UserId.FromString("usr_0a235b4682624eda99197a9ae7905de7")._id.ToString()} not found in service users");
    }

    public MorphUserIdentityBase CreateRealIdentity(UserAccountEntity userAccount, IdPType idPType, FSharpOption<UserLoginId> userLoginId, IdPId idPId, UserGroupId[] userGroups)
    {
        // Precondition: the account state must be Verified with an Active item, otherwise no
        // identity is built.
        if (!IsVerifiedAndActive(userAccount)) throw new Exception("User account is not verified and active. Unable to create identity");
        return new RealUserIdentity(userAccount.UserName, userAccount.UserId, userGroups, idPType, idPId, userAccount.FullName, userAccount.Email);
    }

    /// <summary>
    /// Refreshes account-derived fields (name, full name, e-mail) while keeping the sign-in details
    /// (provider type, login id, IdP id, groups) from the existing identity.
    /// </summary>
    public MorphUserIdentityBase RecreateFromAccountWithIdentity(MorphUserIdentityBase identity, UserAccountEntity userAccount)
    {
        if (!IsVerifiedAndActive(userAccount)) throw new Exception("User account is not verified and active. Unable to create identity");
        if (identity is RealUserIdentity realUserIdentity)
        {
            // Throws rather than merging one user's sign-in details with another user's account
            // data.
            if (!realUserIdentity.UserId.Equals(userAccount.UserId))
                throw new Exception($"User account {userAccount.UserId._id.ToString()} does not match identity userId {realUserIdentity.UserId._id.ToString()}");
            return new RealUserIdentity(userAccount.UserName, userAccount.UserId, identity.UserGroupIds, identity.AuthProviderType, identity.IdPId, userAccount.FullName, userAccount.Email);
        }

        // Non-real identities come back unchanged, but only after the verified and active check
        // has passed.
        return identity;
    }

    /// <summary>
    /// The &amp;&amp; means Item is read only when the state is Verified.
    /// </summary>
    private static bool IsVerifiedAndActive(UserAccountEntity userAccount) =>
        userAccount.State.IsVerified && userAccount.State.Item.IsActive;
}
