/*
 * Defines requirement sets for managing an existing web space: reading its configuration, removing
 * or updating it, and uploading or removing its logo. All five are single
 * WebSpaceManagementAuthorizationRequirement instances that differ only by their
 * WebSpaceManagementOperationName value.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Unlike several sibling requirement classes, this one is not declared static, yet every member is
/// static and is read through the class name.
/// </summary>
public class WebSpaceManagementOperations
{
    public static readonly IAuthorizationRequirement[] WebSpaceConfigRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.RetrieveWebSpaceConfig)
          };

    public static readonly IAuthorizationRequirement[] RemoveWebSpaceRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.RemoveWebSpace)
          };

    public static readonly IAuthorizationRequirement[] UpdateWebSpaceRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.UpdateWebSpace)
          };

    /// <summary>
    /// Logo upload and logo removal have separate operation names, so each can be authorized on its
    /// own.
    /// </summary>
    public static readonly IAuthorizationRequirement[] UploadLogoRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.UploadLogo)
          };

    public static readonly IAuthorizationRequirement[] RemoveLogoRequirements =
       new IAuthorizationRequirement[]
          {
              new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.RemoveLogo)
          };
}
