/*
 * Reacts to changes of the built-in identity provider settings by bringing stored user data in
 * line with stricter values: it trims password history when fewer passwords are kept, and lowers
 * failed sign-in counters when a lock is switched off or its threshold drops. HandleAsync compares
 * the old and new IntIdPSettings. Only if at least one tightening is found does it open one
 * database scope, apply each change through it, log each change as a server log event on the bus,
 * and commit once at the end. UpdateSignInCounters does the per-user counter work for either
 * admins or generic users.
 */
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public class IdPCredentialsChangedEventHandler : ValdelioEventHandlerBase<EventBase>
{
    private readonly IIdentityManagementDbContext dbContext;
    private readonly IEventBusService eventBus;

    public IdPCredentialsChangedEventHandler(IIdentityManagementDbContext dbContext, IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
        this.dbContext = dbContext;
        this.eventBus = eventBus;
    }

    public override async Task HandleAsync(EventBase message)
    {
        if (message is IdPCredentialsChangedEvent @event)
        {
            IIdPCredentials oldCredentials = @event.OldCredentials;
            IIdPCredentials newCredentials = @event.NewCredentials;
            
            // Changes between other credential kinds, or from or to another kind, are ignored.
            if (oldCredentials is not IntIdPSettings oldIntIdPSettings ||
                newCredentials is not IntIdPSettings newIntIdPSettings)
            {
                return;
            }

            var maxPasswordsPerUserWasDecreased = newIntIdPSettings.GetMaxPasswordsPerUser() < oldIntIdPSettings.GetMaxPasswordsPerUser();
            // True when admin locking was applicable before and is not now.
            var adminLockAppliedForAll = oldIntIdPSettings.IsAdminLockApplicable && !newIntIdPSettings.IsAdminLockApplicable;
            // Only a lower threshold with locking kept on counts; raising it or turning locking on
            // leaves counters as they are.
            var adminLockThresholdWasDecremented = oldIntIdPSettings.IsAdminLockApplicable && newIntIdPSettings.IsAdminLockApplicable && newIntIdPSettings.AdminLockThreshold < oldIntIdPSettings.AdminLockThreshold;
            var genericUserLockAppliedForAll = oldIntIdPSettings.IsGenericUserLockApplicable && !newIntIdPSettings.IsGenericUserLockApplicable;
            var genericUserLockThresholdWasDecremented = oldIntIdPSettings.IsGenericUserLockApplicable && newIntIdPSettings.IsGenericUserLockApplicable && newIntIdPSettings.GenericUserLockThreshold < oldIntIdPSettings.GenericUserLockThreshold;

            if (maxPasswordsPerUserWasDecreased || adminLockAppliedForAll || adminLockThresholdWasDecremented || genericUserLockAppliedForAll || genericUserLockThresholdWasDecremented)
            {
                using IIdentityManagementDbScope scope = dbContext.CreateScope();

                // The initiator's name and id prefix every log line written below.
                var username = @event.InitiatorContext.UserIdentity.UserName;
                var userId = @event.InitiatorContext.UserIdentity.UserId;
                
                var subject = $"A user with name {username} and id {userId} has";

                if (maxPasswordsPerUserWasDecreased)
                {
                    scope.UserIntPasswordHistoryRepository.ApplyMaxCountPerUser(newIntIdPSettings.GetMaxPasswordsPerUser());

                    LogInfo(
                        $"{subject} changed the password history check parameters " +
                        $"of the Built-In Identity Provider, so the password history " +
                        $"will now be trimmed to {newIntIdPSettings.GetMaxPasswordsPerUser()}");
                }

                if (adminLockAppliedForAll)
                {
                    // With locking off, admin counters are capped at 0, which resets them.
                    UpdateSignInCounters(scope, isAdmin: true, threshold: 0);
                    
                    LogInfo($"{subject} disabled the sign-in locking for the admins for the Built-In Identity Provider, so the failed attempts counter for the admins will now be reset to 0");
                }

                if (adminLockThresholdWasDecremented)
                {
                    // Counters are capped one below the new threshold: lowering it from 5 to 3
                    // caps them at 2, so a user at 4 drops to 2 and a user at 1 keeps 1.
                    UpdateSignInCounters(scope, isAdmin: true, threshold: newIntIdPSettings.AdminLockThreshold - 1);
                    
                    LogInfo(
                        $"{subject} decreased the sign-in locking threshold for the admins " +
                        $"for the Built-In Identity Provider, so the failed attempts counter " +
                        $"for the admins will now be decreased to {newIntIdPSettings.AdminLockThreshold - 1}");
                }

                if (genericUserLockAppliedForAll)
                {
                    UpdateSignInCounters(scope, isAdmin: false, threshold: 0);
                    
                    LogInfo($"{subject} disabled the sign-in locking for the generic users for the Built-In Identity Provider, so the failed attempts counter for the generic users will now be reset to 0");
                }

                if (genericUserLockThresholdWasDecremented)
                {
                    UpdateSignInCounters(scope, isAdmin: false, threshold: newIntIdPSettings.GenericUserLockThreshold - 1);
                    
                    LogInfo(
                        $"{subject} decreased the sign-in locking threshold for the generic users " +
                        $"for the Built-In Identity Provider, so the failed attempts counter " +
                        $"for the generic users will now be decreased to {newIntIdPSettings.GenericUserLockThreshold - 1}");
                }

                // All trims and counter updates are committed together; the log events are already
                // queued even if this commit fails.
                await scope.CommitAsync();
            }
        }
    }

    private void LogInfo(string message)
    {
        // Logs go to the bus as ServerLogMessageEvent tagged with the runtime type name, not to
        // the direct logger.
        eventBus.EnqueueEvent(new ServerLogMessageEvent(GetType().Name, LogObjectBuilder.Info(message)));
    }

    public override Type[] KnownMessageTypes =>
    [
        typeof(IdPCredentialsChangedEvent)
    ];

    private static void UpdateSignInCounters(IIdentityManagementDbScope scope, bool isAdmin, int threshold)
    {
        // Selects users by whether ServerAdminViaWeb equals isAdmin, so each call touches exactly
        // one of the two groups.
        var activeUsers = scope.UsersRepository.GetAll()
            .Where(u => u.UserPermissionConfiguration.ServerAdminViaWeb == isAdmin)
            .Select(u => u.UserId)
            .ToArray();
        // Keeps only identities with no AccountLockoutTime; identities with one set are not
        // updated.
        var lockedOutUsers = scope.UserIntIdentitiesRepository.GetUsersIntIdentity(activeUsers)
            .Where(i => i.AccountLockoutTime is null);
        foreach (var user in lockedOutUsers)
        {
            // Last failed attempt and last sign-in are copied through unchanged; only the count is
            // lowered via Math.Min, so counts already at or below the threshold stay as they are.
            var request = new UpdateSigninCountersDbRequest(
                user.UserId,
                user.LastFailedSigninAttempt,
                Math.Min(user.BadLogonCount, threshold),
                null,
                user.LastSignin);
            
            scope.UserIntIdentitiesRepository.UpdateSigninCounters(request);
        }
    }
}
