/*
 * Authorization handlers that each pair one requirement type, and for most handlers also a
 * resource type, with a check object, and return that check's RequirementResult as a Task. Every
 * HandleRequirementAsync builds a new check from some mix of its context, requirement and
 * resource, then passes it to Ply.TplPrimitives.runAsTask. The handler classes have no fields, and
 * all deciding happens inside the check types. Two requirement types,
 * WebPagesAuthorizationRequirement and CustomApiServerAuthorizationRequirement, each have two
 * handlers: one whose check sees only the resource, and one whose check also gets the context.
 */
using App.Connectors;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;
using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    /// <summary>
    /// Connector reads within a space. The check gets the context and the space resource but not
    /// the requirement, so fields on the requirement instance play no part in the result.
    /// </summary>
    [Serializable]
    public class SpaceWebConnectorsPermissionsAuthorizationHandler : AuthorizationHandler<SpaceWebConnectorsAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, SpaceWebConnectorsAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new ConnectorsChecks.ConnectorsReadCheck(context, resource));
        }
    }

    /// <summary>
    /// Server-wide admin policy with no resource type. Here the requirement itself is forwarded to
    /// the check along with the context.
    /// </summary>
    [Serializable]
    public class AdminPolicyServerAuthorizationHandler : AuthorizationHandler<AdminAuthorizationRequirement>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, AdminAuthorizationRequirement requirement)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new AdminChecks.AdminRequirementCheck(context, requirement));
        }
    }

    /// <summary>
    /// Only the context reaches SystemInitiatorCheck. The requirement instance is not passed on, so
    /// two different ElevateUserToWebAdminRequirement objects give the same outcome for the same
    /// context.
    /// </summary>
    [Serializable]
    public class ElevateUserToWebAdminHandler : AuthorizationHandler<ElevateUserToWebAdminRequirement>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, ElevateUserToWebAdminRequirement requirement)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SystemInitiatorChecks.SystemInitiatorCheck(context));
        }
    }

    /// <summary>
    /// General space access. The check receives the context and the space resource. Its check
    /// class, SpaceAccessHelpers.SpaceAccessRequirementCheck, is a different class from the two
    /// SpaceAccessCheck types used further down.
    /// </summary>
    [Serializable]
    public class SpaceAuthorizationHandler : AuthorizationHandler<SpaceAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, SpaceAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpaceAccessHelpers.SpaceAccessRequirementCheck(context, resource));
        }
    }

    /// <summary>
    /// This is the first of two handlers for WebPagesAuthorizationRequirement. Its check is built
    /// from the resource alone, with no context, so it depends on the space and not on the caller.
    /// </summary>
    [Serializable]
    public class WebPagesAuthorizationFeatureHandler : AuthorizationHandler<WebPagesAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebPagesAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpaceFeaturesChecks.WebPagesFeatureCheck(resource));
        }
    }

    /// <summary>
    /// This is the second WebPagesAuthorizationRequirement handler. It adds the caller's context to
    /// the resource, using SpaceAccessChecks.SpaceAccessCheck.
    /// </summary>
    [Serializable]
    public class WebPagesAuthorizationHandler : AuthorizationHandler<WebPagesAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebPagesAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpaceAccessChecks.SpaceAccessCheck(context, resource));
        }
    }

    /// <summary>
    /// This handler takes a WebSpaceResource rather than a SpaceResource. It hands the context and
    /// that resource to WebTasksAccessCheck.
    /// </summary>
    [Serializable]
    public class WebAutomationViewEnvironmentAuthorizationHandler : AuthorizationHandler<WebAutomationViewEnvironmentAuthorizationRequirement, WebSpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebAutomationViewEnvironmentAuthorizationRequirement requirement, WebSpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpacePermissionChecks.WebTasksAccessCheck(context, resource));
        }
    }

    /// <summary>
    /// The resource parameter is not given to EphemeralAccessCheck, so the result rests on the
    /// context alone, whichever space is named.
    /// </summary>
    [Serializable]
    public class WebSpacePreviewPublicUrlAuthorizationHandler : AuthorizationHandler<WebSpacePreviewPublicUrlAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebSpacePreviewPublicUrlAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpacePermissionChecks.EphemeralAccessCheck(context));
        }
    }

    /// <summary>
    /// As with the preview handler, only the context is passed. The check used is
    /// EphemeralOnlyCheck, a different check from EphemeralAccessCheck even though both are built
    /// the same way.
    /// </summary>
    [Serializable]
    public class CreateWebSpaceAuthorizationHandler : AuthorizationHandler<CreateWebSpaceAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, CreateWebSpaceAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpacePermissionChecks.EphemeralOnlyCheck(context));
        }
    }

    /// <summary>
    /// This is one of the handlers that forwards all three inputs (context, requirement and
    /// resource). The check can therefore read values carried on the requirement as well as the
    /// specific ACL item.
    /// </summary>
    [Serializable]
    public class WebSpaceAclItemAuthorizationHandler : AuthorizationHandler<WebSpaceAclItemAuthorizationRequirement, WebSpaceAclItemResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebSpaceAclItemAuthorizationRequirement requirement, WebSpaceAclItemResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpacePermissionChecks.WebSpaceAclItemRequirementCheck(context, requirement, resource));
        }
    }

    /// <summary>
    /// Context, requirement and web-space resource all go to WebSpacePermittedDomainCheck.
    /// </summary>
    [Serializable]
    public class WebSpacePermittedDomainAuthorizationHandler : AuthorizationHandler<WebSpacePermittedDomainAuthorizationRequirement, WebSpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebSpacePermittedDomainAuthorizationRequirement requirement, WebSpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpacePermissionChecks.WebSpacePermittedDomainCheck(context, requirement, resource));
        }
    }

    /// <summary>
    /// Context, requirement and web-space resource all go to WebSpaceAclRequirementCheck, for
    /// checks on the space's whole ACL rather than on a single item.
    /// </summary>
    [Serializable]
    public class WebSpaceAclAuthorizationHandler : AuthorizationHandler<WebSpaceAclAuthorizationRequirement, WebSpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebSpaceAclAuthorizationRequirement requirement, WebSpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpacePermissionChecks.WebSpaceAclRequirementCheck(context, requirement, resource));
        }
    }

    /// <summary>
    /// The requirement is forwarded but the WebSpaceResource is not, so the management check sees
    /// the context and requirement only.
    /// </summary>
    [Serializable]
    public class WebSpaceManagementAuthorizationHandler : AuthorizationHandler<WebSpaceManagementAuthorizationRequirement, WebSpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebSpaceManagementAuthorizationRequirement requirement, WebSpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpacePermissionChecks.WebSpaceManagementCheck(context, requirement));
        }
    }

    /// <summary>
    /// The users-directory check gets the context and requirement. The UsersDirectoryResource
    /// argument does not reach it.
    /// </summary>
    [Serializable]
    public class UsersDirectoryAuthorizationHandler : AuthorizationHandler<UsersDirectoryAuthorizationRequirement, UsersDirectoryResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, UsersDirectoryAuthorizationRequirement requirement, UsersDirectoryResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new UsersDirectoryChecks.UsersDirectoryCheck(context, requirement));
        }
    }

    /// <summary>
    /// This follows the same shape as the users-directory handler. The check gets the context and
    /// requirement, and the UserGroupsDirectoryResource is not passed on.
    /// </summary>
    [Serializable]
    public class UserGroupsDirectoryAuthorizationHandler : AuthorizationHandler<UserGroupsDirectoryAuthorizationRequirement, UserGroupsDirectoryResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, UserGroupsDirectoryAuthorizationRequirement requirement, UserGroupsDirectoryResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new UserGroupsDirectoryChecks.UserGroupsDirectoryCheck(context, requirement));
        }
    }

    /// <summary>
    /// This is the first of two handlers for CustomApiServerAuthorizationRequirement. Like the web
    /// pages feature handler, it builds its check from the resource alone, here through
    /// AuthorizationRequirementHandlers.ApiServerClosures.ApiServerFeatureCheck.
    /// </summary>
    [Serializable]
    public class CustomApiServerAuthorizationFeatureHandler : AuthorizationHandler<CustomApiServerAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, CustomApiServerAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new AuthorizationRequirementHandlers.ApiServerClosures.ApiServerFeatureCheck(resource));
        }
    }
    /// <summary>
    /// This is the second CustomApiServerAuthorizationRequirement handler. It pairs the context
    /// with the resource through SpaceAccessRules.SpaceAccessCheck, another check class distinct
    /// from the one in the web pages access handler.
    /// </summary>
    [Serializable]
    public class CustomApiServerAuthorizationHandler : AuthorizationHandler<CustomApiServerAuthorizationRequirement, SpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, CustomApiServerAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpaceAccessRules.SpaceAccessCheck(context, resource));
        }
    }
}
