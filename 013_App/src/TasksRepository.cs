/*
 * Adapts a repository of scheduled jobs to the scheduler's item-collection interfaces. Items
 * builds a new array from the space's tasks on each read, and the space names pass straight
 * through from the repository.
 */
using App.Controls;
using Morph.Scheduler;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class SchedulableItemAdapter
    : ISchedulableItemCollection<ScheduledJob>, ISchedulableItemCollection
{
    private readonly TasksRepository<ScheduledJob> _tasksRepository;
    /// <summary>
    /// A null repository throws at construction, so the other members can use it without a check.
    /// </summary>
    public SchedulableItemAdapter(TasksRepository<ScheduledJob> TasksRepository)
        => _tasksRepository = TasksRepository ?? throw new ArgumentNullException(nameof(TasksRepository));

    public ISchedulable<ScheduledJob>[] Items =>
        _tasksRepository
            .SpaceTasks
            .GetTasks()
            .Select(PI => (ISchedulable<ScheduledJob>)PI)
            .ToArray();

    public string SpaceName => _tasksRepository.SpaceName;
    public string SpaceNameNormalized => _tasksRepository.SpaceNameNormalized;
}
