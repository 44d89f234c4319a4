/*
 * Holds requirement sets for operations on a web space access control list as a whole, from
 * listing entries and adding a single user to batch changes. Each field wraps one
 * WebSpaceAclAuthorizationRequirement, and the WebSpaceAclOperationName passed in is the only
 * thing that varies between them.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Web space access control list requirements
/// </summary>
public static class WebSpaceAclOperations
{
    public static readonly IAuthorizationRequirement[] ListAclRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.ListAcl)
          };

    public static readonly IAuthorizationRequirement[] AddSingleUserRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.AddSingleUser)
          };

    /// <summary>
    /// Passes InitiateUserUpdate rather than a plain update name;
    /// WebSpaceAclItemOperations.UpdateAclItemRequirements covers the item-level UserUpdate
    /// operation.
    /// </summary>
    public static readonly IAuthorizationRequirement[] UserUpdateRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateUserUpdate)
          };

    public static readonly IAuthorizationRequirement[] BatchUpsertEmailsRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.BatchUpsertEmails)
          };

    /// <summary>
    /// This set and the two batch sets below use Initiate-prefixed operation names while their
    /// field names drop that prefix, so search by operation name when tracing a check.
    /// </summary>
    public static readonly IAuthorizationRequirement[] BatchDeleteRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateBatchDelete)
          };

    public static readonly IAuthorizationRequirement[] BatchSuspendRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateBatchSuspend)
          };

    public static readonly IAuthorizationRequirement[] BatchActivationRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateBatchActivation)
          };
}
