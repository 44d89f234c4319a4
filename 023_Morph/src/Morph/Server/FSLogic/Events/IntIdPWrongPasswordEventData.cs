/*
 * Carries one wrong password attempt to
 * IdPSignInRegistrationService.RegisterWrongPasswordAttemptAsync: the account's UserId selects the
 * identity to update, LastFailedAttempt is stored as the last failed attempt and, when the lock
 * threshold is reached, also as the lockout time, and IsAdminUser picks the admin threshold pair
 * over the generic one. The constructor sets all three values, and the public surface only reads
 * them.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Microsoft.FSharp.Core;
using System.Runtime.ExceptionServices;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class IntIdPWrongPasswordEventData
    {
        internal UserAccountEntity userAccountEntity;
        internal DateTime lastFailedAttempt;
        internal bool isAdminUser;

        public IntIdPWrongPasswordEventData(UserAccountEntity userAccountEntity, DateTime lastFailedAttempt, bool isAdminUser)
        {
            this.userAccountEntity = userAccountEntity;
            this.lastFailedAttempt = lastFailedAttempt;
            this.isAdminUser = isAdminUser;
        }

        public UserAccountEntity UserAccountEntity => userAccountEntity;

        public DateTime LastFailedAttempt => lastFailedAttempt;

        /// <summary>Whether the account is a server administrator (the admin lock threshold applies).</summary>
        public bool IsAdminUser => isAdminUser;
    }
}
