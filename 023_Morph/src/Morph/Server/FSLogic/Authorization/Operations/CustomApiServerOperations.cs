/*
 * Holds the single requirement set for custom API server configuration: a one-element array naming
 * CustomApiServerOperationName.Configuration, built once on first use of the type.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public class CustomApiServerOperations {
  public readonly static IAuthorizationRequirement[] ConfigurationRequirements = [new CustomApiServerAuthorizationRequirement(CustomApiServerOperationName.Configuration)];
}
