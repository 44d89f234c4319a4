/*
 * Decides what should happen to an owner, given the current owner and a requested user id, and
 * returns NoOp, Assign, ResolveUser or NotFound. Checks run in a fixed order: first no current
 * owner, then no requested id, then a requested service user, then a requested real user looked up
 * through usersDirectory and matched against the kind of current owner. serviceUsers supplies the
 * known service-user ids and an in-memory resolver used when the owner stays the same user. A
 * lookup that finds no account gives NotFound with a core NonExisting service-user placeholder.
 * When the current owner is the core service or the system user, a missing account gives NoOp
 * instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.IdentityManagement;

public sealed class OwnerResolutionService(
    IUsersDirectoryService usersDirectory,
    IServiceUsersCollection serviceUsers
) : IOwnerResolutionService
{
    /// <summary>
    /// current is an F# option, so None arrives here as null and Case A treats it as nothing to
    /// resolve. A null requested id (Case B) hands ownership to the orphaned system service user.
    /// </summary>
    public async Task<OwnerResolution> ResolveAsync(
        InitiatorContext initiatorContext,
        FSharpOption<OwnerRef> current,
        UserId requested,
        CancellationToken cancellationToken
    )
    {
        // Case A
        if (current is null) return new OwnerResolution.NoOp();

        // Case B
        if (requested is null)
            return new OwnerResolution.Assign(
                new OwnerRef.ServiceUser(
                    new OwnerServiceUser(
                        new ServiceUserId.SystemServiceUser("morph.core.orphaned")
                    )
                )
                , OwnerReason.OrphanedInUserIdentity
            );

        // This is non-null only when the requested id matches an expected service user, and that
        // value becomes the new owner below.
        var requestedAsServiceUser = serviceUsers.TryAsExpectedServiceUser(requested);


        if (requestedAsServiceUser is not null)
        {
            // A user owner or a different service user is replaced by the requested service user.
            // If the same service user already owns it, nothing changes.
            return current.Value switch
            {
                // Case O
                OwnerRef.User => new OwnerResolution.Assign(
                    new OwnerRef.ServiceUser(new OwnerServiceUser(requestedAsServiceUser))
                    , OwnerReason.AssignedToRequestedServiceUser
                ),

                // Case P
                OwnerRef.ServiceUser prevService when !prevService.Item.Id.Equals(requestedAsServiceUser) =>  new OwnerResolution.Assign(
                    new OwnerRef.ServiceUser(new OwnerServiceUser(requestedAsServiceUser))
                    , OwnerReason.AssignedToRequestedServiceUser
                ),
                _ => new OwnerResolution.NoOp()

            };
        }

        // From here requested must be the User case, because service users returned above. Another
        // case fails at the cast, and a null Item reaches the thrown exception.
        var userIdShowsUserEntity = ((UserId.User) requested)?.Item
            ?? throw new Exception(
                @"requested shouldn't be anything other than a user because, that would be a requested service user,
                which has been handled in the previous block.!"
            );

        // the validation with the db is handled at the time a user initiates a new space (called in method initOwner' db/commit),
        // since the user requested the operation, it would have been allowed then
        var userAccount = await usersDirectory.LookupUser(
            initiatorContext,
            new Models.UsersManagementModels.LookupUsersRequest.ById(
                userIdShowsUserEntity.Id.Value
            ), cancellationToken
        );

        // Case N
        if (userAccount is null)
        {
            // An id with no account yields NotFound, carrying the core NonExisting service user as
            // the placeholder owner.
            return new OwnerResolution.NotFound(
                new OwnerRef.ServiceUser(
                    new OwnerServiceUser(
                        new ServiceUserId.ExpectedServiceUserCollection.core
                            (
                                new ServiceUserId.MorphCoreServiceId.NonExisting()
                            )
                    )
                )
            );
        }

        // Case R
        if (current.Value is OwnerRef.ServiceUser svc && !svc.Item.Id.Equals(serviceUsers.MorphoCoreService) && !svc.Item.Id.Equals(serviceUsers.MorphSystemUser))
        {
            // Case R covers any service-user owner other than the core service and the system
            // user. The user is looked up again and, if present, resolved as owner with its
            // AccountEnabledOn date, or the current UTC time when that date is null.
            return await usersDirectory.LookupUser(
                initiatorContext,
                new Models.UsersManagementModels.LookupUsersRequest.ById(userIdShowsUserEntity.Id.Value)
                , cancellationToken
            ) switch
            {
                null or { Value: null } => new OwnerResolution.NotFound(new OwnerRef.ServiceUser(
                    new OwnerServiceUser(new ServiceUserId.ExpectedServiceUserCollection.core(new ServiceUserId.MorphCoreServiceId.NonExisting())))),
                var resolvedUserInDb => new OwnerResolution.ResolveUser(new OwnerRef.User(new OwnerUser(UserToOEntity(resolvedUserInDb)
                , resolvedUserInDb.Value.AccountEnabledOn ?? DateTime.UtcNow,
                OwnerReason.ResolvedUserFromIdentity))),
            };
        }

        // Case U
        if (current.Value is OwnerRef.User u)
        {
            // Case U-1
            if (u.Item.User.Equals(userIdShowsUserEntity))
            {
                // try to resolve it just to avoid a db call. If the adapter doesn't resolve the user, it would be an exception by design
                var rslt = serviceUsers.ResolutionExpectation(current.Value).TryResolveOwner(OwnerReason.ResolvedUserFromIdentity, userIdShowsUserEntity);
                // Case U-1 resolves the owner in memory through serviceUsers. A null result means
                // the same user could not be rebuilt and is treated as an error.
                if (rslt == null)
                    throw new Exception("User entity wasn't able to be retrieved!");

                // The same user stays owner as ResolveUser. In Case U-2 below, a different user is
                // looked up and, if found, assigned with reason AssignedToRequestedUser.
                return new OwnerResolution.ResolveUser(rslt);
            }

            // Case U-2
            return await usersDirectory.LookupUser(
                initiatorContext,
                new Models.UsersManagementModels.LookupUsersRequest.ById(userIdShowsUserEntity.Id.Value)
            , cancellationToken) switch
            {
                null or { Value: null} => new OwnerResolution.NotFound(new OwnerRef.ServiceUser(new OwnerServiceUser(new ServiceUserId.ExpectedServiceUserCollection.core(new ServiceUserId.MorphCoreServiceId.NonExisting())))),
                var resolvedUserInDb => new OwnerResolution.Assign(
                    new OwnerRef.User(new OwnerUser(
                        UserToOEntity(resolvedUserInDb)
                , resolvedUserInDb.Value.AccountEnabledOn ?? DateTime.UtcNow, OwnerReason.ResolvedUserFromIdentity))
                , OwnerReason.AssignedToRequestedUser)
            };
        }

        // Only the core service and the system user reach this block, because Case R returned for
        // every other service user. Both assign the requested user when found, but return NoOp,
        // not NotFound, when missing. Example: current owner is the core service and the requested
        // user is found, giving Assign(User, AssignedToRequestedUser).
        if (current.Value is OwnerRef.ServiceUser svcU)
        {
            // Case S
            if (svcU.Item.Id.Equals(serviceUsers.MorphoCoreService))
                return await usersDirectory.LookupUser(
                        initiatorContext,
                        new Models.UsersManagementModels.LookupUsersRequest.ById(userIdShowsUserEntity.Id.Value)
                , cancellationToken) switch
                    {
                        null or { Value : null } => new OwnerResolution.NoOp(),
                        var x => new OwnerResolution.Assign(
                            new OwnerRef.User(new OwnerUser(
                                    UserToOEntity(x),
                                x.Value.AccountEnabledOn ?? DateTime.UtcNow
                                , OwnerReason.ResolvedUserFromIdentity)
                            )
                            , OwnerReason.AssignedToRequestedUser)
                    };

            // Case T
            if (svcU.Item.Id.Equals(serviceUsers.MorphSystemUser))
                return await usersDirectory.LookupUser(
                        initiatorContext,
                        new Models.UsersManagementModels.LookupUsersRequest.ById(userIdShowsUserEntity.Id.Value)
                , cancellationToken)  switch
                {
                    null or { Value: null } => new OwnerResolution.NoOp(),
                    var x => new OwnerResolution.Assign(
                            new OwnerRef.User(new OwnerUser(
                                    UserToOEntity(x),
                                x.Value.AccountEnabledOn ?? DateTime.UtcNow
                                , OwnerReason.ResolvedUserFromIdentity)
                            )
                    , OwnerReason.AssignedToRequestedUser)
                };

        }
        // Reached only for current owners that are neither the User case nor the ServiceUser case.
        return new OwnerResolution.NoOp();


        // Builds a UserAccount around a new UserAccountEntity holding the found account's id,
        // names and dates. A None option gives null.
        static UserAccount UserToOEntity(FSharpOption<Models.IdentitiesEntities.UserAccountEntity> resolvedUser) => resolvedUser != null
            ? new UserAccount(new UserAccountEntity(
                resolvedUser.Value.Id,
            resolvedUser.Value.UserPrincipalName,
            resolvedUser.Value.FirstName,
            resolvedUser.Value.LastName,
            resolvedUser.Value.DisplayName,
            resolvedUser.Value.AccountEnabledOn,
            resolvedUser.Value.Created,
            resolvedUser.Value.Modified
            )
            )
            : null;
    }
}
