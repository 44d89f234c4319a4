/*
 * Holds the one requirement set for remote file locations: a one-element array wrapping
 * RemoteFilesOperationName.AccessRemoteLocations in a RemoteFilesAuthorizationRequirement, created
 * once per type.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public class RemoteFilesOperations
{
  #region Operations

  public readonly static IAuthorizationRequirement[] AccessRemoteLocationsRequirements = [new RemoteFilesAuthorizationRequirement(RemoteFilesOperationName.AccessRemoteLocations)];

  #endregion
}
