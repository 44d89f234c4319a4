using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The optional features each SignalR connection asked for.
    /// </summary>
    public interface ISignalRUpgradedConnections
    {
        void Remove(string connectionId);

        bool TryAdd(string connectionId, SignalRUpgradedFeatures data);

        SignalRUpgradedFeatures GetValueOrDefault(string connectionId);
    }
}
