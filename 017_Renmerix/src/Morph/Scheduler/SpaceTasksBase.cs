/*
 * Defines the contract for a space's job store: listing, creating, adding, updating, removing,
 * loading, rescheduling and cancelling jobs, plus events for job property, log and collection
 * changes. Subclasses supply all of this. The base itself only exposes its spaceName and
 * spaceReference fields through the read-only SpaceName and SpaceRef properties.
 */
namespace Morph.Scheduler
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.ObjectModel;
  using System.Diagnostics.CodeAnalysis;

  using Microsoft.FSharp.Core;
  using Morph.Scheduler;
  using Morph.Scheduler.Converter;

  [Serializable]
  [AbstractClass]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public abstract class SpaceTasksBase
  {
    /// <summary>
    /// Exposed as SpaceName; nothing in this class assigns it.
    /// </summary>
    internal string spaceName;

    /// <summary>
    /// Exposed as SpaceRef; nothing in this class assigns it.
    /// </summary>
    internal SpaceRef spaceReference;
    public abstract ReadOnlyObservableCollection<Job> Items
    {
      get;
    }

    public abstract Job BuildEmptyJob();

    public abstract void AddNewJob(Job job);

    public abstract void UpdateJob(Job job);

    public abstract void RemoveJob(Job job);

    public abstract void LoadTasks();

    public abstract void ReplaceLogger(string newTasksLogsFolder);

    public abstract void CancelAllTasks();

    public abstract void RescheduleAllTasks();

    public abstract void IterateOver(Action<Job> callback);

    public abstract bool IsAnyTaskRunning
    {
      get;
    }

    public abstract Job GetJobByIdOrDefault(Guid id);

    public abstract void DropTasks();

    public abstract event JobPropertyChangedEventHandler OnJobPropertyChanged;

    public abstract event JobLogEventHandler OnJobLogEvent;

    public abstract event JobCollectionChangedHandler OnJobsCollectionChanged;

    public string SpaceName
    {
      get
      {
        return this.spaceName;
      }
    }

    public SpaceRef SpaceRef
    {
      get
      {
        return this.spaceReference;
      }
    }
  }


}
