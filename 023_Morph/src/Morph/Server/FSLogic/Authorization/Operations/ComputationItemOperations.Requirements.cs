/*
 * Holds the authorization requirements to check for three computation item actions. Each is a
 * static readonly array wrapping one ComputationItemAuthorizationRequirement built from the
 * matching operation name. Because the class is partial, these fields sit beside any other members
 * declared under the same class name.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// Computation item related authorization requirements
/// </summary>
public partial class ComputationItemOperations
{
    /// <summary>
    /// Created once when the type is initialized and shared by every caller, so the array's
    /// contents must not be changed at runtime.
    /// </summary>
    public static readonly IAuthorizationRequirement[] GetSingleRequirements =
       new IAuthorizationRequirement[]
          {
              new ComputationItemAuthorizationRequirement(OperationNames.ComputationItemOperation.ComputationItemGetSingle)
          };

    public static readonly IAuthorizationRequirement[] GetExtendedInfoRequirements =
       new IAuthorizationRequirement[]
          {
              new ComputationItemAuthorizationRequirement(OperationNames.ComputationItemOperation.ComputationItemGetExtendedInfo)
          };

    public static readonly IAuthorizationRequirement[] CancellationRequirements =
       new IAuthorizationRequirement[]
          {
              new ComputationItemAuthorizationRequirement(OperationNames.ComputationItemOperation.ComputationItemCancellation)
          };
}
