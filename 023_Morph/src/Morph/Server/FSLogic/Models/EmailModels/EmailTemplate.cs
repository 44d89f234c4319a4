namespace Morph.Server.FSLogic.Models.EmailModels;

using System;
using System.Collections;
using App.Connectors;

/// <summary>
/// An e-mail to render: one case per template, each carrying the model its template reads.
/// </summary>
[Serializable]
public abstract class EmailTemplate : IEquatable<EmailTemplate>, IStructuralEquatable
{
    public static class Tags
    {
        public const int TaskFailed = 0;
        public const int TestMailOne = 1;
        public const int VerifyMailSettings = 2;
        public const int LicenseExpiring = 3;
        public const int TaskTriggerFailed = 4;
        public const int SignInByPasswordForSpaceBlocked = 5;
        public const int IssueAssigned = 6;
    }

    internal readonly int _tag;

    private EmailTemplate(int tag)
    {
        this._tag = tag;
    }

    public int Tag => this._tag;

    public static EmailTemplate NewTaskFailed(TaskFailedEmailModel model) => new TaskFailed(model);

    public bool IsTaskFailed => this._tag == Tags.TaskFailed;

    public static EmailTemplate NewTestMailOne(TestMailOneEmailModel model) => new TestMailOne(model);

    public bool IsTestMailOne => this._tag == Tags.TestMailOne;

    public static EmailTemplate NewVerifyMailSettings(TestMailOneEmailModel model) => new VerifyMailSettings(model);

    public bool IsVerifyMailSettings => this._tag == Tags.VerifyMailSettings;

    public static EmailTemplate NewLicenseExpiring(LicenseExpiringEmailModel model) => new LicenseExpiring(model);

    public bool IsLicenseExpiring => this._tag == Tags.LicenseExpiring;

    public static EmailTemplate NewTaskTriggerFailed(TaskTriggerFailedModel model) => new TaskTriggerFailed(model);

    public bool IsTaskTriggerFailed => this._tag == Tags.TaskTriggerFailed;

    public static EmailTemplate NewSignInByPasswordForSpaceBlocked(SignInByPasswordForSpaceBlockedModel model) => new SignInByPasswordForSpaceBlocked(model);

    public bool IsSignInByPasswordForSpaceBlocked => this._tag == Tags.SignInByPasswordForSpaceBlocked;

    public static EmailTemplate NewIssueAssigned(IssueAssignedEmailModel model) => new IssueAssigned(model);

    public bool IsIssueAssigned => this._tag == Tags.IssueAssigned;

    [Serializable]
    public sealed class TaskFailed : EmailTemplate
    {
        internal readonly TaskFailedEmailModel _model;

        internal TaskFailed(TaskFailedEmailModel model) : base(Tags.TaskFailed)
        {
            this._model = model;
        }

        public TaskFailedEmailModel Item => this._model;
    }

    [Serializable]
    public sealed class TestMailOne : EmailTemplate
    {
        internal readonly TestMailOneEmailModel _model;

        internal TestMailOne(TestMailOneEmailModel model) : base(Tags.TestMailOne)
        {
            this._model = model;
        }

        public TestMailOneEmailModel Item => this._model;
    }

    [Serializable]
    public sealed class VerifyMailSettings : EmailTemplate
    {
        internal readonly TestMailOneEmailModel _model;

        internal VerifyMailSettings(TestMailOneEmailModel model) : base(Tags.VerifyMailSettings)
        {
            this._model = model;
        }

        public TestMailOneEmailModel Item => this._model;
    }

    [Serializable]
    public sealed class LicenseExpiring : EmailTemplate
    {
        internal readonly LicenseExpiringEmailModel _model;

        internal LicenseExpiring(LicenseExpiringEmailModel model) : base(Tags.LicenseExpiring)
        {
            this._model = model;
        }

        public LicenseExpiringEmailModel Item => this._model;
    }

    [Serializable]
    public sealed class TaskTriggerFailed : EmailTemplate
    {
        internal readonly TaskTriggerFailedModel _model;

        internal TaskTriggerFailed(TaskTriggerFailedModel model) : base(Tags.TaskTriggerFailed)
        {
            this._model = model;
        }

        public TaskTriggerFailedModel Item => this._model;
    }

    [Serializable]
    public sealed class SignInByPasswordForSpaceBlocked : EmailTemplate
    {
        internal readonly SignInByPasswordForSpaceBlockedModel _model;

        internal SignInByPasswordForSpaceBlocked(SignInByPasswordForSpaceBlockedModel model) : base(Tags.SignInByPasswordForSpaceBlocked)
        {
            this._model = model;
        }

        public SignInByPasswordForSpaceBlockedModel Item => this._model;
    }

    [Serializable]
    public sealed class IssueAssigned : EmailTemplate
    {
        internal readonly IssueAssignedEmailModel _model;

        internal IssueAssigned(IssueAssignedEmailModel model) : base(Tags.IssueAssigned)
        {
            this._model = model;
        }

        public IssueAssignedEmailModel Item => this._model;
    }

    public bool Equals(object obj, IEqualityComparer comp) =>
        obj is EmailTemplate other && other._tag == this._tag && EmailTemplateComparers.EqualsWithComparer(this, other, comp, null);

    public bool Equals(EmailTemplate other) => other is not null && EmailTemplateComparers.StructurallyEquals(this, other, null);

    public override bool Equals(object obj) => this.Equals(obj as EmailTemplate);

    public int GetHashCode(IEqualityComparer comp) => EmailTemplateComparers.GetHashCodeWithComparer(comp, this, null);

    public override int GetHashCode() => this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
}
