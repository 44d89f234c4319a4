using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UsersManagementModels
{
    /// <summary>
    /// A login of a user at an identity provider, for a user the provider resolved.
    /// </summary>
    [Serializable]
    public sealed class CreateUserLogin
    {
        public CreateUserLogin(UserId userId, IdPExtUser extUser, FSharpOption<string> notes)
        {
            this.userId = userId;
            this.extUser = extUser;
            this.notes = notes;
        }

        public UserId userId { get; }
        public IdPExtUser extUser { get; }
        public FSharpOption<string> notes { get; }
    }

    /// <summary>
    /// A login of a user at an identity provider by a name the provider resolves at the first sign-in.
    /// </summary>
    [Serializable]
    public sealed class CreateDeferredUserLogin
    {
        public CreateDeferredUserLogin(UserId userId, IdPIdDefinition idPIdDefinition, string userPrincipalName, DeferredIdPObjectId deferredUserObjectId,
            FSharpOption<string> notes)
        {
            this.userId = userId;
            this.idPIdDefinition = idPIdDefinition;
            this.userPrincipalName = userPrincipalName;
            this.deferredUserObjectId = deferredUserObjectId;
            this.notes = notes;
        }

        public UserId userId { get; }
        public IdPIdDefinition idPIdDefinition { get; }
        public string userPrincipalName { get; }
        public DeferredIdPObjectId deferredUserObjectId { get; }
        public FSharpOption<string> notes { get; }
    }

    [Serializable]
    public sealed class DeleteUserLogin
    {
        public DeleteUserLogin(UserId userId, UserLoginId userLoginId)
        {
            this.userId = userId;
            this.userLoginId = userLoginId;
        }

        public UserId userId { get; }
        public UserLoginId userLoginId { get; }
    }

    /// <summary>Every login at an identity provider.</summary>
    [Serializable]
    public sealed class DeleteUserLoginsByIdP
    {
        public DeleteUserLoginsByIdP(IdPId idPId)
        {
            this.idPId = idPId;
        }

        public IdPId idPId { get; }
    }
}
