/*
 * Evaluates what a signed-in user may do, returning EffectivePermissions as either a success with
 * per-space permissions or a failure reason. EvaluateAsync first asks the aggregated roles service
 * for the roles assigned to the account. For real users those roles also come through the user's
 * groups. It then either makes the user admin of every space those roles are assigned for, or
 * passes the roles and sign-in scopes to the composer to filter space by space.
 * CalculateEphemeralUserPermissions works without I/O, turning server-wide scopes and grants into
 * a distinct set of server-level permissions that depends on the identity provider type.
 * PreEvaluateAsync wraps the given server-wide permissions without any role query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.ServerConfiguration.Models.Common;
using Unit = Microsoft.FSharp.Core.Unit;


namespace Morph.Server.FSLogic.UserPermissions;

[Serializable]
public class EffectivePermissionsEvaluator : IEffectivePermissionsEvaluator
{
    internal bool isSpaceListingEnabled;
    /// <summary>
    /// Used only when the sign-in scopes are non-empty and none of them is a server-admin scope.
    /// </summary>
    internal IEffectiveUserPermissionsComposer effectiveUserPermissionsComposer;
    internal IAggregatedAssignedRolesQueryService aggregatedAssignedRolesQueryService;


    public async Task<EffectivePermissions> EvaluateAsync(MorphUserIdentityBase userIdentity, UserAccountEntity userAccount, SignInScopes signInScopes)
    {
        EntityListQueryResult<RoleEntity> maybeAssignedRoles;
        // Only a RealUserIdentity carries group ids, so for every other identity kind only roles
        // assigned directly to the account are found.
        if (userIdentity is RealUserIdentity realUserIdentity)
            maybeAssignedRoles = await this.aggregatedAssignedRolesQueryService.QueryAssignedRolesForUserAsync(userAccount, (realUserIdentity).UserGroupIds);
        else
            maybeAssignedRoles = await this.aggregatedAssignedRolesQueryService.QueryAssignedRolesForUserAsync(userAccount, FSharpList<UserGroupId>.Empty);
        EntityListQueryResult<SpaceEffectivePermissions> effectivePermissions;
        // Any tag other than EntitiesList ends evaluation early. Not-found, query-failed and
        // unknown tags all become AssignedRolesInconsistency, and cancellation becomes Canceled.
        switch (maybeAssignedRoles.Tag)
        {
            case EntityListResultTag.EntityListEntityNotFound:
                {
                    return new EffectivePermissions.Failed(EffectivePermissionsFailReason.AssignedRolesInconsistency());
                }
            case EntityListResultTag.EntityListQueryFailed:
                {
                    return new EffectivePermissions.Failed(EffectivePermissionsFailReason.AssignedRolesInconsistency());
                }
            case EntityListResultTag.EntitiesList:
                {
                    EntityListQueryResult<SpaceEffectivePermissions> effectivePermissions_2;
                    // An empty scope set or any server-admin scope skips composition and yields
                    // one AdminForSpace per role, without removing duplicates. For example, roles
                    // assigned for spaces a, a and b give three entries.
                    if (signInScopes.Length == 0 || Enumerable.Any(signInScopes, x => x.IsServerAdmin))
                        effectivePermissions_2 = EntityListQueryResult<SpaceEffectivePermissions>.NewEntitiesList(Enumerable.ToArray(Enumerable.Select(maybeAssignedRoles._data, x => new SpaceEffectivePermissions.AdminForSpace(x.SpaceNameRoleIsAssignedFor))));
                    else
                        effectivePermissions_2 = EntityListQueryResult<SpaceEffectivePermissions>.NewEntitiesList(await this.effectiveUserPermissionsComposer.ComposeEffectivePermissionsAsync(new Models.UsersManagementModels.UserRolesPerScope(Enumerable.ToArray(maybeAssignedRoles._data)), signInScopes));
                    effectivePermissions = effectivePermissions_2; break;
                }
            case EntityListResultTag.EntityListCanceled:
                {
                    return new EffectivePermissions.Failed(EffectivePermissionsFailReason.Canceled.Instance);
                }
            default:
                {
                    return new EffectivePermissions.Failed(EffectivePermissionsFailReason.AssignedRolesInconsistency());
                }
        }
        EffectivePermissions permissions;
        // Both branches above build the list with NewEntitiesList, so in practice this switch
        // takes the EntitiesList arm. The other arms repeat the failure mapping of the first
        // switch.
        switch (effectivePermissions.Tag)
        {
            case EntityListResultTag.EntityListEntityNotFound:
                {
                    permissions = new EffectivePermissions.Failed(EffectivePermissionsFailReason.AssignedRolesInconsistency());
                    break;
                }
            case EntityListResultTag.EntityListQueryFailed:
                {
                    permissions = new EffectivePermissions.Failed(EffectivePermissionsFailReason.AssignedRolesInconsistency());
                    break;
                }
            case EntityListResultTag.EntitiesList:
                {
                    // The success result is keyed by the identity's UserId, not by the account's.
                    permissions = new EffectivePermissions.Success(userIdentity.UserId, effectivePermissions._data);
                    break;
                }
            case EntityListResultTag.EntityListCanceled:
                {
                    permissions = new EffectivePermissions.Failed(EffectivePermissionsFailReason.Canceled.Instance);
                    break;
                }
            default:
                {
                    permissions = new EffectivePermissions.Failed(EffectivePermissionsFailReason.AssignedRolesInconsistency());
                    break;
                }
        }

        return permissions;
    }

    public EphemeralUserPermissions CalculateEphemeralUserPermissions(ServerWideUserPermission[] serverWideUserPermissions, IdPType idPType, SignInScopes signInScopes)
    {
        // Server-admin status here depends only on whether SignInScope.ServerAdmin is in the set
        // of possible scope values.
        var isServerAdmin = SetModule.Contains(SignInScope.ServerAdmin, signInScopes.SignInScopesPossibleValues);
        // Lazily yields the permissions derived from scopes first and those derived from grants
        // second. Duplicates are removed afterwards.
        IEnumerable<EphemeralUserPermission> calculatedPermissions()
        {
            foreach (var scopeGrant in serverWideUserPermissions.Where(x => x.IsScope).Cast<ServerWideUserPermission.Scope>())
            {
                yield return new EphemeralUserPermission.ServerScope(scopeGrant.Item1);
                // A read-data-spaces scope also implies list-data-spaces, but only for a
                // server-admin sign-in.
                if (scopeGrant.Item1.IsScope_CanReadDataSpacesGrant)
                    if (isServerAdmin)
                        yield return new EphemeralUserPermission.ServerScope(SpaceServerWideScope.Scope_CanListDataSpaces);
            }

            foreach (var serverWideUserPermission in serverWideUserPermissions.Where(x => x.IsGrant).Cast<ServerWideUserPermission.Grant>())
            {
                yield return new EphemeralUserPermission.ServerGrant(serverWideUserPermission.Item.Name);
                // A ServerAdmin grant adds the read scope for Password or MasterKey providers and
                // only the list scope for other providers. Example: input [Scope read, Grant
                // ServerAdmin] with a Password provider and an admin sign-in yields read, list,
                // the grant and read again, which reduces to three after Distinct.
                if (serverWideUserPermission.Item.IsGrant_ServerAdmin)
                    if (idPType.IsPassword || idPType.IsMasterKey)
                        yield return new EphemeralUserPermission.ServerScope(SpaceServerWideScope.Scope_CanReadDataSpacesGrant);
                    else
                        yield return new EphemeralUserPermission.ServerScope(SpaceServerWideScope.Scope_CanListDataSpaces);
            }
        }
        // Distinct keeps the first occurrence of each equal permission, in yield order.
        var array = ArrayModule.OfSeq(SeqModule.Distinct(calculatedPermissions()));
        return new EphemeralUserPermissions(array);
    }

    public Task<EffectivePermissions> PreEvaluateAsync(UserGroupId[] userGroups, ServerWideUserPermission[] serverWideUserPermission, IdPType idPType, SignInScopes signInScope)
    {
        // Completes synchronously. Only the server-wide permissions are carried into the
        // PreEvaluated result.
        return Task.FromResult<EffectivePermissions>(new EffectivePermissions.PreEvaluated(serverWideUserPermission));
    }
}
