/*
 * Defines requirement sets for the web space permitted domains service: reading the current
 * configuration, managing the allow list and managing the block list. Each wraps one
 * WebSpacePermittedDomainAuthorizationRequirement with a WebSpacePermittedDomainsOperationName
 * value.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Authorization requirements related to the WebSpace Permitted Domains service
/// </summary>
public class WebSpacePermittedDomainsOperations
{
    public static readonly IAuthorizationRequirement[] CurrentConfigRequirements =
        new IAuthorizationRequirement[]
           {
               new WebSpacePermittedDomainAuthorizationRequirement(WebSpacePermittedDomainsOperationName.RetrieveCurrentConfig)
           };

    /// <summary>
    /// Allow list and block list management use separate operation names, so the requirement
    /// handler can tell them apart.
    /// </summary>
    public static readonly IAuthorizationRequirement[] AllowListRequirements =
        new IAuthorizationRequirement[]
           {
               new WebSpacePermittedDomainAuthorizationRequirement(WebSpacePermittedDomainsOperationName.ManageAllowList)
           };

    public static readonly IAuthorizationRequirement[] BlockListRequirements =
        new IAuthorizationRequirement[]
           {
               new WebSpacePermittedDomainAuthorizationRequirement(WebSpacePermittedDomainsOperationName.ManageBlockList)
           };
}
