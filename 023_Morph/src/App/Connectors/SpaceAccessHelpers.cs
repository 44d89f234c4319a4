/*
 * The Invoke logic matches SpaceAccessCheck line for line. It returns Authorize when
 * HasSpaceAccess holds for the resource's server space, and NotApplicable otherwise. It never
 * returns Deny, so a caller without access is left for other checks to decide rather than refused
 * here.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors {
  internal static class SpaceAccessHelpers {
    [Serializable()]
    internal sealed class SpaceAccessRequirementCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      public SpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal SpaceAccessRequirementCheck(
        AuthorizationHandlerContext context,
        SpaceResource resource
      ) {
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        if (context.effectivePermissions.HasSpaceAccess(resource.serverSpace))
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }
}
