using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// A user's new internal password (its hash, encrypted), who set it and when.
    /// </summary>
    [Serializable]
    public sealed class SetUserIntIdentityDbRequest
    {
        public SetUserIntIdentityDbRequest(UserId id, string passwordHashBase64, UserAccountRef by, DateTime at)
        {
            this.Id = id;
            this.PasswordHashBase64 = passwordHashBase64;
            this.By = by;
            this.At = at;
        }

        public UserId Id { get; }
        public string PasswordHashBase64 { get; }
        public UserAccountRef By { get; }
        public DateTime At { get; }
    }

    [Serializable]
    public sealed class DeleteUserIntIdentityDbRequest
    {
        public DeleteUserIntIdentityDbRequest(UserId userId)
        {
            this.userId = userId;
        }

        public UserId userId { get; }
    }

    /// <summary>
    /// The sign-in counters of a user's internal identity as they stand after a sign-in attempt.
    /// </summary>
    [Serializable]
    public sealed class UpdateSigninCountersDbRequest
    {
        public UpdateSigninCountersDbRequest(UserId userId, FSharpOption<DateTime> lastFailedSigninAttempt, int badLogonCount,
            FSharpOption<DateTime> accountLockoutTime, FSharpOption<DateTime> lastSignin)
        {
            this.userId = userId;
            this.lastFailedSigninAttempt = lastFailedSigninAttempt;
            this.badLogonCount = badLogonCount;
            this.accountLockoutTime = accountLockoutTime;
            this.lastSignin = lastSignin;
        }

        public UserId userId { get; }
        public FSharpOption<DateTime> lastFailedSigninAttempt { get; }
        public int badLogonCount { get; }
        public FSharpOption<DateTime> accountLockoutTime { get; }
        public FSharpOption<DateTime> lastSignin { get; }
    }
}
