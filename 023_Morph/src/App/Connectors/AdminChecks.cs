using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors {
  /// <summary>
  /// Admin rights come from the IsServerWebAdmin flag; a rescue-login requirement also needs IsAdminRescueSignedIn.
  /// </summary>
  internal static class AdminChecks {
    [Serializable()]
    internal sealed class AdminRequirementCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      public AdminAuthorizationRequirement requirement;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal AdminRequirementCheck(
        AuthorizationHandlerContext context,
        AdminAuthorizationRequirement requirement
      ) {
        this.context = context;
        this.requirement = requirement;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        if (context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin) {
          if (requirement.requireRescueLogin) {
            if (context.effectivePermissions.EphemeralPermissions.IsAdminRescueSignedIn)
              return new Ply<RequirementResult>(RequirementResult.Authorize);

            // An admin without IsAdminRescueSignedIn is refused, not passed on, so no later check can grant the
            // request.
            return new Ply<RequirementResult>(RequirementResult.NewDeny(new AuthorizationFailureReason("User must be signed in via Hub Monitor")));
          }

          return new Ply<RequirementResult>(RequirementResult.Authorize);
        }

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }
}
