using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for user management operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract class UserOperations {
        /// <summary>
        /// Raising a user to web administrator, by the name its callers use: the requirement the elevation
        /// handler checks (ElevateToWebAdminRequirements of the other UserOperations copy, UserOperations.cs; this
        /// copy named it by operation, with requirements no handler reads).
        /// </summary>
        public static IAuthorizationRequirement[] ElevateUserToWebAdmin { get; } = [
            new ElevateUserToWebAdminRequirement()
        ];
    }

    /// <summary>
    /// Contains a collection of grouped requirements for users search operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract class UsersDirectoryOperations {
        /// <summary>
        /// Directory lookups carry only the operation check, with no organization-level
        /// requirement: the users directory requirement of the operation, which its handler checks.
        /// </summary>
        public static IAuthorizationRequirement[] SearchUsers { get; } = [
            new UsersDirectoryAuthorizationRequirement(UsersDirectoryOperationName.SearchUsers),
        ];

        public static IAuthorizationRequirement[] AutoSuggest { get; } = [
            new UsersDirectoryAuthorizationRequirement(UsersDirectoryOperationName.AutoSuggest),
        ];

        public static IAuthorizationRequirement[] QueryUsersDashboard { get; } = [
            new UsersDirectoryAuthorizationRequirement(UsersDirectoryOperationName.QueryUsersDashboard),
        ];

        public static IAuthorizationRequirement[] FindByIdPId { get; } = [
            new UsersDirectoryAuthorizationRequirement(UsersDirectoryOperationName.FindByIdPId),
        ];

        public static IAuthorizationRequirement[] RetrieveMetrics { get; } = [
            new UsersDirectoryAuthorizationRequirement(UsersDirectoryOperationName.RetrieveMetrics),
        ];
    }

    /// <summary>
    /// Contains a collection of grouped requirements for user groups search operations
    /// over the Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract class UserGroupsDirectoryOperations {
        /// <summary>
        /// The operations of UsersDirectoryOperations of the same name, on the user groups directory
        /// requirement, which its handler checks.
        /// </summary>
        public static IAuthorizationRequirement[] FindByIdPId { get; } = [
            new UserGroupsDirectoryAuthorizationRequirement(UserGroupsDirectoryOperationName.FindByIdPId),
        ];

        public static IAuthorizationRequirement[] RetrieveMetrics { get; } = [
            new UserGroupsDirectoryAuthorizationRequirement(UserGroupsDirectoryOperationName.RetrieveMetrics),
        ];
    }
}
