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
        /// Every set here pairs an operation check with an organization-level access check. The
        /// same array instance is returned on each read, so callers must not write into it.
        /// </summary>
        public static IAuthorizationRequirement[] TaskCreate { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskCreate),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];

        /// <summary>
        /// Viewing journals asks only for read-only organization-level access. The operations that
        /// change tasks ask for writeable access.
        /// </summary>
        public static IAuthorizationRequirement[] TaskJournalView { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskJournalView),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.ReadOnly)
        ];

        /// <summary>
        /// Documentation is a reading operation, so it stays at read-only organization-level
        /// access.
        /// </summary>
        public static IAuthorizationRequirement[] TaskDocumentation { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskDocumentation),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.ReadOnly)
        ];

        public static IAuthorizationRequirement[] TaskModify { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskModify),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];

        public static IAuthorizationRequirement[] TaskEnableDisable { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskEnableDisable),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];

        public static IAuthorizationRequirement[] TaskChangeProjectFile { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskChangeProjectFile),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];

        /// <summary>
        /// Deletion uses the same writeable level as modification. The level is not raised for
        /// removal.
        /// </summary>
        public static IAuthorizationRequirement[] TaskDeletion { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskDeletion),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];

        public static IAuthorizationRequirement[] TaskTriggerManage { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.TaskTriggerManage),
            new OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess.Writeable)
        ];
    }
}
