/*
 * Handler for the execution requirement on a space task, the only handler shown that takes
 * SpecificTaskExecutionRequirement, using the SpecificTaskExecutionClosure rule object.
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
public class SpecificTaskExecutionAuthorizationHandler : AuthorizationHandler<SpecificTaskExecutionRequirement, SpaceTaskResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    SpecificTaskExecutionRequirement requirement,
    SpaceTaskResource resource)
  {
    // It shares the SpaceTaskResource type with SpaceSpecificTaskAuthorizationHandler but pairs it
    // with an execution requirement; all three inputs are forwarded.
    return TplPrimitives.runAsTask<RequirementResult>(new AuthorizationRequirementHandlers.TaskExecutionRequirementClosures.SpecificTaskExecutionClosure(context, requirement, resource));
  }
}
