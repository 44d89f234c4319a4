using System;
using System.Collections.Generic;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>An open connection to a server space: the client, the session, and what the session may do there.</summary>
    /// <remarks>The extended client (<c>ApiClient</c> as IExtendedMorphServerApiClient) is declared in IServerConnection.Client.cs.</remarks>
    public partial interface IServerConnection : IServerSpaceConnection
    {
        bool UsesHttps { get; }

        /// <summary>The session's own identifier (Guid.Empty without a session).</summary>
        Guid LocalIdentifier { get; }

        List<string> AccessibleSpaces { get; }

        HashSet<UserSpacePermission> UserPermissions { get; }

        /// <summary>Whether both a client and an open session are there.</summary>
        bool IsAlive { get; }

        bool HasAccessToSpace(string spaceName);

        bool HasPermission(UserSpacePermission permission);
    }
}
