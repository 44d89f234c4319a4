using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    public partial class Scheduler
    {
        /// <summary>
        /// How often the scheduling loop looks for jobs that are due.
        /// </summary>
        internal static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(1);

        public Scheduler(ServerLogger serverLogger)
        {
            this.serverLogger = serverLogger ?? throw new ArgumentNullException(nameof(serverLogger));
            onBeforeTaskStarted = new FSharpEvent<Job>();
            spaces = new List<SpaceBase>();
            _lock = new object();
            tokenSource = null;
            _notifyFailure = null;
            _notifySuccess = null;
        }

        /// <summary>
        /// The jobs of a space attached get the scheduler's failure and success functions, also the
        /// jobs the space gets later.
        /// </summary>
        void IScheduler.AttachSpace(SpaceBase space)
        {
            lock (_lock)
            {
                if (spaces.Contains(space)) return;
                spaces.Add(space);
            }
            if (space._spaceTask != null)
            {
                var tasks = space._spaceTask.Value;
                tasks.IterateOver(attachNotifications);
                tasks.OnJobsCollectionChanged += (sender, e) =>
                {
                    if (e.NewItems != null)
                        foreach (Job job in e.NewItems) attachNotifications(job);
                };
            }
            serverLogger.Log(LogRecordType.Info, $"Space '{space.Name}' attached to the scheduler.");
        }

        internal void attachNotifications(Job job)
        {
            job.OnFailure = _notifyFailure;
            job.OnSuccess = _notifySuccess;
        }

        /// <summary>
        /// The scheduling loop: runs until the token is cancelled.
        /// </summary>
        internal void Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    StartDueJobs(DateTime.Now);
                }
                catch (Exception ex)
                {
                    serverLogger.Log(LogRecordType.Error, $"Scheduler: {ex.Message}");
                }
                token.WaitHandle.WaitOne(TickInterval);
            }
        }

        /// <summary>
        /// Starts every enabled, idle job whose scheduled time is not after now. The job is
        /// rescheduled before it starts, so the next tick doesn't start it again.
        /// </summary>
        internal void StartDueJobs(DateTime now)
        {
            SpaceBase[] attached;
            lock (_lock) attached = spaces.ToArray();
            IScheduler scheduler = this;
            foreach (var space in attached)
            {
                if (space._spaceTask == null) continue;
                space._spaceTask.Value.IterateOver(job =>
                {
                    if (job.IsDisabled || job.IsRunning) return;
                    if (!(job.ScheduledTime is ScheduledTime.Time t) || t.item > now) return;
                    job.Reschedule();
                    var session = new RunSession
                    {
                        executionId = Guid.NewGuid(),
                        triggerType = JobTriggerType.Schedule,
                        repositoryPath = job.ProjectPath,
                        parameterList = new List<JobParameter>(),
                        executionFaults = new JobExecutionError[0],
                    };
                    scheduler.StartJob(job, session);
                });
            }
        }
    }

    public static class RunSessionExtensions
    {
        /// <summary>
        /// Adds a parameter the run gives to the project, unless the session holds one of that name already (the
        /// value the session was started with stays).
        /// </summary>
        public static void Add(this RunSession session, JobParameter parameter)
        {
            if (session.JobParameters == null) session.JobParameters = new List<JobParameter>();
            new JobDeduplication.JobParameterDeduplication.AddUniqueJobParameter(session.JobParameters).Invoke(parameter);
        }
    }
}
