using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The identity of this run of the server: a new run id each time the server starts.
    /// </summary>
    public sealed class ServerInstanceId : IServerInstanceId
    {
        public Guid InstanceRunId { get; } = Guid.NewGuid();
    }
}
