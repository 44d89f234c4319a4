using System;

using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Server-specific implementation of task repository
    /// </summary>
    [Serializable]
    public partial class ServerTasksRepository : TasksRepository<ServerJob>, IServerTasksRepository
    {
        /// <summary>
        /// Kept as a plain int, not an enum.
        /// </summary>
        internal int repositoryState;
    }
}
