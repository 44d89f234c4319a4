namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using Microsoft.FSharp.Core;

/// <summary>
/// The host name and port the server is reached by from outside, used to build links to it. Both
/// are optional; a new setting has neither.
/// </summary>
[Serializable]
public sealed class ServerNameSetting
{
    public ServerNameSetting()
        : this(FSharpOption<string>.None, FSharpOption<int>.None)
    {
    }

    public ServerNameSetting(FSharpOption<string> serverHost, FSharpOption<int> serverPort)
    {
        ServerHost = serverHost;
        ServerPort = serverPort;
    }

    public FSharpOption<string> ServerHost { get; }

    public FSharpOption<int> ServerPort { get; }

    /// <summary>
    /// True when a host is set; a port alone does not name the server.
    /// </summary>
    public bool IsConfigured() => FSharpOption<string>.get_IsSome(ServerHost);
}
