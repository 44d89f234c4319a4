namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Authorization requirements related to the WebSpace Pages service
/// </summary>
public partial class WebPagesOperations
{
    /// <summary>
    /// The only set in this class. It carries the SeeWebPages name to the shared web pages
    /// requirement.
    /// </summary>
    public static readonly IAuthorizationRequirement[] SeeWebPagesRequirements =
        new IAuthorizationRequirement[]
            {
                new WebPagesAuthorizationRequirement(WebPagesOperationName.SeeWebPages)
            };
}
