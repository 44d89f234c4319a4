using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Sets the password of a user's internal identity on the event bus; its result is the identity as stored
    /// (what the internal identity commands' SetUserIntIdentityAsync gives).
    /// </summary>
    [Serializable]
    public sealed class SetUserIntIdentityAwaitableRequest : AwaitableRequest<IntIdentityEntity, SetUserIntIdentityRequest>
    {
        public SetUserIntIdentityAwaitableRequest(InitiatorContext initiatorContext, SetUserIntIdentityRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Removes a user's internal identity on the event bus; its result tells whether there was one
    /// (what DeleteUserIntIdentityAsync gives).
    /// </summary>
    [Serializable]
    public sealed class RemoveUserIntIdentityAwaitableRequest : AwaitableRequest<bool, RemoveUserIntIdentityRequest>
    {
        public RemoveUserIntIdentityAwaitableRequest(InitiatorContext initiatorContext, RemoveUserIntIdentityRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Sets one state on many user accounts on the event bus; its result is how many accounts changed (what the
    /// batch operations' MassUserAccountStateChange gives).
    /// </summary>
    [Serializable]
    public sealed class BatchUserAccountStateChangeAwaitableRequest : AwaitableRequest<int, BatchUserAccountStateChangeRequest>
    {
        public BatchUserAccountStateChangeAwaitableRequest(InitiatorContext initiatorContext, BatchUserAccountStateChangeRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Creates a user account on the event bus; its result is the account created.</summary>
    [Serializable]
    public sealed class CreateUserAccountAwaitableRequest : AwaitableRequest<UserAccountEntity, CreateUserAccount>
    {
        public CreateUserAccountAwaitableRequest(InitiatorContext initiatorContext, CreateUserAccount request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Patches a user account on the event bus; its result is the account patched, or the validation errors of the
    /// patch (as the account commands' PatchUserAccountAsync gives them).
    /// </summary>
    [Serializable]
    public sealed class PatchUserAccountAwaitableRequest : AwaitableRequest<FSharpResult<UserAccountEntity, object>, PatchUserAccount>
    {
        public PatchUserAccountAwaitableRequest(InitiatorContext initiatorContext, PatchUserAccount request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes a user account on the event bus; its result tells whether there was one to delete.</summary>
    [Serializable]
    public sealed class DeleteUserAccountAwaitableRequest : AwaitableRequest<bool, DeleteUserAccountRequest>
    {
        public DeleteUserAccountAwaitableRequest(InitiatorContext initiatorContext, DeleteUserAccountRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
