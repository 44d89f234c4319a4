using System;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// What a sign-in handler answers: NotLicensed (message), Reject (a reason the user may see),
    /// Failure (an exception), Approve (the approved sign-in) or ApproveButNoUserAccount (approved by
    /// an identity provider for a user without an account yet). The tags are the ones the result
    /// comparers switch on (App.Connectors.UserSignInResultOps).
    /// </summary>
    [Serializable]
    public abstract class UserSignInHandlerResult
    {
        public static class Tags
        {
            public const int NotLicensed = 0;
            public const int Reject = 1;
            public const int Failure = 2;
            public const int Approve = 3;
            public const int ApproveButNoUserAccount = 4;
            public const int NotApplicable = 5;
        }

        internal readonly int _tag;

        private UserSignInHandlerResult(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public static UserSignInHandlerResult NewNotLicensed(string message) => new NotLicensed(message);
        public static UserSignInHandlerResult NewReject(string userVisibleReason) => new Reject(userVisibleReason);
        public static UserSignInHandlerResult NewFailure(Exception item) => new Failure(item);
        public static UserSignInHandlerResult NewApprove(SigninApprovedData item) => new Approve(item);
        public static UserSignInHandlerResult NewApproveButNoUserAccount(ApproveButNoUserAccountData item) => new ApproveButNoUserAccount(item);

        /// <summary>The request is not one this handler takes (another handler of its type may).</summary>
        public static UserSignInHandlerResult NotApplicable { get; } = new NotApplicableCase();

        public bool IsApprove => _tag == Tags.Approve;
        public bool IsReject => _tag == Tags.Reject;

        private sealed class NotApplicableCase : UserSignInHandlerResult
        {
            internal NotApplicableCase() : base(Tags.NotApplicable) { }
        }

        public sealed class NotLicensed : UserSignInHandlerResult
        {
            internal readonly string _message;
            internal NotLicensed(string message) : base(Tags.NotLicensed) { _message = message; }
            public string Message => _message;
        }

        public sealed class Reject : UserSignInHandlerResult
        {
            internal readonly string _userVisibleReason;
            internal Reject(string userVisibleReason) : base(Tags.Reject) { _userVisibleReason = userVisibleReason; }
            public string UserVisibleReason => _userVisibleReason;
        }

        public sealed class Failure : UserSignInHandlerResult
        {
            internal readonly Exception item;
            internal Failure(Exception item) : base(Tags.Failure) { this.item = item; }
            public Exception Item => item;
        }

        public sealed class Approve : UserSignInHandlerResult
        {
            internal readonly SigninApprovedData item;
            internal Approve(SigninApprovedData item) : base(Tags.Approve) { this.item = item; }
            public SigninApprovedData Item => item;
        }

        public sealed class ApproveButNoUserAccount : UserSignInHandlerResult
        {
            internal readonly ApproveButNoUserAccountData item;
            internal ApproveButNoUserAccount(ApproveButNoUserAccountData item) : base(Tags.ApproveButNoUserAccount) { this.item = item; }
            public ApproveButNoUserAccountData Item => item;
        }
    }
}
