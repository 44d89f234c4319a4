using System;
using System.Threading;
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
}
