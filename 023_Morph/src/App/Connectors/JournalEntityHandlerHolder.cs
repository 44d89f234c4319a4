using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    /// <summary>
    /// The rules of who may view a journal entry: an administrator every entry; a user a finished
    /// computation of a space, where the user holds the permission of its source there (a task run:
    /// see and run tasks; a catalog run: read the catalog). Other entries get no verdict here.
    /// </summary>
    internal static class JournalEntityHandlerHolder
    {
        [Serializable]
        internal sealed class JournalAdminViewRequirementRun : FSharpFunc<Unit, Ply<RequirementResult>>
        {
            public AuthorizationHandlerContext context;

            internal JournalAdminViewRequirementRun(AuthorizationHandlerContext context)
            {
                this.context = context;
            }

            public override Ply<RequirementResult> Invoke(Unit unitVar) =>
                new Ply<RequirementResult>(context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin ? RequirementResult.Authorize : RequirementResult.NotApplicable);
        }

        [Serializable]
        internal sealed class JournalUserViewRequirementRun : FSharpFunc<Unit, Ply<RequirementResult>>
        {
            public JournalUserEntityViewAuthorizationHandler @this;
            public AuthorizationHandlerContext context;
            public JournalEntityResource resource;

            internal JournalUserViewRequirementRun(JournalUserEntityViewAuthorizationHandler @this, AuthorizationHandlerContext context, JournalEntityResource resource)
            {
                this.@this = @this;
                this.context = context;
                this.resource = resource;
            }

            public override Ply<RequirementResult> Invoke(Unit unitVar) => new Ply<RequirementResult>(@this.Evaluate(context, resource));
        }

        /// <summary>
        /// The space of a journal entry: the journal keeps it by its name.
        /// </summary>
        [Serializable]
        internal sealed class SpaceByIdLookup : FSharpFunc<string, FSharpOption<IServerSpace>>
        {
            public ISpacesService spacesService;

            internal SpaceByIdLookup(ISpacesService spacesService)
            {
                this.spacesService = spacesService;
            }

            public override FSharpOption<IServerSpace> Invoke(string spaceId) => spacesService.TryGetSpace(spaceId);
        }

        internal static RequirementResult EvaluateSpaceJournalView(JournalEntityResource resource, AuthorizationHandlerContext context, IServerSpace space,
            FSharpOption<SpaceEffectivePermissions> spacePermissions, Unit unitVar)
        {
            var permission = resource.journalEventRecord.SerializedEventSource.SourceType switch
            {
                "RegularTask" => SpaceRolePermission.TasksSeeAndRun,
                "Catalog" => SpaceRolePermission.CatalogReadAssets,
                _ => SpaceRolePermission.None
            };
            return permission != SpaceRolePermission.None && spacePermissions.Value.effectivePermissions.Contains(permission)
                ? RequirementResult.Authorize
                : RequirementResult.NotApplicable;
        }
    }
}
