using System;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    /// <summary>
    /// Operations checked by name, and the organization-level access an operation can have.
    /// </summary>
    public static class OperationSpecific
    {

        /// <summary>
        /// The operations checked by name.
        /// </summary>
        [Serializable]
        public sealed class Operation : IEquatable<Operation>, IComparable<Operation>, IComparable
        {
            public static class Tags
            {
                public const int ComputationItemGetSingle = 0;
                public const int ComputationItemGetExtendedInfo = 1;
                public const int ComputationItemCancellation = 2;
                public const int JournalEntityView = 3;
                public const int ElevateUserToWebAdmin = 4;
                public const int SearchUsers = 5;
                public const int AutoSuggest = 6;
                public const int QueryUsersDashboard = 7;
                public const int FindByIdPId = 8;
                public const int RetrieveMetrics = 9;
                public const int ViewEnvironment = 10;
                public const int PreviewPublicUrl = 11;
                public const int CreateWebSpace = 12;
                public const int AdminAccess = 13;
                public const int Status = 14;
                public const int TaskExecution = 15;
                public const int TaskExecutionWithParameters = 16;
                public const int TaskCreate = 17;
                public const int TaskJournalView = 18;
                public const int TaskDocumentation = 19;
                public const int TaskModify = 20;
                public const int TaskEnableDisable = 21;
                public const int TaskChangeProjectFile = 22;
                public const int TaskDeletion = 23;
                public const int TaskTriggerManage = 24;
                public const int SeeWebPages = 25;
            }

            private static readonly string[] Names = { "ComputationItemGetSingle", "ComputationItemGetExtendedInfo", "ComputationItemCancellation", "JournalEntityView", "ElevateUserToWebAdmin", "SearchUsers", "AutoSuggest", "QueryUsersDashboard", "FindByIdPId", "RetrieveMetrics", "ViewEnvironment", "PreviewPublicUrl", "CreateWebSpace", "AdminAccess", "Status", "TaskExecution", "TaskExecutionWithParameters", "TaskCreate", "TaskJournalView", "TaskDocumentation", "TaskModify", "TaskEnableDisable", "TaskChangeProjectFile", "TaskDeletion", "TaskTriggerManage", "SeeWebPages" };

            private Operation(int tag)
            {
                this.Tag = tag;
            }

            public int Tag { get; }

            public static Operation ComputationItemGetSingle { get; } = new Operation(Tags.ComputationItemGetSingle);
            public static Operation ComputationItemGetExtendedInfo { get; } = new Operation(Tags.ComputationItemGetExtendedInfo);
            public static Operation ComputationItemCancellation { get; } = new Operation(Tags.ComputationItemCancellation);
            public static Operation JournalEntityView { get; } = new Operation(Tags.JournalEntityView);
            public static Operation ElevateUserToWebAdmin { get; } = new Operation(Tags.ElevateUserToWebAdmin);
            public static Operation SearchUsers { get; } = new Operation(Tags.SearchUsers);
            public static Operation AutoSuggest { get; } = new Operation(Tags.AutoSuggest);
            public static Operation QueryUsersDashboard { get; } = new Operation(Tags.QueryUsersDashboard);
            public static Operation FindByIdPId { get; } = new Operation(Tags.FindByIdPId);
            public static Operation RetrieveMetrics { get; } = new Operation(Tags.RetrieveMetrics);
            public static Operation ViewEnvironment { get; } = new Operation(Tags.ViewEnvironment);
            public static Operation PreviewPublicUrl { get; } = new Operation(Tags.PreviewPublicUrl);
            public static Operation CreateWebSpace { get; } = new Operation(Tags.CreateWebSpace);
            public static Operation AdminAccess { get; } = new Operation(Tags.AdminAccess);
            public static Operation Status { get; } = new Operation(Tags.Status);
            public static Operation TaskExecution { get; } = new Operation(Tags.TaskExecution);
            public static Operation TaskExecutionWithParameters { get; } = new Operation(Tags.TaskExecutionWithParameters);
            public static Operation TaskCreate { get; } = new Operation(Tags.TaskCreate);
            public static Operation TaskJournalView { get; } = new Operation(Tags.TaskJournalView);
            public static Operation TaskDocumentation { get; } = new Operation(Tags.TaskDocumentation);
            public static Operation TaskModify { get; } = new Operation(Tags.TaskModify);
            public static Operation TaskEnableDisable { get; } = new Operation(Tags.TaskEnableDisable);
            public static Operation TaskChangeProjectFile { get; } = new Operation(Tags.TaskChangeProjectFile);
            public static Operation TaskDeletion { get; } = new Operation(Tags.TaskDeletion);
            public static Operation TaskTriggerManage { get; } = new Operation(Tags.TaskTriggerManage);
            public static Operation SeeWebPages { get; } = new Operation(Tags.SeeWebPages);

            public bool IsComputationItemGetSingle => this.Tag == Tags.ComputationItemGetSingle;
            public bool IsComputationItemGetExtendedInfo => this.Tag == Tags.ComputationItemGetExtendedInfo;
            public bool IsComputationItemCancellation => this.Tag == Tags.ComputationItemCancellation;
            public bool IsJournalEntityView => this.Tag == Tags.JournalEntityView;
            public bool IsElevateUserToWebAdmin => this.Tag == Tags.ElevateUserToWebAdmin;
            public bool IsSearchUsers => this.Tag == Tags.SearchUsers;
            public bool IsAutoSuggest => this.Tag == Tags.AutoSuggest;
            public bool IsQueryUsersDashboard => this.Tag == Tags.QueryUsersDashboard;
            public bool IsFindByIdPId => this.Tag == Tags.FindByIdPId;
            public bool IsRetrieveMetrics => this.Tag == Tags.RetrieveMetrics;
            public bool IsViewEnvironment => this.Tag == Tags.ViewEnvironment;
            public bool IsPreviewPublicUrl => this.Tag == Tags.PreviewPublicUrl;
            public bool IsCreateWebSpace => this.Tag == Tags.CreateWebSpace;
            public bool IsAdminAccess => this.Tag == Tags.AdminAccess;
            public bool IsStatus => this.Tag == Tags.Status;
            public bool IsTaskExecution => this.Tag == Tags.TaskExecution;
            public bool IsTaskExecutionWithParameters => this.Tag == Tags.TaskExecutionWithParameters;
            public bool IsTaskCreate => this.Tag == Tags.TaskCreate;
            public bool IsTaskJournalView => this.Tag == Tags.TaskJournalView;
            public bool IsTaskDocumentation => this.Tag == Tags.TaskDocumentation;
            public bool IsTaskModify => this.Tag == Tags.TaskModify;
            public bool IsTaskEnableDisable => this.Tag == Tags.TaskEnableDisable;
            public bool IsTaskChangeProjectFile => this.Tag == Tags.TaskChangeProjectFile;
            public bool IsTaskDeletion => this.Tag == Tags.TaskDeletion;
            public bool IsTaskTriggerManage => this.Tag == Tags.TaskTriggerManage;
            public bool IsSeeWebPages => this.Tag == Tags.SeeWebPages;

            public bool Equals(Operation other) => other is not null && other.Tag == this.Tag;
            public override bool Equals(object obj) => this.Equals(obj as Operation);
            public override int GetHashCode() => this.Tag;
            public int CompareTo(Operation other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
            public int CompareTo(object obj) => this.CompareTo(obj as Operation);
            public override string ToString() => Names[this.Tag];
        }

        /// <summary>
        /// The kinds of organization-level access.
        /// </summary>
        [Serializable]
        public sealed class CanHaveOrgLevelAccess : IEquatable<CanHaveOrgLevelAccess>, IComparable<CanHaveOrgLevelAccess>, IComparable
        {
            public static class Tags
            {
                public const int Writeable = 0;
                public const int ReadOnly = 1;
            }

            private static readonly string[] Names = { "Writeable", "ReadOnly" };

            private CanHaveOrgLevelAccess(int tag)
            {
                this.Tag = tag;
            }

            public int Tag { get; }

            public static CanHaveOrgLevelAccess Writeable { get; } = new CanHaveOrgLevelAccess(Tags.Writeable);
            public static CanHaveOrgLevelAccess ReadOnly { get; } = new CanHaveOrgLevelAccess(Tags.ReadOnly);

            public bool IsWriteable => this.Tag == Tags.Writeable;
            public bool IsReadOnly => this.Tag == Tags.ReadOnly;

            public bool Equals(CanHaveOrgLevelAccess other) => other is not null && other.Tag == this.Tag;
            public override bool Equals(object obj) => this.Equals(obj as CanHaveOrgLevelAccess);
            public override int GetHashCode() => this.Tag;
            public int CompareTo(CanHaveOrgLevelAccess other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
            public int CompareTo(object obj) => this.CompareTo(obj as CanHaveOrgLevelAccess);
            public override string ToString() => Names[this.Tag];
        }
    }

    /// <summary>
    /// An operation checked by its name.
    /// </summary>
    [Serializable]
    public sealed class OperationAuthorizationRequirement : IAuthorizationRequirement, IEquatable<OperationAuthorizationRequirement>
    {
        public OperationAuthorizationRequirement(OperationSpecific.Operation operation)
        {
            this.operation = operation;
        }

        public OperationSpecific.Operation operation { get; }

        public bool Equals(OperationAuthorizationRequirement other) => other is not null && Equals(this.operation, other.operation);
        public override bool Equals(object obj) => this.Equals(obj as OperationAuthorizationRequirement);
        public override int GetHashCode() => this.operation?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Access at organization level.
    /// </summary>
    [Serializable]
    public sealed class OrganizationLevelAccessRequirement : IAuthorizationRequirement, IEquatable<OrganizationLevelAccessRequirement>
    {
        public OrganizationLevelAccessRequirement(OperationSpecific.CanHaveOrgLevelAccess access)
        {
            this.access = access;
        }

        public OperationSpecific.CanHaveOrgLevelAccess access { get; }

        public bool Equals(OrganizationLevelAccessRequirement other) => other is not null && Equals(this.access, other.access);
        public override bool Equals(object obj) => this.Equals(obj as OrganizationLevelAccessRequirement);
        public override int GetHashCode() => this.access?.GetHashCode() ?? 0;
    }
}
