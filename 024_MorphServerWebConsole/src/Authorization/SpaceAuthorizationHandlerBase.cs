/*
 * A shared gate for space-scoped authorization handlers. A derived handler's HandleRequirement
 * runs only when the resource has a space and the user passes that space's authentication
 * restriction. The gate accepts three kinds of space. Anonymous spaces pass for anyone. Password
 * spaces pass when the user's signed-in space identity names this space. Windows-authenticated
 * spaces pass when they list the user or one of the user's groups. HandleRequirementAsync is
 * sealed, so derived handlers cannot bypass this gate.
 */
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.Authorization
{
    public abstract class SpaceAuthorizationHandlerBase<TRequirenment, TResource> :
        AuthorizationHandler<TRequirenment, TResource>
        where TRequirenment : IAuthorizationRequirement
        where TResource : ResourceBase
    {
        internal abstract Task HandleRequirement(AuthorizationHandlerContext context, TRequirenment requirement,
            TResource resource);

        private bool ValidateAccessToAnonOrPasswordProtectedSpace(AuthorizationHandlerContext context,
            TResource resource)
        {
            var user = context.User;
            var passwordProtectedSpaceIdentity = user?.Identity?.AsPasswordProtectedSpaceOrDefault();


            // && binds tighter than ||, so the identity checks apply only to the Password case,
            // and an anonymous space passes even for a null user. Space names are compared in
            // their normalized form.
            var result = resource.Space.SpaceSecurity.SpaceAuthentication.AccessRestriction ==
                          SpaceAccessRestriction.Anonymous ||
                          resource.Space.SpaceSecurity.SpaceAuthentication.AccessRestriction ==
                          SpaceAccessRestriction.Password && passwordProtectedSpaceIdentity != null &&
                          passwordProtectedSpaceIdentity.SpaceNameNormalized ==
                          resource.Space.NameNormalized;

            return result;
        }

        private bool ValidateAccessToWindowsAuthSpace(AuthorizationHandlerContext context, TResource resource)
        {
            {
                var user = context.User;
                var userIdentity = user?.Identity?.AsDomainUserIdentityOrDefault();

                if (userIdentity == null)
                {
                    return false;
                }

                // A domain identity alone is not enough: the space's authentication must be the
                // Windows type that holds the allowed users and groups.
                if (!(resource.Space.SpaceSecurity.SpaceAuthentication is WindowsSpaceAuthentification
                    windowsSpaceAuthentification))
                {
                    return false;
                }


          
                // The user passes if their own SID is a key in Users, or if any of their group
                // SIDs is a key in Groups.
                var result = windowsSpaceAuthentification.Users.ContainsKey(userIdentity.UserSid) ||
                             userIdentity.UserGroupsSid.Any(x => windowsSpaceAuthentification.Groups.ContainsKey(x));

                return result;
            }
        }

        private bool CanBeAppliedTo(AuthorizationHandlerContext context, TResource resource)
        {
            // The Windows check runs only when the anonymous/password check has already failed.
            var result = ValidateAccessToAnonOrPasswordProtectedSpace(context, resource) ||
                         ValidateAccessToWindowsAuthSpace(context, resource);

            return result;
        }

        protected sealed override Task HandleRequirementAsync(AuthorizationHandlerContext context,
            TRequirenment requirement, TResource?
                resource)
        {
            // A missing resource or space leaves the requirement unmet without throwing.
            if (resource?.Space == null)
            {
                return Task.CompletedTask;
            }

            // A user rejected by the space's authentication gets neither success nor failure from
            // this handler.
            if (!CanBeAppliedTo(context, resource))
            {
                return Task.CompletedTask;
            }

            return HandleRequirement(context, requirement, resource);
        }
    }
}
