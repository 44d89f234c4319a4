/*
 * Exposes the requirement set for the space status operation as a one-element array built from
 * SpaceOperationName.Status and shared by all users of the field.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Space related authorization requirements
/// </summary>
public partial class SpaceOperations
{
    public static readonly IAuthorizationRequirement[] StatusRequirements =
       new IAuthorizationRequirement[]
          {
              new SpaceAuthorizationRequirement(SpaceOperationName.Status)
          };
}
