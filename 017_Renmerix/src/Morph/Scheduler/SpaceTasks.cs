/*
 * Keeps one space's jobs in an observable collection and relays each job's property changes and
 * log records to space-level events. loadJob reads a job's XML file, passes it through the
 * conversion factory, deserializes it under the space name, adds it to the collection, reschedules
 * it and then subscribes to its events. Per-job log handlers are stored by job ID, so
 * unsubscribing removes the same delegate that subscribing attached. Dispose unsubscribes every
 * job and detaches the collection handler, and DropTasks hands each XML file in the tasks folder
 * to the deletion helper before deleting the folder.
 */
namespace Morph.Scheduler
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.IO.Abstractions;
  using System.Text;
  using System.Xml.Linq;

  using Helpers;
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;
  using Morph.Scheduler;
  using Morph.Scheduler.Converter;

  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public partial class SpaceTasks : SpaceTasksBase, IDisposable
  {
    internal string tasksFolder;

    internal SpaceRef spaceRef;

    internal ServerLogger logger;

    internal JobConversionFactory jobConversionFactory;

    internal IFileSystem fileSystem;
 
    /// <summary>
    /// Backing F# events for OnJobPropertyChanged, OnJobLogEvent and OnJobsCollectionChanged;
    /// subscribers register through the event accessors below.
    /// </summary>
    internal FSharpEvent<JobPropertyChangedEventHandler, JobPropertyChangedEventArgs> jobPropertyChanged;

    internal FSharpEvent<JobLogEventHandler, JobLogEventArgs> jobLogEvent;

    internal FSharpEvent<JobCollectionChangedHandler, NotifyCollectionChangedEventArgs> jobsCollectionChanged;

    internal String _name;

    internal  object _lock;

    /// <summary>
    /// Maps a job ID to the log handler attached to that job's logger, keeping the delegate
    /// instance needed to remove it later.
    /// </summary>
    internal ConcurrentDictionary<Guid, FSharpHandler<LogRecord>> _logHanlders;

    internal bool _tasksLoaded;

    internal string logsFolder;

    internal ObservableCollection<Job> _tasks;

    /// <summary>
    /// Read-only view handed out by Items, so callers cannot change the job list directly.
    /// </summary>
    internal ReadOnlyObservableCollection<Job> _ro_tasks;

    internal FSharpFunc<String, Unit> logError;

    internal FSharpFunc<String, Unit> logDebug;

    internal PropertyChangedEventHandler jobPropertyChangedHandler;

    internal NotifyCollectionChangedEventHandler jobsCollectionChangedHandler;

    public override ReadOnlyObservableCollection<Job> Items
    {
      get
      {
        // Every read calls LoadTasks before returning the view.
        this.LoadTasks();
        return this._ro_tasks;
      }
    }

    public override Job BuildEmptyJob()
    {
      SpaceTasks _this = this;
      // The new job's logger builder points at this space's logs folder, the same folder loadJob
      // uses.
      TaskLoggerBuilder loggerBuilder = _this.buildTaskLoggerBuilder(this.logsFolder);
      return new Job(this.spaceRef.spaceName, loggerBuilder);
    }

    public override void DropTasks()
    {
      IDirectoryInfo directoryInfo = this.fileSystem.DirectoryInfo.New(this.tasksFolder);
      // Only files matching *.xml directly in the tasks folder are listed.
      IFileInfo[] fileInfoArray = directoryInfo.GetFiles("*.xml");
      SpaceTasks _this = this;
      if (fileInfoArray != null)
      {
        IFileInfo[] files = fileInfoArray;
        int length = files.Length;
        
        var i = 0;
        while (i < length)
        {
          IFileInfo path = files[i];
          TaskFileOperations.DeleteJobFile(_this, path);
          ++i;
        }
      }
      else
      {
        throw new ArgumentNullException("array");
      }
      // Example: with three files found, this logs "3 jobs dropped successfully".
      this.logDebug.Invoke(string.Format( "{0:d} jobs dropped successfully" , fileInfoArray.Length));
      // This is a non-recursive delete, which the file system accepts only when the folder is
      // empty.
      this.fileSystem.Directory.Delete(this.tasksFolder);
    }

    public override event JobPropertyChangedEventHandler OnJobPropertyChanged
    {
      add
      {
        this.jobPropertyChanged.Publish.AddHandler(value);
      }
      remove
      {
        this.jobPropertyChanged.Publish.RemoveHandler(value);
      }
    }

    public override event JobLogEventHandler OnJobLogEvent
    {
      add
      {
        this.jobLogEvent.Publish.AddHandler(value);
      }
      remove
      {
        this.jobLogEvent.Publish.RemoveHandler(value);
      }
    }

    public override event JobCollectionChangedHandler OnJobsCollectionChanged
    {
      add
      {
        this.jobsCollectionChanged.Publish.AddHandler(value);
      }
      remove
      {
        this.jobsCollectionChanged.Publish.RemoveHandler(value);
      }
    }

    public virtual void Dispose(bool disposing)
    {
      SpaceTasks _this = this;
      if (disposing)
      {
        ObservableCollection<Job> source = _this._tasks;
        // Disposing with no job collection throws instead of skipping cleanup.
        if (source == null)
          throw new ArgumentNullException("source");
        
        IEnumerator<Job> enumerator = source.GetEnumerator();
        while(enumerator.MoveNext())
        {
          // Detaches the property handler and any recorded log handler from each job.
          _this.unsubscribeJobEvents(enumerator.Current);
        }

        _this._tasks.CollectionChanged -= this.jobsCollectionChangedHandler;
      }
    }

    void IDisposable.Dispose()
    {
      this.Dispose(true);
    }

    internal void subscribeJobEvents(Job job)
    {
      SpaceTasks _this = this;
      job.PropertyChanged += _this.jobPropertyChangedHandler;
      if (job.Logger == null)
        return;
      
      // The closure captures the job, so each log record reaches JobLogEvent together with the job
      // it came from.
      FSharpHandler<LogRecord> action = new FSharpHandler<LogRecord>((sender, record) => _this.JobLogEvent(job, record));
      job.Logger.Value.Add(action);
      // Stored by job ID because removal needs this exact delegate; a new lambda would not match
      // it.
      bool flag = _this._logHanlders.TryAdd(job.ID, action);
    }

    internal void unsubscribeJobEvents(Job job)
    {
      job.PropertyChanged -= this.jobPropertyChangedHandler;
      
      if (job.Logger != null )
      {
        FSharpHandler<LogRecord> item2;
        // Only a handler recorded at subscribe time can be removed from the job's logger.
        if(_logHanlders.TryRemove(job.ID, out item2))
        {
          
          job.Logger.Value.Remove(item2);
        }
      }
    }

    internal TaskLoggerBuilder buildTaskLoggerBuilder(string tasksLogsFolder)
    {
      return new TaskLoggerBuilder(tasksLogsFolder);
    }

    internal void loadJob(string path, JobConversionFactory convertor)
    {
      SpaceTasks _this = this;
      TaskLoggerBuilder loggerBuilder = _this.buildTaskLoggerBuilder(this.logsFolder);
      // The conversion factory transforms the loaded XML, and only its result is deserialized.
      XDocument doc = convertor.Convert(XDocument.Load(path));
      Job job = Job.XmlDeSerialize(_this.spaceRef.spaceName, loggerBuilder, doc);
      // Adding to the observable collection raises its CollectionChanged for any listeners.
      _this._tasks.Add(job);

      job.Reschedule();
      string longId = job.LongID;
      this.logDebug.Invoke(string.Format( "Loaded job {0}.",longId));
      _this.subscribeJobEvents(job);
    }
  }
}
