using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for space management operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class SpaceOperations {
        /// <summary>
        /// Status is guarded only by its operation check, with no organization-level requirement.
        /// </summary>
        public static IAuthorizationRequirement[] Status { get; } = [
           new OperationAuthorizationRequirement(OperationSpecific.Operation.Status)
        ];
    }
}
