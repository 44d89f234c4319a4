namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// Authorization requirements in the scope of the orphan tasks collection
/// </summary>
public static class OrphanWebTaskOperations
{
    /// <summary>
    /// The view of the list of the orphan tasks
    /// </summary>
    public static readonly IAuthorizationRequirement[] ListAllOrphanWebTaskRequirements =
        new IAuthorizationRequirement[]
           {
               new ListAllOrphanWebTasksAuthorizationRequirement()
           };
}
