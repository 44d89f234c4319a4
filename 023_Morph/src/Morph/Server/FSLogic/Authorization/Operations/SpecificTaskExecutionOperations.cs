using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for specific task execution operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class SpecificTaskExecutionOperations {
        /// <summary>
        /// Plain execution and execution with parameters are separate operations, so holding one
        /// does not grant the other. Both need writeable organization-level access.
        /// </summary>
        public static IAuthorizationRequirement[] TaskExecution { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskExecution),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];
        public static IAuthorizationRequirement[] TaskExecutionWithParameters { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskExecutionWithParameters),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];
    }
}
