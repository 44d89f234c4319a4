/*
 * Authorizes a request when the caller's effective permissions report access to the resource's
 * server space. Otherwise it returns NotApplicable rather than Deny, so lacking access does not by
 * itself refuse the request.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors {
  internal static class SpaceAccessChecks {
    [Serializable()]
    internal sealed class SpaceAccessCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      public SpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal SpaceAccessCheck(
        AuthorizationHandlerContext context,
        SpaceResource resource
      ) {
        this.context = context;
        this.resource = resource;
      }

      /// <summary>
      /// The context and resource fields are read only at invoke time, so the answer reflects what
      /// they hold then.
      /// </summary>
      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        if (context.effectivePermissions.HasSpaceAccess(resource.serverSpace))
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }
}
