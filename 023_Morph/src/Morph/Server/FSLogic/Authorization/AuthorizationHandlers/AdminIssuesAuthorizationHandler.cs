/*
 * Authorization handler for issue requirements on a space that hands the decision to
 * IssueRequirementRules.IssueEphemeralPermissionCheck.
 */
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Ply;

using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers;

[Serializable()]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public class AdminIssuesAuthorizationHandler : AuthorizationHandler<IssueAuthorizationRequirement, SpaceResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    IssueAuthorizationRequirement requirement,
    SpaceResource resource)
  {
    // Only the context and requirement go to the check, so the space resource cannot change the
    // result; Ply's runAsTask starts the check and returns its Task.
    return TplPrimitives.runAsTask<RequirementResult>(new IssueRequirementRules.IssueEphemeralPermissionCheck(context, requirement));
  }
}
