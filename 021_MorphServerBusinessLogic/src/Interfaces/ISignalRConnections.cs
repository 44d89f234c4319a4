using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The web console's SignalR connections, each with the user name and session it belongs to,
    /// and a callback that aborts it.
    /// </summary>
    public interface ISignalRConnections
    {
        void Remove(string connectionId);

        bool TryAdd(string connectionId, (string username, UserSessionId sessionId) data);

        bool TryGetValue(string connectionId, out (string username, UserSessionId sessionId) data);

        string[] GetConnectionsBySessionId(UserSessionId userSessionId);

        void RegisterAbort(string connectionId, Action abort);

        bool TryAbort(string connectionId);
    }
}
