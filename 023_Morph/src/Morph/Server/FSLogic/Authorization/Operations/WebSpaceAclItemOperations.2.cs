/*
 * Holds requirement sets for actions on a single web space access control list entry: update,
 * delete, suspend and activate. Each is one WebSpaceAclItemAuthorizationRequirement carrying a
 * WebSpaceAclItemOperationName value.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Web space access control list entity requirements
/// </summary>
public static class WebSpaceAclItemOperations
{
    /// <summary>
    /// The field is named for updating an item but passes the UserUpdate operation name, which is
    /// the value the requirement carries.
    /// </summary>
    public static readonly IAuthorizationRequirement[] UpdateAclItemRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.UserUpdate)
          };

    public static readonly IAuthorizationRequirement[] DeleteAclItemRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.Delete)
          };

    public static readonly IAuthorizationRequirement[] SuspendAclItemRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.Suspend)
          };

    public static readonly IAuthorizationRequirement[] ActivateAclItemRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.Activate)
          };
}
