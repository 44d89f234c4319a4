/*
 * Composes a user's effective permissions for spaces from role assignments and each space's access
 * configuration, which maps role names to grants and scopes. ComposeEffectivePermissionsAsync
 * hands the whole job to composeEffectivePermissions synchronously. composeForSpace handles one
 * space. It looks up the space's config by normalized name and merges assigned and additional
 * roles. Each role keeps its mapped grant unconditionally, but its mapped scope only when the
 * sign-in scopes include that scope.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.ServerConfiguration.Models.Common;
using Unit = Microsoft.FSharp.Core.Unit;


namespace Morph.Server.FSLogic.UserPermissions;

[Serializable]
public partial class EffectiveUserPermissionsComposer : IEffectiveUserPermissionsComposer
{
    public async Task<SpaceEffectivePermissions[]> ComposeEffectivePermissionsAsync(UserRolesPerScope userRolesPerScope, SignInScopes signInScopes)
    {
        // No awaiting happens, so the returned task is already complete.
        return this.composeEffectivePermissions(userRolesPerScope, signInScopes);
    }

    [SuppressMessage("ReSharper", "RedundantCast")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    internal FSharpOption<SpaceEffectivePermissions> composeForSpace(string spaceNameNormalized, FSharpOption<RoleEntity[]> assignedRoles, FSharpOption<RoleEntity[]> additionalRoles, SignInScopes signInScopes)
    {
        // A set, so a role that appears in both role lists contributes each permission once, as
        // far as SpaceRolePermission equality allows.
        var flattenedPermissions = new HashSet<SpaceRolePermission>();
        FSharpOption<ServerSpaceAccessConfig> maybeSpaceConfig;
        // A space with no access config yields None rather than an empty permission set.
        if (this.spacesAccessDict.TryGetValue(spaceNameNormalized, out var access)) maybeSpaceConfig = FSharpOption<ServerSpaceAccessConfig>.Some(access); else maybeSpaceConfig = null;
        if (maybeSpaceConfig is not null)
        {
            // A None role list counts as empty, so either list may be absent.
            var arg = assignedRoles switch { null => ArrayModule.Empty<RoleEntity>(), var roles => roles.Value };
            var arg_1 = additionalRoles switch { null => ArrayModule.Empty<RoleEntity>(), var roles_1 => roles_1.Value };
            var allRoles = ResizeArray.append(arg, (IEnumerable<RoleEntity>)arg_1);
            var flattenedScopes = this.flattenScopes(maybeSpaceConfig.Value.ScopesToRolesMapping);
            var flattenedGrants = this.flattenGrants(maybeSpaceConfig.Value.GrantsToRolesMapping);
            foreach (var role in allRoles)
            {
                var name = role.RoleName;
                // Grant lookup is skipped when the config has no grant mapping at all.
                if (maybeSpaceConfig.Value.GrantsToRolesMapping is not null)
                {
                    var maybeGrant = flattenedGrants.ContainsKey(name) switch
                    {
                        true => FSharpOption<SpaceGrant>.Some(flattenedGrants[name]),
                        _ => null
                    };
                    if (maybeGrant is not null)
                        flattenedPermissions.Add(new SpaceRolePermission.Grant(name, maybeGrant.Value));
                }

                FSharpOption<SpaceScope> maybeScope;
                if (maybeSpaceConfig.Value.ScopesToRolesMapping is not null)
                {
                    if (flattenedScopes.ContainsKey(name)) maybeScope = FSharpOption<SpaceScope>.Some(flattenedScopes[name]); else { maybeScope = null; }
                }
                else
                {
                    maybeScope = null;
                }
                // Scopes are filtered by the sign-in scopes but grants are not. For example, a
                // role mapped to scope S and grant G keeps only G when S is not among the sign-in
                // scopes.
                if (maybeScope is not null && signInScopes.Any(maybeScope.Value))
                    flattenedPermissions.Add(new SpaceRolePermission.Scope(name, maybeScope.Value));
            }
            // Permission order follows set enumeration, not role order.
            var effectivePermissions = new SpaceEffectivePermissions(spaceNameNormalized, flattenedPermissions.ToArray());
            return FSharpOption<SpaceEffectivePermissions>.Some(effectivePermissions);
        }
        else
            return null;
    }
}
