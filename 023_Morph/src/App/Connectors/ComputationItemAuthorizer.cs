/*
 * Decides whether a user may access a computation item, and wraps that decision as an F# function
 * for the authorization pipeline. IsComputationItemAuthorized applies a rule per computation type
 * to the user's permissions in one space, and some types also require that the user started the
 * computation. ComputationItemRequirementFunc, when invoked, looks up the user's permissions for
 * the resource's space, asks the handler to evaluate the requested operation, and wraps the
 * outcome in a Ply.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;

namespace App.Connectors
{
    internal static class ComputationItemAuthorizer
    {
        /// <summary>
        /// Returns true only when the space permissions hold the permission the computation's type
        /// calls for; the unit argument is not read. For example, a QueryComputation started by
        /// another user is refused even with QuerybooksOpenAndRunQueries.
        /// </summary>
        internal static bool IsComputationItemAuthorized(ComputationItemAuthorizationHandler handler, IUserIdentity user, ComputationItemResource resource, SpaceEffectivePermissions permissions, Unit unit)
        {
            switch (resource.computation.ComputationType)
            {
                case ComputationType.ClrTask:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun);
                case ComputationType.MorphTask:
                    if (!permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets)) { return false; }
                    // A Morph task also needs the requesting user to be its recorded initiator.
                    if (handler.isSameUser(resource.computation.InitiatorContext, user)) { return true; }
                    return false;
                case ComputationType.ETLTask:
                    // ETL tasks are refused whatever permissions the user holds.
                    return false;
                // Webhook computations need the permission to see and run tasks.
                case ComputationType.WebHookTask:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun);
                case ComputationType.QueryComputation:
                    if (!permissions.effectivePermissions.Contains(SpaceRolePermission.QuerybooksOpenAndRunQueries)) { return false; }
                    if (handler.isSameUser(resource.computation.InitiatorContext, user)) { return true; }
                    return false;
                default:
                    // Any type not listed raises an exception instead of returning false.
                    throw new Exception("Not supported ComputationType");
            }
        }

        [Serializable]
        internal sealed class ComputationItemRequirementFunc : FSharpFunc<Unit, Ply<RequirementResult>>
        {
            public ComputationItemAuthorizationHandler handler;
            public AuthorizationHandlerContext context;
            public ComputationItemAuthorizationRequirement requirement;
            public ComputationItemResource resource;

            internal ComputationItemRequirementFunc(ComputationItemAuthorizationHandler handler, AuthorizationHandlerContext context, ComputationItemAuthorizationRequirement requirement, ComputationItemResource resource)
            {
                this.handler = handler;
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override Ply<RequirementResult> Invoke(Unit unit)
            {
                FSharpOption<SpaceEffectivePermissions> permsOpt = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
                // An F# None option is null here, meaning the user has no permissions recorded in
                // that space.
                if (permsOpt == null) { return new Ply<RequirementResult>(RequirementResult.NotApplicable); }

                SpaceEffectivePermissions permissions = permsOpt.Value;
                if (handler.evaluateHasPermission(context.user, resource, permissions, requirement.operationName))
                {
                    return new Ply<RequirementResult>(RequirementResult.Authorize);
                }

                // A failed check yields NotApplicable rather than a denial, so Invoke produces
                // only Authorize or NotApplicable.
                return new Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
