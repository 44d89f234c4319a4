using System;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// Sets a user's internal password: <c>password</c> is the hex SHA-256 of the password the
    /// client computed, which the server keeps (lower case, encrypted).
    /// </summary>
    [Serializable]
    public sealed class SetUserIntIdentityRequest
    {
        internal readonly UserId userId;
        internal readonly string passwordHash;

        public SetUserIntIdentityRequest(UserId userId, string password)
        {
            this.userId = userId;
            this.passwordHash = password;
        }

        public UserId UserId => userId;

        public string PasswordHash => passwordHash;
    }

    /// <summary>Removes a user's internal password (the user can no longer sign in with one).</summary>
    [Serializable]
    public sealed class RemoveUserIntIdentityRequest
    {
        internal readonly UserId userId;

        public RemoveUserIntIdentityRequest(UserId userId)
        {
            this.userId = userId;
        }

        public UserId UserId => userId;
    }
}
