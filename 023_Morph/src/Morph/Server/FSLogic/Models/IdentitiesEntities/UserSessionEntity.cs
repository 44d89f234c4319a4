using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.IdentitiesEntities
{
    /// <summary>
    /// A kept user session as the sessions table holds it; <see cref="SignatureVerified"/> is false
    /// for a row changed outside the repository.
    /// </summary>
    [Serializable]
    public sealed class UserSessionEntity
    {
        public UserSessionEntity(UserSessionId userSessionId, UserId userId, FSharpOption<UserLoginId> userLoginId, IdPId idPId, DateTime createdOn,
            FSharpOption<DateTime> lastRenewal, DateTime validTill, UserSessionPersistedData sessionData, DateTime lastUpdated, SessionState state,
            bool signatureVerified)
        {
            UserSessionId = userSessionId;
            UserId = userId;
            UserLoginId = userLoginId;
            IdPId = idPId;
            CreatedOn = createdOn;
            LastRenewal = lastRenewal;
            ValidTill = validTill;
            SessionData = sessionData;
            LastUpdated = lastUpdated;
            State = state;
            SignatureVerified = signatureVerified;
        }

        public UserSessionId UserSessionId { get; }
        public UserId UserId { get; }
        public FSharpOption<UserLoginId> UserLoginId { get; }
        public IdPId IdPId { get; }
        public DateTime CreatedOn { get; }
        public FSharpOption<DateTime> LastRenewal { get; }
        public DateTime ValidTill { get; }
        public UserSessionPersistedData SessionData { get; }
        public DateTime LastUpdated { get; }
        public SessionState State { get; }
        public bool SignatureVerified { get; }
    }
}
