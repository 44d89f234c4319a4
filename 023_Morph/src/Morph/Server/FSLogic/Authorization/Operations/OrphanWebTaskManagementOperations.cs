namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Authorization requirements in the scope of a specific orphan web task
/// </summary>
public static class OrphanWebTaskManagementOperations
{
    /// <summary>
    /// Removal is the only action on a single orphan task given here. Listing orphan tasks is
    /// checked in OrphanWebTaskOperations.
    /// </summary>
    public static readonly IAuthorizationRequirement[] RemoveOrphanWebTaskRequirements =
        new IAuthorizationRequirement[]
           {
               new OrphanWebTaskManagementAuthorizationRequirement(OrphanWebTaskManagementOperationName.RemoveOrphanWebTask)
           };
}
