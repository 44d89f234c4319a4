using System;
using System.ComponentModel;
using System.Threading;
using System.Xml.Linq;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    public partial class Job
    {
        /// <summary>
        /// A new job of the space, with a new id, no schedule and no parameters; its log goes where
        /// the builder puts it.
        /// </summary>
        public Job(string spaceName, TaskLoggerBuilder taskLoggerBuilder)
            : this(spaceName, taskLoggerBuilder, Guid.NewGuid(), new NoSchedule())
        {
        }

        internal Job(string spaceName, TaskLoggerBuilder taskLoggerBuilder, Guid id, ScheduleBase schedule)
        {
            this.spaceName = spaceName;
            jobId = id;
            @this = new FSharpRef<Job>(this);
            changedEvent = new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
            taskLogger = taskLoggerBuilder == null ? null : FSharpOption<TaskLogger>.Some(taskLoggerBuilder.Build(id));
            _lockobject = new object();
            _runErrors = new JobExecutionError[0];
            _parameters = new JobParameterCollection();
            scheduleRule = schedule;
            _scheduledTime = ScheduledTime.Never;
            _projectPath = string.Empty;
            _note = string.Empty;
            _resultTableName = string.Empty;
        }

        internal static Job buildFrom<T>(string spaceName, TaskLoggerBuilder taskLoggerBuilder, Guid id, XElement scheduleElement, IScheduleFactory<T> factory)
            where T : ScheduleBase
            => new Job(spaceName, taskLoggerBuilder, id, factory.FromXml(scheduleElement));

        /// <summary>
        /// The same notifications as INotifyPropertyChanged.PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => changedEvent.Publish.AddHandler(value);
            remove => changedEvent.Publish.RemoveHandler(value);
        }

        /// <summary>
        /// Runs a job's project: the program that hosts the scheduler sets it (the engine loads the
        /// project at <see cref="ProjectPath"/>, gives it the session's parameters, stops when the
        /// token is cancelled and puts the errors of the run in <see cref="RunSession.JobErrors"/>, or
        /// throws).
        /// </summary>
        public static Action<Job, RunSession, CancellationToken> ProjectRunner { get; set; }

        /// <summary>
        /// Runs the job once in the calling thread, with the session's parameters; a job that is
        /// already running is not run again. Afterwards the errors of the run are the job's errors,
        /// OnSuccess or OnFailure is called, and an enabled job is rescheduled.
        /// </summary>
        public void Run(RunSession session)
        {
            CancellationTokenSource cts;
            lock (_lockobject)
            {
                if (_isRunning)
                {
                    log(LogRecordType.Warning, "Task is already running.");
                    return;
                }
                cts = new CancellationTokenSource();
                tokenSource = FSharpOption<CancellationTokenSource>.Some(cts);
                setIsRunning(true);
            }

            lastSession = FSharpOption<RunSession>.Some(session);
            _runSessionId = FSharpOption<Guid>.Some(session.JobExecutionID);
            ClearErrors();
            switch (session.Trigger)
            {
                case JobTriggerType.Schedule:
                    log(LogRecordType.Info, $"Task started on schedule: {Description}");
                    break;
                case JobTriggerType.ByGetRequest:
                    log(LogRecordType.Info, "Task started by a GET request.");
                    break;
                default:
                    log(LogRecordType.Info, "Task started manually.");
                    break;
            }

            JobExecutionError[] errors;
            var canceled = false;
            try
            {
                var runner = ProjectRunner ?? throw new InvalidOperationException("No project runner is set: the task can't run.");
                runner(this, session, cts.Token);
                cts.Token.ThrowIfCancellationRequested();
                errors = session.JobErrors ?? new JobExecutionError[0];
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                canceled = true;
                session.IsCanceled = true;
                errors = new JobExecutionError[0];
            }
            catch (Exception ex)
            {
                errors = new[] { new JobExecutionError(ex.Message) };
            }

            session.JobErrors = errors;
            lock (_lockobject)
            {
                tokenSource = null;
                setIsRunning(false);
            }
            Errors = errors;
            cts.Dispose();

            if (canceled)
                log(LogRecordType.Warning, "Task canceled.");
            else if (errors.Length == 0)
            {
                log(LogRecordType.Info, "Task finished successfully.");
                if (successHandler != null) successHandler.Value.Invoke(this);
            }
            else
            {
                foreach (var error in errors) log(LogRecordType.Error, error.Message);
                log(LogRecordType.Error, $"Task failed with {errors.Length} error(s).");
                if (failureHandler != null) failureHandler.Value.Invoke(this);
            }

            if (!_isDisabled) Reschedule();
        }
    }
}
