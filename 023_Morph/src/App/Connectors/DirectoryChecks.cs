using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors {
  /// <summary>
  /// The users directory: its look-ups serve the identity management pages, which are the web
  /// administrator's (AdminAccess), so a web administrator (IsServerWebAdmin) runs every operation of it; for
  /// any other caller no space grant names the directory, and the check passes on.
  /// </summary>
  internal static class UsersDirectoryChecks {
    [Serializable()]
    internal sealed class UsersDirectoryCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      public UsersDirectoryAuthorizationRequirement requirement;

      internal UsersDirectoryCheck(AuthorizationHandlerContext context, UsersDirectoryAuthorizationRequirement requirement) {
        this.context = context;
        this.requirement = requirement;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        if (context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin)
          return new Ply<RequirementResult>(RequirementResult.Authorize);
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }

  /// <summary>
  /// The user groups directory, as the users directory: every operation for a web administrator.
  /// </summary>
  internal static class UserGroupsDirectoryChecks {
    [Serializable()]
    internal sealed class UserGroupsDirectoryCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      public UserGroupsDirectoryAuthorizationRequirement requirement;

      internal UserGroupsDirectoryCheck(AuthorizationHandlerContext context, UserGroupsDirectoryAuthorizationRequirement requirement) {
        this.context = context;
        this.requirement = requirement;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        if (context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin)
          return new Ply<RequirementResult>(RequirementResult.Authorize);
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }
}
