using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.UserPermissions;

/// <summary>
/// Evaluates a user's effective permissions from the identities database: for each space, the
/// permissions of the roles assigned there to the user and (for a real sign-in) to its groups,
/// within what the sign-in scopes allow; and the web administration of an account allowed it.
/// </summary>
public sealed class DefaultEffectivePermissionsEvaluatorFactory : IEffectivePermissionsEvaluatorFactory
{
    private readonly IIdentityManagementDbContext dbContext;

    public DefaultEffectivePermissionsEvaluatorFactory(IIdentityManagementDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public IEffectivePermissionsEvaluator Create() => new Evaluator(this.dbContext);

    private sealed class Evaluator : IEffectivePermissionsEvaluator
    {
        private readonly IIdentityManagementDbContext dbContext;

        public Evaluator(IIdentityManagementDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public Task<EffectivePermissions> EvaluateAsync(MorphUserIdentityBase userIdentity, UserAccountEntity userAccount, SignInScopes signInScope)
        {
            // Only real identities pass their user groups, so group-assigned roles reach real sign-ins alone.
            var userGroups = userIdentity is RealUserIdentity ? userIdentity.UserGroupIds : Array.Empty<UserGroupId>();
            // A space password sign-in (the legacy identity) may do anything in its one space.
            if (userIdentity is PasswordProtectedSpaceIdentity legacy)
            {
                var all = Enum.GetValues<SpaceRolePermission>().Where(x => x != SpaceRolePermission.None && IsInSignInScope(x, signInScope)).ToArray();
                return Task.FromResult<EffectivePermissions>(new EffectivePermissions.Success(userIdentity.UserId,
                    new[] { new SpaceEffectivePermissions(legacy.SpaceNameNormalized, all) }, Array.Empty<EphemeralUserPermission>()));
            }

            using var scope = this.dbContext.CreateScope();
            var assigned = scope.RoleAssignmentsRepository.GetUserRolesAndGroupRolesGrouped(FSharpOption<UserId>.Some(userAccount.UserId), userGroups);
            var spaces = assigned.Items
                .Select(item => new SpaceEffectivePermissions(
                    SpaceBaseHelper.NormalizeName(item.Scope.Item),
                    scope.RolesRepository.GetByIds(item.Scope, item.RoleAssignments.Select(x => x.RoleId).Distinct())
                        .SelectMany(role => role.PermissionsConfiguration.Permissions)
                        .Where(permission => IsInSignInScope(permission, signInScope))
                        .Distinct()
                        .ToArray()))
                .ToArray();
            // The account's server-wide permission to administer the server through the web reaches a sign-in for the
            // server administration only; such a sign-in through the administrator rescue login is marked as one.
            var ephemeral = signInScope.HasScope(SignInScope.ServerAdmin)
                ? new[]
                    {
                        userAccount.UserPermissionConfiguration.ServerAdminViaWeb ? EphemeralUserPermission.ServerWebAdmin : EphemeralUserPermission.None,
                        userIdentity.AuthProviderType.IsRescueLogin ? EphemeralUserPermission.AdminRescueSignedId : EphemeralUserPermission.None,
                    }.Where(x => x != EphemeralUserPermission.None).ToArray()
                : Array.Empty<EphemeralUserPermission>();
            return Task.FromResult<EffectivePermissions>(new EffectivePermissions.Success(userIdentity.UserId, spaces, ephemeral));
        }

        /// <summary>
        /// The server-wide permissions are taken as they are; groups, provider and scopes are not used.
        /// </summary>
        public Task<EffectivePermissions> PreEvaluateAsync(UserGroupId[] userGroups, ServerWideUserPermission[] serverWidePermissions, IdPType idPType, SignInScopes signInScope) =>
            Task.FromResult<EffectivePermissions>(new EffectivePermissions.PreEvaluated(serverWidePermissions));

        /// <summary>
        /// A sign-in for the generic features keeps every permission; one for the SFTP feature alone keeps only
        /// the SFTP permissions (SignInScopePermissionsLimit.SftpFeatureLimitedScope).
        /// </summary>
        private static bool IsInSignInScope(SpaceRolePermission permission, SignInScopes signInScope) =>
            signInScope.HasScope(SignInScope.GenericFeatures)
            || (signInScope.HasScope(SignInScope.SftpFeature) && SignInScopePermissionsLimit.SftpFeatureLimitedScope.Contains(permission));
    }
}
