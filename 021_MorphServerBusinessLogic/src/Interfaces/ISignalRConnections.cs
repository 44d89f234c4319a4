using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The open SignalR connections of the web console by connection id, each with the user name and session it
    /// was opened under, and the callbacks that abort them.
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
