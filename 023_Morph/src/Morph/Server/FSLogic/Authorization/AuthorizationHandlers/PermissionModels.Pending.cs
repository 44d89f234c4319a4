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
    [Serializable]
    public class ListAllWebTasksAuthorizationHandler : AuthorizationHandler<ListAllWebTasksAuthorizationRequirement, WebSpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, ListAllWebTasksAuthorizationRequirement requirement, WebSpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new WebTaskChecks.ListAllWebTasksCheck(context, resource));
        }
    }

    [Serializable]
    public class ListAllOrphanWebTasksAuthorizationHandler : AuthorizationHandler<ListAllOrphanWebTasksAuthorizationRequirement, WebSpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, ListAllOrphanWebTasksAuthorizationRequirement requirement, WebSpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new WebTaskChecks.ListAllOrphanWebTasksCheck(context, resource));
        }
    }

    [Serializable]
    public class CreateWebTaskAuthorizationHandler : AuthorizationHandler<CreateWebTaskAuthorizationRequirement, WebSpaceResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, CreateWebTaskAuthorizationRequirement requirement, WebSpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new WebTaskChecks.CreateWebTaskCheck(context, resource));
        }
    }

    [Serializable]
    public class WebTaskManagementAuthorizationHandler : AuthorizationHandler<WebTaskManagementAuthorizationRequirement, WebTaskResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, WebTaskManagementAuthorizationRequirement requirement, WebTaskResource resource)
        {
            // Unlike the orphan variant, the requirement is passed on, so the outcome can differ
            // per requested operation.
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new WebTaskChecks.WebTaskManagementCheck(context, requirement, resource));
        }
    }

    [Serializable]
    public class OrphanWebTaskManagementAuthorizationHandler : AuthorizationHandler<OrphanWebTaskManagementAuthorizationRequirement, OrphanWebTaskResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, OrphanWebTaskManagementAuthorizationRequirement requirement, OrphanWebTaskResource resource)
        {
            // Orphan task management passes only the resource, not the requirement. Every
            // operation on an orphan task is judged by the same check.
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new WebTaskChecks.OrphanWebTaskManagementCheck(context, resource));
        }
    }

    [Serializable]
    public class CatalogItemAuthorizationHandler : AuthorizationHandler<CatalogItemAuthorizationRequirement, CatalogItemResource>
    {
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, CatalogItemAuthorizationRequirement requirement, CatalogItemResource resource)
        {
            // Passes this handler into the check so the check can call evaluateHasPermission.
            // Renaming or changing that method's signature affects the check.
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new CatalogItemRules.CatalogItemPermissionCheck(this, context, requirement, resource));
        }

        /// <summary>
        /// Maps a catalog operation and entity kind to the single space role permission that must
        /// be in the effective set. Read, update and delete use the same permissions as create, so
        /// there are no separate read or delete permissions here. Any operation that is not create,
        /// update, read or delete returns false.
        /// </summary>
        internal bool evaluateHasPermission(CatalogItemResource resource, SpaceEffectivePermissions permissions, CatalogItemOperationName operationName)
        {
            // For create, update and read, folders and every kind that is neither folder nor file
            // need CatalogCreateStaticAssets, and files need CatalogCreateComputedAssets.
            if (operationName.IsCreate)
            {
                // The folder test comes before the file test. A kind that reports both would be
                // judged as a folder.
                if (resource.catalogEntityKind.IsFolder)
                {
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                }
                else
                {
                    if (resource.catalogEntityKind.IsFile)
                    {
                        return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateComputedAssets);
                    }
                    else
                    {
                        // Any kind other than folder or file falls back to the static-asset
                        // permission, the same as a folder.
                        return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                    }
                }
            }
            else if (operationName.IsUpdate)
            {
                if (resource.catalogEntityKind.IsFolder)
                {
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                }
                else
                {
                    if (resource.catalogEntityKind.IsFile)
                    {
                        return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateComputedAssets);
                    }
                    else
                    {
                        return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                    }
                }
            }
            else if (operationName.IsRead)
            {
                if (resource.catalogEntityKind.IsFolder)
                {
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                }
                else
                {
                    if (resource.catalogEntityKind.IsFile)
                    {
                        return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateComputedAssets);
                    }
                    else
                    {
                        return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                    }
                }
            }
            else if (operationName.IsDelete)
            {
                if (resource.catalogEntityKind.IsFolder)
                {
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                }
                else if (resource.catalogEntityKind.IsFile)
                {
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogCreateComputedAssets);
                }
            }

            // Reached for unknown operations and for deleting a kind that is neither folder nor
            // file. An empty effective permission set also ends in false through the Contains
            // checks above.
            return false;
        }
    }
}
