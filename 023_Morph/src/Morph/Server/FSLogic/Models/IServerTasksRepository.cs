using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Adds the space's tasks as a ServerJobCollection on top of ITasksRepository.
    /// </summary>
    public interface IServerTasksRepository : ITasksRepository
    {
        /// <summary>
        /// Gets the collection of tasks associated with the current space's tasks repository.
        /// </summary>
        ServerJobCollection SpaceTasks { get; }
    }
}
