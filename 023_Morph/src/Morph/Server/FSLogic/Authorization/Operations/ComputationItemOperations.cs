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
        /// Reading one item, reading its extended information and cancelling it, by the names their callers use: the
        /// computation item requirements the computation item handler checks (ComputationItemOperations.Requirements.cs; this
        /// copy named them by operation, which no handler reads).
        /// </summary>
        public static IAuthorizationRequirement[] ComputationItemGetSingle => GetSingleRequirements;
        public static IAuthorizationRequirement[] ComputationItemGetExtendedInfo => GetExtendedInfoRequirements;
        public static IAuthorizationRequirement[] ComputationItemCancellation => CancellationRequirements;
    }
}
