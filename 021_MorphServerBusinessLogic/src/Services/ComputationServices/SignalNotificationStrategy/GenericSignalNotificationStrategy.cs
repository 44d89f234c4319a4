/*
 * Passes computation lifecycle events to the notifications service: a computation appearing, its
 * status text changing, its state changing and its disappearing. Each method checks its arguments
 * for null first. It reports the Generic strategy type, which is the key the resolver finds it
 * under. TaskSignalNotificationStrategy derives from it and overrides the type and the appear and
 * disappear methods.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy
{
    public class GenericSignalNotificationStrategy : IComputationSignalNotificationStrategy
    {
        private readonly INotificationsService _notificationsService;

        /// <summary>
        /// Virtual so that a subclass is registered under its own key and not as Generic.
        /// </summary>
        public virtual NotificationStrategyType NotificationStrategyType => NotificationStrategyType.Generic;

        public GenericSignalNotificationStrategy(INotificationsService notificationsService)
        {
            // A null service is not rejected here; the field then stays null.
            if (notificationsService != null)
                _notificationsService = notificationsService;
        }

        public virtual Task NotifyAppearing(IServerSpace serverSpace, Computation computation)
        {
            if (serverSpace == null)
                throw new ArgumentNullException(nameof(serverSpace));
            if (computation == null)
                throw new ArgumentNullException(nameof(computation));

            // The space is null-checked but not forwarded; only the computation goes to the
            // notifications service.
            _notificationsService.ComputationAppeared(computation);

            return Task.CompletedTask;
        }

        public void ComputationStatusTextChanged(Computation computation, string statusText)
        {
            if (computation == null)
                throw new ArgumentNullException(nameof(computation));
            
            // The status text is forwarded as given and is not null-checked.
            _notificationsService.ComputationStatusTextChanged(computation, statusText);
        }

        public virtual Task ComputationDisappearingAsync(Computation computation)
        {
            if (computation == null)
                throw new ArgumentNullException(nameof(computation));
            _notificationsService.ComputationDisappeared(computation);

            return Task.CompletedTask;
        }

        public void ComputationStateChanged(Computation computation, ComputationState computationState)
        {
            if (computation == null)
                throw new ArgumentNullException(nameof(computation));
            // The state passed in is null-checked and sent as given.
            if (computationState == null)
                throw new ArgumentNullException(nameof(computationState));

            _notificationsService.ComputationStateChanged(computation, computationState);
        }
    }
}
