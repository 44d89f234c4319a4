using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Sets a user's server-wide permissions on the event bus; its result is the account as stored (what the user
    /// permissions commands' SetUserPermissionsAsync gives).
    /// </summary>
    [Serializable]
    public sealed class SetUserPermissionsAwaitableRequest : AwaitableRequest<UserAccountEntity, SetUserPermissionsRequest>
    {
        public SetUserPermissionsAwaitableRequest(InitiatorContext initiatorContext, SetUserPermissionsRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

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

    /// <summary>Links a group of an identity provider as a user group on the event bus; its result is the group stored.</summary>
    [Serializable]
    public sealed class AddExtUserGroupAwaitableRequest : AwaitableRequest<UserGroupEntity, AddExtUserGroupRequest>
    {
        public AddExtUserGroupAwaitableRequest(InitiatorContext initiatorContext, AddExtUserGroupRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Patches a user group on the event bus; its result is the group patched, or the validation errors of the patch
    /// (as the group commands' PatchUserGroupAsync gives them).
    /// </summary>
    [Serializable]
    public sealed class PatchUserGroupAwaitableRequest : AwaitableRequest<FSharpResult<UserGroupEntity, object>, PatchUserGroupRequest>
    {
        public PatchUserGroupAwaitableRequest(InitiatorContext initiatorContext, PatchUserGroupRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes a user group on the event bus; its result tells whether there was one to delete.</summary>
    [Serializable]
    public sealed class DeleteUserGroupAwaitableRequest : AwaitableRequest<bool, DeleteUserGroupRequest>
    {
        public DeleteUserGroupAwaitableRequest(InitiatorContext initiatorContext, DeleteUserGroupRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes the user groups of one identity provider on the event bus; its result is how many were removed.</summary>
    [Serializable]
    public sealed class DeleteUserGroupsByIdPAwaitableRequest : AwaitableRequest<int, DeleteUserGroupsByIdPRequest>
    {
        public DeleteUserGroupsByIdPAwaitableRequest(InitiatorContext initiatorContext, DeleteUserGroupsByIdPRequest request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Adds a login of an identity provider's user to a user account on the event bus; its result is the login stored.</summary>
    [Serializable]
    public sealed class AddUserLoginAwaitableRequest : AwaitableRequest<UserLoginEntity, CreateUserLogin>
    {
        public AddUserLoginAwaitableRequest(InitiatorContext initiatorContext, CreateUserLogin request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Adds a deferred login (an identity provider's user not resolved yet) to a user account on the event bus; its
    /// result is the login stored.
    /// </summary>
    [Serializable]
    public sealed class AddDeferredUserLoginAwaitableRequest : AwaitableRequest<UserLoginEntity, CreateDeferredUserLogin>
    {
        public AddDeferredUserLoginAwaitableRequest(InitiatorContext initiatorContext, CreateDeferredUserLogin request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes a login of a user account on the event bus; its result tells whether there was one to delete.</summary>
    [Serializable]
    public sealed class DeleteUserLoginAwaitableRequest : AwaitableRequest<bool, DeleteUserLogin>
    {
        public DeleteUserLoginAwaitableRequest(InitiatorContext initiatorContext, DeleteUserLogin request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>Deletes the logins of one identity provider on the event bus; its result is how many were removed.</summary>
    [Serializable]
    public sealed class DeleteUserLoginsByIdPAwaitableRequest : AwaitableRequest<int, DeleteUserLoginsByIdP>
    {
        public DeleteUserLoginsByIdPAwaitableRequest(InitiatorContext initiatorContext, DeleteUserLoginsByIdP request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
