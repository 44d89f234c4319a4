/*
 * Handler for issue requirements on a space using IssueRequirementRules.IssuePermissionCheck;
 * AdminIssuesAuthorizationHandler and IssuesFeatureAuthorizationHandler take the same requirement
 * and resource types.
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
public class IssuesAuthorizationHandler : AuthorizationHandler<IssueAuthorizationRequirement, SpaceResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    IssueAuthorizationRequirement requirement,
    SpaceResource resource)
  {
    // Unlike the admin variant, this check also receives the space resource, so the space can
    // change the result.
    return TplPrimitives.runAsTask<RequirementResult>(new IssueRequirementRules.IssuePermissionCheck(context, requirement, resource));
  }
}
