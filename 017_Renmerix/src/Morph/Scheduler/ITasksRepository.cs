using System;

namespace Morph.Scheduler
{
    /// <summary>
    /// The tasks of one space as a store: how many it holds, and reading them again from their files.
    /// </summary>
    public interface ITasksRepository
    {
        int TaskCount { get; }

        /// <summary>
        /// Reads the tasks again; returns one error for each task file that can't be read.
        /// </summary>
        Exception[] ReloadTasks();
    }
}
