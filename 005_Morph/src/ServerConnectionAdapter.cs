/*
 * Presents a server connection as an IServerConnection bound to one space name. Every member
 * forwards to the wrapped connection except SpaceName, which returns the name given at
 * construction.
 */
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.DataDrivers.MorphServer;
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.Sdk.Model;

internal sealed class ServerConnectionAdapter(ServerConnection server, string spaceName) : IServerConnection
{
    public IExtendedMorphServerApiClient ApiClient => server.ApiClient;
    public bool UsesHttps => server.UsesHttps;
    public Guid LocalIdentifier => server.LocalIdentifier;
    public ApiSession ApiSession => server.ApiSession;

    public List<string> AccessibleSpaces => server.AccessibleSpaces;
    /// <summary>
    /// Here spaceName is the method parameter, which hides the constructor's spaceName, so the
    /// check is for the space passed in and not the adapter's own.
    /// </summary>
    public bool HasAccessToSpace(string spaceName) => server.HasAccessToSpace(spaceName);
    public HashSet<UserSpacePermission> UserPermissions => server.UserPermissions;
    public bool HasPermission(UserSpacePermission permission) => server.HasPermission(permission);
    public string SpaceName => spaceName;
    public bool IsAlive => server.IsAlive;
    public override string ToString() => $"{StringResolver.Lookup(-1523426975)}{SpaceName}@{server}";
}
