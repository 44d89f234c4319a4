using Morph.Server.FSLogic.Models;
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
        /// requirement.
        /// </summary>
        public static IAuthorizationRequirement[] SearchUsers { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.SearchUsers),
        ];

        public static IAuthorizationRequirement[] AutoSuggest { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.AutoSuggest),
        ];

        public static IAuthorizationRequirement[] QueryUsersDashboard { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.QueryUsersDashboard),
        ];

        public static IAuthorizationRequirement[] FindByIdPId { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.FindByIdPId),
        ];

        public static IAuthorizationRequirement[] RetrieveMetrics { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.RetrieveMetrics),
        ];
    }

    /// <summary>
    /// Contains a collection of grouped requirements for user groups search operations
    /// over the Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract class UserGroupsDirectoryOperations {
        /// <summary>
        /// These use the same operation values as UsersDirectoryOperations, so a right to
        /// FindByIdPId or RetrieveMetrics covers both users and user groups.
        /// </summary>
        public static IAuthorizationRequirement[] FindByIdPId { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.FindByIdPId),
        ];

        public static IAuthorizationRequirement[] RetrieveMetrics { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.RetrieveMetrics),
        ];
    }
}
