using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for computation items management operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class ComputationItemOperations {
        /// <summary>
        /// Computation item sets check only the operation, without organization-level access.
        /// </summary>
        public static IAuthorizationRequirement[] ComputationItemGetSingle { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.ComputationItemGetSingle),
        ];

        public static IAuthorizationRequirement[] ComputationItemGetExtendedInfo { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.ComputationItemGetExtendedInfo),
        ];

        /// <summary>
        /// Cancellation changes state, yet like the read operations above it has no writeable
        /// organization-level requirement.
        /// </summary>
        public static IAuthorizationRequirement[] ComputationItemCancellation { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.ComputationItemCancellation),
        ];
    }
}
