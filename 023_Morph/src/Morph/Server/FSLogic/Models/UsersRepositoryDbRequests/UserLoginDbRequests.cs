using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    /// <summary>
    /// A new login of a user at an identity provider: strict (by the provider's object id), deferred (by a
    /// name the provider resolves at the first sign-in) or both; the initiator is kept as who linked it.
    /// </summary>
    [Serializable]
    public sealed class AddUserLoginDbRequest
    {
        public AddUserLoginDbRequest(IdPId idPId, UserId userId, UserLoginId userLoginId, FSharpOption<StrictIdPObjectId> UserObjectId,
            FSharpOption<DeferredIdPObjectId> DeferredIdPObjectId, FSharpOption<string> notes, string userPrincipalName, UserAccountRef initiator)
        {
            this.idPId = idPId;
            this.createdByUserId = userId;
            this.createdUserLoginId = userLoginId;
            this.strictObjectId = UserObjectId;
            this.deferredObjectId = DeferredIdPObjectId;
            this.notes = notes;
            this.userPrincipalName = userPrincipalName;
            this.dbDoc = initiator;
        }

        public IdPId idPId { get; }
        /// <summary>The account the login is created for.</summary>
        public UserId createdByUserId { get; }
        public UserLoginId createdUserLoginId { get; }
        public FSharpOption<StrictIdPObjectId> strictObjectId { get; }
        public FSharpOption<DeferredIdPObjectId> deferredObjectId { get; }
        public FSharpOption<string> notes { get; }
        public string userPrincipalName { get; }
        /// <summary>Who linked the login.</summary>
        public UserAccountRef dbDoc { get; }
    }

    /// <summary>
    /// The logins of one provider that match the user's object id, or else the deferred name.
    /// </summary>
    [Serializable]
    public sealed class QueryUserLoginsDbRequest
    {
        public QueryUserLoginsDbRequest(IdPId idPId, FSharpOption<StrictIdPObjectId> strictObjectId, FSharpOption<DeferredIdPObjectId> deferredObjectId)
        {
            this.idPId = idPId;
            this.strictObjectId = strictObjectId;
            this.deferredObjectId = deferredObjectId;
        }

        public IdPId idPId { get; }
        public FSharpOption<StrictIdPObjectId> strictObjectId { get; }
        public FSharpOption<DeferredIdPObjectId> deferredObjectId { get; }
    }

    [Serializable]
    public sealed class DeleteUserLoginDbRequest
    {
        public DeleteUserLoginDbRequest(UserId userId, UserLoginId loginId)
        {
            this.userId = userId;
            this.loginId = loginId;
        }

        public UserId userId { get; }
        public UserLoginId loginId { get; }
    }

    [Serializable]
    public sealed class UpdateUserLoginLastSignInDbRequest
    {
        public UpdateUserLoginLastSignInDbRequest(UserId userId, UserLoginId loginId, DateTime lastSignIn)
        {
            this.userId = userId;
            this.loginId = loginId;
            this.lastSignIn = lastSignIn;
        }

        public UserId userId { get; }
        public UserLoginId loginId { get; }
        public DateTime lastSignIn { get; }
    }

    /// <summary>
    /// A deferred login turned strict once the provider's object id of the user is known.
    /// </summary>
    [Serializable]
    public sealed class UpgradeUserLoginToStrictDbCommand
    {
        public UpgradeUserLoginToStrictDbCommand(UserId userId, UserLoginId loginId, IdPId idPId, DeferredIdPObjectId deferredUserObjectId,
            StrictIdPObjectId userObjectId, string userPrincipalName)
        {
            this.userId = userId;
            this.loginId = loginId;
            this.idPId = idPId;
            this.deferredUserObjectId = deferredUserObjectId;
            this.userObjectId = userObjectId;
            this.userPrincipalName = userPrincipalName;
        }

        public UserId userId { get; }
        public UserLoginId loginId { get; }
        public IdPId idPId { get; }
        public DeferredIdPObjectId deferredUserObjectId { get; }
        public StrictIdPObjectId userObjectId { get; }
        public string userPrincipalName { get; }
    }
}
