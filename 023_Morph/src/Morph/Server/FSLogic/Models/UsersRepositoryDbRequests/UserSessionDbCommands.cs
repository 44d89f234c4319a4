using System;
using System.Net;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.UsersRepositoryDbRequests
{
    // The commands of the sessions table (IUserSessionsRepository), with the columns each one sets.

    /// <summary>A new kept session, active from <see cref="CreatedOn"/> to <see cref="ValidTill"/>.</summary>
    [Serializable]
    public sealed class CreateSessionDbCommand
    {
        public CreateSessionDbCommand(UserSessionId userSessionId, UserId userId, FSharpOption<UserLoginId> userLoginId, IdPId idPId,
            DateTime createdOn, DateTime validTill, UserSessionPersistedData sessionData)
        {
            UserSessionId = userSessionId;
            UserId = userId;
            UserLoginId = userLoginId;
            IdPId = idPId;
            CreatedOn = createdOn;
            ValidTill = validTill;
            SessionData = sessionData;
        }

        public UserSessionId UserSessionId { get; }
        public UserId UserId { get; }
        public FSharpOption<UserLoginId> UserLoginId { get; }
        public IdPId IdPId { get; }
        public DateTime CreatedOn { get; }
        public DateTime ValidTill { get; }
        public UserSessionPersistedData SessionData { get; }
    }

    /// <summary>A session renewed at <see cref="RenewedOn"/> from <see cref="IpAddress"/>, now valid till <see cref="ValidTill"/>.</summary>
    [Serializable]
    public sealed class RenewSessionDbCommand
    {
        public RenewSessionDbCommand(UserSessionId userSessionId, DateTime renewedOn, DateTime validTill, IPAddress ipAddress)
        {
            UserSessionId = userSessionId;
            RenewedOn = renewedOn;
            ValidTill = validTill;
            IpAddress = ipAddress;
        }

        public UserSessionId UserSessionId { get; }
        public DateTime RenewedOn { get; }
        public DateTime ValidTill { get; }
        public IPAddress IpAddress { get; }
    }

    /// <summary>A session closed for the given reason.</summary>
    [Serializable]
    public sealed class CloseSessionsDbCommand
    {
        public CloseSessionsDbCommand(UserSessionId userSessionId, string closeReason)
        {
            UserSessionId = userSessionId;
            CloseReason = closeReason;
        }

        public UserSessionId UserSessionId { get; }
        public string CloseReason { get; }
    }

    /// <summary>Removes the closed sessions and those that expired before <see cref="ValidTillBefore"/>.</summary>
    [Serializable]
    public sealed class CleanupSessionsDbCommand
    {
        public CleanupSessionsDbCommand(DateTime validTillBefore)
        {
            ValidTillBefore = validTillBefore;
        }

        public DateTime ValidTillBefore { get; }
    }
}
