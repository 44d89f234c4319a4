using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {

    /// <summary>
    /// Contains a collection of grouped requirements over specific role based policies over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class Policy {
        /// <summary>
        /// Only the operation check applies here, with no organization-level requirement.
        /// </summary>
        public static IAuthorizationRequirement[] AdminAccess { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.AdminAccess)
        ];

        /// <summary>
        /// This set has the same operation check as AdminAccess plus the monitor-integration
        /// requirement, so both must pass.
        /// </summary>
        public static IAuthorizationRequirement[] AdminAccessViaMonitor { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.AdminAccess),
            new AllowedWhenIntegratedInMonitorRequirement()
        ];
    }
}
