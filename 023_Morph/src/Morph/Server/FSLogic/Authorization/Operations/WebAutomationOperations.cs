namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// Holds the one requirement set that gates reading the web automation environment. Each field is a
/// single shared array evaluated for every request that uses it.
/// </summary>
public static class WebAutomationOperations
{
    /// <summary>
    /// Requirements for reading the web automation environment
    /// </summary>
    public static readonly IAuthorizationRequirement[] ViewEnvironmentRequirements =
        new IAuthorizationRequirement[]
            {
                new WebAutomationViewEnvironmentAuthorizationRequirement()
            };
}
