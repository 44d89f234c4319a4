using System;
using System.Collections.Generic;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>An open connection to a server space: the client, the session, and what the session may do there.</summary>
    public interface IServerConnection
    {
        IExtendedMorphServerApiClient ApiClient { get; }

        ApiSession ApiSession { get; }

        string SpaceName { get; }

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
