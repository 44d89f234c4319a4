/*
 * Keeps the sign-in counters of user accounts up to date after sign-in attempts, and each call
 * works in its own database scope that it commits at the end. A wrong password raises the stored
 * bad-password count of the account's internal identity. When the applicable threshold is reached,
 * the call also sets a lockout time and logs a warning through the event bus pipe. A succeeded
 * sign-in stores the last sign-in time and, for internal logins, resets that count to zero.
 * Thresholds, and whether they apply, are read from ILockThresholdsProvider on every wrong
 * password instead of being cached here.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.IdentityManagement.Executors
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class IdPSignInRegistrationService : IIdPSignInRegistrationService
    {
        internal ILockThresholdsProvider lockThresholdsProvider;
        internal IEventBusPipe<IdPSignInRegistrationService> eventBusPipe;
        internal IIdentityManagementDbContext dbContext;

        public IdPSignInRegistrationService(ILockThresholdsProvider lockThresholdsProvider, IEventBusPipe<IdPSignInRegistrationService> eventBusPipe,
            IIdentityManagementDbContext dbContext)
        {
            this.lockThresholdsProvider = lockThresholdsProvider;
            this.eventBusPipe = eventBusPipe;
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Counts a wrong password of an internal identity; once the count reaches the lock
        /// threshold that applies to the account (the admin one for administrators), the account
        /// is locked from that attempt on, until its password is set again.
        /// </summary>
        public async Task RegisterWrongPasswordAttemptAsync(InitiatorContext initiatorContext, IntIdPWrongPasswordEventData requestData, CancellationToken cancellationToken)
        {
            // The reads and the counter update share this scope, and only CommitAsync at the end
            // persists the update; the using disposes the scope on every exit path, the early
            // return included.
            using var scope = this.dbContext.CreateScope();
            var userId = requestData.UserAccountEntity.UserId;
            var identity = scope.UserIntIdentitiesRepository.GetUserIntIdentity(userId);
            // An account with no internal identity has no wrong password count to keep, so the
            // attempt is dropped before anything is written.
            if (identity == null)
            {
                return;
            }

            // The count includes this attempt: a stored count of 2 becomes 3.
            var badLogonCount = identity.Value.BadLogonCount + 1;
            // Administrators are judged by the admin pair and everyone else by the generic pair,
            // and both values are fetched again on each attempt.
            var (applicable, threshold) = requestData.IsAdminUser
                ? (this.lockThresholdsProvider.IsAdminLockApplicable(), this.lockThresholdsProvider.AdminLockThreshold())
                : (this.lockThresholdsProvider.IsGenericUserLockApplicable(), this.lockThresholdsProvider.GenericUserLockThreshold());
            var lockout = identity.Value.AccountLockoutTime;
            // The lockout time is set once: a stored lockout time is kept, so later wrong
            // passwords still raise the count but neither move that time nor log again. Example:
            // with threshold 3, a stored count of 2, no lockout and the lock applicable, the count
            // becomes 3, 3 >= 3 holds, and lockout takes this attempt's time. If the lock is not
            // applicable, the count still rises to 3 but no lockout is set.
            if (lockout == null && applicable && badLogonCount >= threshold)
            {
                lockout = FSharpOption<DateTime>.Some(requestData.LastFailedAttempt);
                this.eventBusPipe.LogWarn($"User '{requestData.UserAccountEntity.UserName.AsString()}' is locked after {badLogonCount} wrong passwords");
            }

            // The failed-attempt time is always replaced with this attempt's time, while the last
            // succeeded sign-in is carried over from the stored identity.
            scope.UserIntIdentitiesRepository.UpdateSigninCounters(new Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpdateSigninCountersDbRequest(
                userId, FSharpOption<DateTime>.Some(requestData.LastFailedAttempt), badLogonCount, lockout, identity.Value.LastSignin));
            await scope.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Records a succeeded sign-in on the user account; an internal identity also starts its
        /// wrong password count again.
        /// </summary>
        public async Task RegisterIdPSucceededSignin(InitiatorContext initiatorContext, IdPSucceededSigninData requestData, CancellationToken cancellationToken)
        {
            using var scope = this.dbContext.CreateScope();
            var userId = requestData.UserAccountEntity.UserId;
            // The last sign-in time goes on the user account for every login kind, before any
            // identity is looked up.
            scope.UsersRepository.UpdateLastSignIn(new Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpdateUserLastSignInDbRequest(userId, requestData.LastSucceededLogin));
            // Only internal logins have a count to reset; for any other SigninLogin case the
            // lookup is skipped and identity stays null.
            var identity = requestData.SigninLogin is SigninLogin.Internal ? scope.UserIntIdentitiesRepository.GetUserIntIdentity(userId) : null;
            if (identity != null)
            {
                // Only the count and the last sign-in change: the count goes back to 0 and the
                // last sign-in takes this login's time. The last failed attempt and any lockout
                // time are written back as stored, so a stored lockout time stays in place.
                scope.UserIntIdentitiesRepository.UpdateSigninCounters(new Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpdateSigninCountersDbRequest(
                    userId, identity.Value.LastFailedSigninAttempt, 0, identity.Value.AccountLockoutTime, FSharpOption<DateTime>.Some(requestData.LastSucceededLogin)));
            }

            await scope.CommitAsync().ConfigureAwait(false);
        }
    }
}
