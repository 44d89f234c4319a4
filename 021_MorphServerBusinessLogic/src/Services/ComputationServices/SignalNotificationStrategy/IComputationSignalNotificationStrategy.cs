/*
 * Publishes computation lifecycle changes: appearing in a server space, status text, state changes
 * and disappearing. Each strategy reports its NotificationStrategyType. Appearing and disappearing
 * return tasks, while text and state changes are void calls with nothing to await.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy
{
    /// <summary>
    /// Contract of a computation SignalR events publishing
    /// </summary>
    public interface IComputationSignalNotificationStrategy
    {
        NotificationStrategyType NotificationStrategyType { get; }
        Task NotifyAppearing(IServerSpace serverSpace, Computation computation);
        void ComputationStatusTextChanged(Computation computation, string statusTextStatusText);
        Task ComputationDisappearingAsync(Computation computation);
        void ComputationStateChanged(Computation computation, ComputationState computationState);
    }
}
