/*
 * Schedules jobs across attached spaces. Start launches a background task on a fresh cancellation
 * token and keeps the token source, whose presence alone makes IsRunning true. Stop cancels that
 * token, clears it and then asks each attached space to cancel its tasks. StartJob runs one job as
 * a long-running task after copying the job's parameters into the given run session and raising
 * OnBeforeTaskStarted, and it refuses disabled or already running jobs with a warning. CancelJob
 * likewise refuses jobs that are not running, and the success and failure callbacks and the server
 * logger sit in fields that callers can replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
  [global::System.Serializable]
  public partial class Scheduler : IScheduler
  {
    /// <summary>
    /// Raised by StartJob for each job just before its task is created, and exposed through the
    /// OnBeforeTaskStarted event.
    /// </summary>
    internal FSharpEvent<Job> onBeforeTaskStarted;

    /// <summary>
    /// The spaces whose tasks Stop cancels one by one.
    /// </summary>
    internal List<SpaceBase> spaces;

    internal object _lock;

    /// <summary>
    /// None (null) while stopped and Some while started; IsRunning, Start and Stop all key off
    /// this.
    /// </summary>
    internal FSharpOption<CancellationTokenSource> tokenSource;

    internal ServerLogger serverLogger;

    internal FSharpOption<FSharpFunc<Job, Unit>> _notifyFailure;

    internal FSharpOption<FSharpFunc<Job, Unit>> _notifySuccess;

    internal void CancelSpaceTasks(SpaceBase space)
    {
      space._spaceTask.Value.CancelAllTasks();
    }

    FSharpOption<FSharpFunc<Job, Unit>> IScheduler.NotifyFailure
    {
      get
      {
        return this._notifyFailure;
      }
      set
      {
        this._notifyFailure = value;
      }
    }

    FSharpOption<FSharpFunc<Job, Unit>> IScheduler.NotifySuccess
    {
      get
      {
        return this._notifySuccess;
      }
      set
      {
        this._notifySuccess = value;
      }
    }

    void IScheduler.AttachSpaces(IEnumerable<SpaceBase> spaces)
    {
        
      IScheduler _this = this;
      foreach(var x in spaces)
      {
         _this.AttachSpace(x);
      }
    }

    void IScheduler.ReplaceLogger(ServerLogger newLogger)
    {
      this.serverLogger = newLogger;
    }

    void IScheduler.StartJob(Job job, RunSession runSession)
    {
      Scheduler _this = this;
      // A disabled job never starts; the warning goes to the server log and, when the job has its
      // own logger, to that as well.
      if (job.IsDisabled)
      {
        _this.serverLogger.Log(LogRecordType.Warning,$"Can't start task {job.LongID} because it's disabled.");
        FSharpOption<TaskLogger> logger = job.Logger;
        if (logger == null)
          return;
        TaskLogger taskLogger = logger.Value;
        taskLogger.Log(LogRecordType.Warning, "Task failed to start because it's disabled.");
      }
      else
      {
        if (job.IsRunning == false )
        {
          JobParameterCollection parameters = job.Parameters;
          foreach(var p in parameters)
          {
            // Each job parameter is copied into the run session as a new JobParameter, so the job
            // gets its inputs through the session passed to Run.
            runSession.Add(new JobParameter(p.Key, p.Value));
          }
          
          Action<object> action = session => job.Run(session as RunSession);
          // Handlers run synchronously here, before the task exists, so they see the job before it
          // begins.
          _this.onBeforeTaskStarted.Trigger(job);
          // LongRunning asks the task scheduler for a dedicated thread; runSession is passed as
          // the task state and cast back inside the action.
          Task task = new Task(action, runSession, TaskCreationOptions.LongRunning);
          task.Start();
          _this.serverLogger.Log(LogRecordType.Info, $"Started task {job.LongID}.");
        }
        else
          _this.serverLogger.Log(LogRecordType.Warning, $"Can't start task {job.LongID} because it's already running.");
      }
    }

    void IScheduler.CancelJob(Job job)
    {
      Scheduler _this = this;
      if (job.IsRunning)
      {
        job.Cancel();
        _this.serverLogger.Log(LogRecordType.Info, $"Task canceled: attempting to stop job {job.LongID}.");
      }
      else
        _this.serverLogger.Log(LogRecordType.Warning, $"Can't cancel task {job.LongID} because it's not running.");
    }

    bool IScheduler.IsRunning
    {
      get
      {
        // F# represents None as null, so a non-null option means Start ran without a later Stop.
        return this.tokenSource != null;
      }
    }

    void IScheduler.Start()
    {
      Scheduler _this = this;
      IScheduler scheduler = _this;
      if (scheduler.IsRunning == false)
      {
        CancellationTokenSource cts = new CancellationTokenSource();
        // The background loop receives only the token; Stop cancels it through the stored source.
        Task task = Task.Factory.StartNew(() => _this.Run(cts.Token));
        _this.tokenSource = FSharpOption<CancellationTokenSource>.Some(cts);
        _this.serverLogger.LogWithDebugMirroring(LogRecordType.Info, "Scheduler started.");
      }
    }

    void IScheduler.Stop()
    {
      Scheduler _this = this;
      if (_this.tokenSource != null)
      {
        FSharpOption<CancellationTokenSource> optionalSource = _this.tokenSource;
        CancellationTokenSource src = optionalSource.Value;
        src.Cancel();
        _this.tokenSource = null;
        // The loop walks a copy, so it does not enumerate the live list.
        SpaceBase[] spaceBaseArray = _this.spaces.ToArray();
        foreach(var x in spaceBaseArray)
        {
          _this.CancelSpaceTasks(x);
        }
        _this.serverLogger.LogWithDebugMirroring(LogRecordType.Info, "Scheduler stopped (some tasks may still be stopping).");
      }
      else
        _this.serverLogger.Log(LogRecordType.Warning, "Can't stop scheduler because it's not running.");
    }

    event FSharpHandler<Job> IScheduler.OnBeforeTaskStarted
    {
      add
      {
        this.onBeforeTaskStarted.Publish.AddHandler(value);
      }
      remove
      {
        this.onBeforeTaskStarted.Publish.RemoveHandler(value);
      }
    }
  }
}
