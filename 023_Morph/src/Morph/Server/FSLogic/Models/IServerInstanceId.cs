using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Defines server instance identity along with run id
    /// </summary>
    public interface IServerInstanceId
    {
        /// <summary>
        /// The run id tells apart separate runs of the same server instance.
        /// </summary>
        Guid InstanceRunId { get; }
    }
}
