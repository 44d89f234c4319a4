using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Agent.Services;

/// <summary>
/// Fixed run identifier of the current instance,
/// implementing <see cref="IServerInstanceId"/>
/// </summary>
internal class ServerInstanceId : IServerInstanceId
{
    /// <summary>
    /// Fixed when the instance is built and never changes afterwards.
    /// </summary>
    private readonly Guid guid;

    public ServerInstanceId(Guid guid)
    {
        this.guid = guid;
    }

    public Guid InstanceRunId => this.guid;
}
