/*
 * Grants requests according to who initiated them. A system initiator with the SystemModule
 * subtype is authorized when its module name equals the simple name of UserSignInService. A
 * non-system initiator is authorized when IsAdminRescueSignedIn is set. Every other case returns
 * NotApplicable, so the check can grant but never refuses.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.UserSignIn;

namespace App.Connectors {
  /// <summary>
  /// System initiators pass only as the sign-in service module; other initiators need the IsAdminRescueSignedIn
  /// ephemeral flag.
  /// </summary>
  internal static class SystemInitiatorChecks {
    [Serializable()]
    internal sealed class SystemInitiatorCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal SystemInitiatorCheck(
        AuthorizationHandlerContext context
      ) {
        this.context = context;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        var a = context.initiator;
        if (a.IsSystem) {
          var b = (InitiatorType.System)a;
          SystemInitiatorDetail d = b._e;
          InitiatorSystemSubtype e = d.subtype;
          if (e.Tag == InitiatorSystemSubtype.Tags.SystemModule) {
            var g = (InitiatorSystemSubtype.SystemModule)e;
            string h = g._name;
            string f = h;
            // For a generic type, Name carries a backtick and arity such as Foo`1, so the generic
            // definition is taken first. For a non-generic type, its own Name is used.
            Type i = typeof(UserSignInService);
            Type j;
            if (i.IsGenericType)
              j = i.GetGenericTypeDefinition();
            else
              j = i;

            // string.Equals here is ordinal and case-sensitive, so a module name that differs only
            // in letter case gets NotApplicable.
            if (string.Equals(f, j.Name))
              return new Ply<RequirementResult>(RequirementResult.Authorize);

            return new Ply<RequirementResult>(RequirementResult.NotApplicable);
          }

          // Any system subtype other than SystemModule ends here.
          return new Ply<RequirementResult>(RequirementResult.NotApplicable);
        }
        else {
          if (context.effectivePermissions.EphemeralPermissions.IsAdminRescueSignedIn)
            return new Ply<RequirementResult>(RequirementResult.Authorize);
          return new Ply<RequirementResult>(RequirementResult.NotApplicable);
        }
      }
    }
  }
}
