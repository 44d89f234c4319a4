namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// Authorization requirements in the scope of the tasks collection
/// </summary>
public static class WebTaskOperations
{
    /// <summary>
    /// The view of the list of the tasks
    /// </summary>
    public static readonly IAuthorizationRequirement[] ListAllWebTasksRequirements =
        new IAuthorizationRequirement[]
           {
               new ListAllWebTasksAuthorizationRequirement()
           };

    /// <summary>
    /// Create web task
    /// </summary>
    public static readonly IAuthorizationRequirement[] CreateWebTaskRequirements =
        new IAuthorizationRequirement[]
           {
               new CreateWebTaskAuthorizationRequirement()
           };
}
