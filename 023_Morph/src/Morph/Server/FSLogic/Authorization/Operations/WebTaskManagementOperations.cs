/*
 * Provides requirement sets for actions on one web task: retrieve, remove, update and sync. Each
 * field is a one-element array of WebTaskManagementAuthorizationRequirement built from a
 * WebTaskManagementOperationName value, created once when the class is initialized and shared
 * afterwards.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Authorization requirements in the scope of a specific task
/// </summary>
public static class WebTaskManagementOperations
{
    public static readonly IAuthorizationRequirement[] RetrieveWebTaskRequirements =
        new IAuthorizationRequirement[]
           {
               new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Retrieve)
           };

    public static readonly IAuthorizationRequirement[] RemoveWebTaskRequirements =
        new IAuthorizationRequirement[]
           {
               new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Remove)
           };

    public static readonly IAuthorizationRequirement[] UpdateWebTaskRequirements =
        new IAuthorizationRequirement[]
           {
               new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Update)
           };

    /// <summary>
    /// Sync has its own operation name rather than reusing Update, so the two can be authorized
    /// separately.
    /// </summary>
    public static readonly IAuthorizationRequirement[] SyncWebTaskRequirements =
        new IAuthorizationRequirement[]
           {
               new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Sync)
           };
}
