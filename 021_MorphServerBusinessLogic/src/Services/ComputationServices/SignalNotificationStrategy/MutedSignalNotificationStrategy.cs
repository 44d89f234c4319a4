/*
 * Strategy that drops every computation event. The async methods return a completed task and the
 * void methods do nothing, so a computation resolved to the Muted type raises no signals. The
 * Muted value is the resolver's key for it.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy
{
    public sealed class MutedSignalNotificationStrategy : IComputationSignalNotificationStrategy
    {
        public NotificationStrategyType NotificationStrategyType => NotificationStrategyType.Muted;

        public Task NotifyAppearing(IServerSpace serverSpace, Computation computation)
        {
            return Task.CompletedTask;
        }

        public void ComputationStatusTextChanged(Computation computation, string statusTextStatusText)
        {
            
        }

        public Task ComputationDisappearingAsync(Computation computation)
        {
            return Task.CompletedTask;
        }

        public void ComputationStateChanged(Computation computation, ComputationState computationState)
        {
            
        }
    }
}
