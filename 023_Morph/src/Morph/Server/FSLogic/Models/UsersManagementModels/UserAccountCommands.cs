using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// A new user account, enrolled into the spaces given (when any).
    /// </summary>
    [Serializable]
    public sealed class CreateUserAccount
    {
        public CreateUserAccount(UserAccountContent content, FSharpOption<HashSet<IServerSpaceLight>> autoEnrollIntoSpaces)
        {
            this.content = content;
            this.autoEnrollIntoSpaces = autoEnrollIntoSpaces;
        }

        public UserAccountContent content { get; }
        public FSharpOption<HashSet<IServerSpaceLight>> autoEnrollIntoSpaces { get; }
    }

    /// <summary>
    /// One state for many user accounts (the users routines' batch state change).
    /// </summary>
    [Serializable]
    public sealed class BatchUserAccountStateChangeRequest
    {
        public BatchUserAccountStateChangeRequest(UserAccountState state, UserId[] userIds)
        {
            this.state = state;
            this.userIds = userIds ?? Array.Empty<UserId>();
        }

        public UserAccountState state { get; }
        public UserId[] userIds { get; }
    }

    [Serializable]
    public sealed class DeleteUserAccountRequest
    {
        public DeleteUserAccountRequest(UserId userId)
        {
            this.userId = userId;
        }

        public UserId userId { get; }
    }

    /// <summary>
    /// The new content of a user account and whether the patch replaced its user name.
    /// </summary>
    [Serializable]
    public sealed class PatchUserAccountResult
    {
        public PatchUserAccountResult(UserAccountContent patch, bool userNameWasChanged)
        {
            this.content = patch;
            this.pathUserName = userNameWasChanged;
        }

        public UserAccountContent content { get; }
        public bool pathUserName { get; }
    }

    /// <summary>
    /// A change of a user account, worked out from the account as it is stored (an error value leaves
    /// it unchanged).
    /// </summary>
    [Serializable]
    public sealed class PatchUserAccount
    {
        public PatchUserAccount(UserId userId, Func<UserAccountEntity, FSharpResult<PatchUserAccountResult, object>> patchFunc)
        {
            this.userId = userId;
            this.patchAction = patchFunc;
        }

        public UserId userId { get; }
        public Func<UserAccountEntity, FSharpResult<PatchUserAccountResult, object>> patchAction { get; }
    }
}
