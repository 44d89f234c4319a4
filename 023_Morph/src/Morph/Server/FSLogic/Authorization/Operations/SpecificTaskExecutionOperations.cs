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
        /// Plain execution and execution with parameters, by the names their callers use: the task execution
        /// requirements the task execution handler checks (SpecificTaskExecutionOperations.Requirements.cs; this copy named
        /// them by operation, with an organization-level access, which no handler reads).
        /// </summary>
        public static IAuthorizationRequirement[] TaskExecution => TaskExecutionRequirements;
        public static IAuthorizationRequirement[] TaskExecutionWithParameters => TaskExecutionWithParametersRequirements;
    }
}
