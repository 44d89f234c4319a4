using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for specific task managenent operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class SpecificTaskOperations {
        /// <summary>
        /// The sets by the names their callers use: the specific task requirements the specific task handler checks
        /// (SpecificTaskOperations.Requirements.cs; this copy named them by operation, each with an organization-level access,
        /// which no handler reads).
        /// </summary>
        public static IAuthorizationRequirement[] TaskCreate => CreateRequirements;
        public static IAuthorizationRequirement[] TaskJournalView => JournalRequirements;
        public static IAuthorizationRequirement[] TaskDocumentation => DocumentationRequirements;
        public static IAuthorizationRequirement[] TaskModify => UpdateRequirements;
        public static IAuthorizationRequirement[] TaskEnableDisable => ExecutionModifierRequirements;
        public static IAuthorizationRequirement[] TaskChangeProjectFile => ReferenceResetRequirements;
        public static IAuthorizationRequirement[] TaskDeletion => RemoveRequirements;
        public static IAuthorizationRequirement[] TaskTriggerManage => TriggerRequirements;
    }
}
