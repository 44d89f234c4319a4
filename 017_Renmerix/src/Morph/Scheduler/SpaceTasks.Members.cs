using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO.Abstractions;
using System.Linq;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Scheduler.Converter;

namespace Morph.Scheduler
{
    public partial class SpaceTasks
    {
        /// <summary>
        /// The jobs of a space, one XML file per job in the tasks folder, their logs in the logs
        /// folder. The files are read on first use of <see cref="Items"/>.
        /// </summary>
        public SpaceTasks(SpaceRef spaceRef, string tasksFolder, string logsFolder, ServerLogger logger,
            JobConversionFactory jobConversionFactory, IFileSystem fileSystem)
        {
            this.spaceRef = spaceRef;
            spaceReference = spaceRef;
            spaceName = spaceRef.spaceName;
            _name = spaceRef.spaceName;
            this.tasksFolder = tasksFolder;
            this.logsFolder = logsFolder;
            this.logger = logger;
            this.jobConversionFactory = jobConversionFactory;
            this.fileSystem = fileSystem;
            _lock = new object();
            _logHanlders = new ConcurrentDictionary<Guid, FSharpHandler<LogRecord>>();
            _tasks = new ObservableCollection<Job>();
            _ro_tasks = new ReadOnlyObservableCollection<Job>(_tasks);
            jobPropertyChanged = new FSharpEvent<JobPropertyChangedEventHandler, JobPropertyChangedEventArgs>();
            jobLogEvent = new FSharpEvent<JobLogEventHandler, JobLogEventArgs>();
            jobsCollectionChanged = new FSharpEvent<JobCollectionChangedHandler, NotifyCollectionChangedEventArgs>();
            logError = FuncConvert.FromAction<string>(text => logger.Log(LogRecordType.Error, $"[{_name}] {text}"));
            logDebug = FuncConvert.FromAction<string>(text => logger.Log(LogRecordType.Debug, $"[{_name}] {text}"));
            jobPropertyChangedHandler = (sender, e) => jobPropertyChanged.Trigger(this, new JobPropertyChangedEventArgs((Job)sender, e.PropertyName));
            jobsCollectionChangedHandler = (sender, e) => jobsCollectionChanged.Trigger(this, e);
            _tasks.CollectionChanged += jobsCollectionChangedHandler;
        }

        internal string jobFilePath(Job job) => fileSystem.Path.Combine(tasksFolder, job.IdAsString + ".xml");

        internal void saveJob(Job job)
        {
            fileSystem.Directory.CreateDirectory(tasksFolder);
            fileSystem.File.WriteAllText(jobFilePath(job), job.XmlSerialize().ToString());
        }

        internal void JobLogEvent(Job job, LogRecord record) => jobLogEvent.Trigger(this, new JobLogEventArgs(job, record));

        /// <summary>
        /// Saves the new job's file and adds it; a job with the same id throws.
        /// </summary>
        public override void AddNewJob(Job job)
        {
            LoadTasks();
            lock (_lock)
            {
                if (_tasks.Any(j => j.ID == job.ID))
                    throw new InvalidOperationException($"Job {job.LongID} already exists.");
                saveJob(job);
                _tasks.Add(job);
            }
            job.Reschedule();
            subscribeJobEvents(job);
            logDebug.Invoke($"Added job {job.LongID}.");
        }

        /// <summary>
        /// Saves the job's file and puts the job in the place of the job with its id.
        /// </summary>
        public override void UpdateJob(Job job)
        {
            LoadTasks();
            Job previous;
            lock (_lock)
            {
                previous = _tasks.FirstOrDefault(j => j.ID == job.ID)
                           ?? throw new InvalidOperationException($"Job {job.LongID} not found.");
                saveJob(job);
                if (!ReferenceEquals(previous, job))
                    _tasks[_tasks.IndexOf(previous)] = job;
            }
            if (!ReferenceEquals(previous, job))
            {
                unsubscribeJobEvents(previous);
                subscribeJobEvents(job);
            }
            if (!job.IsRunning) job.Reschedule();
            logDebug.Invoke($"Updated job {job.LongID}.");
        }

        /// <summary>
        /// Deletes the job's file and removes it; a running job is asked to stop first.
        /// </summary>
        public override void RemoveJob(Job job)
        {
            LoadTasks();
            Job existing;
            lock (_lock)
            {
                existing = _tasks.FirstOrDefault(j => j.ID == job.ID);
                if (existing == null) return;
                existing.Cancel();
                var file = fileSystem.FileInfo.New(jobFilePath(existing));
                if (file.Exists) TaskFileOperations.DeleteJobFile(this, file);
                _tasks.Remove(existing);
            }
            unsubscribeJobEvents(existing);
        }

        /// <summary>
        /// Reads the job files once; a file that can't be read is logged and skipped.
        /// </summary>
        public override void LoadTasks()
        {
            if (_tasksLoaded) return;
            lock (_lock)
            {
                if (_tasksLoaded) return;
                _tasksLoaded = true;
                if (!fileSystem.Directory.Exists(tasksFolder)) return;
                foreach (var path in fileSystem.Directory.GetFiles(tasksFolder, "*.xml").OrderBy(p => p, StringComparer.Ordinal))
                {
                    try
                    {
                        loadJob(path, jobConversionFactory);
                    }
                    catch (Exception ex)
                    {
                        logError.Invoke($"Can't load job {path}: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// The jobs log into the new folder from now on.
        /// </summary>
        public override void ReplaceLogger(string newTasksLogsFolder)
        {
            logsFolder = newTasksLogsFolder;
            var builder = buildTaskLoggerBuilder(newTasksLogsFolder);
            IterateOver(job =>
            {
                unsubscribeJobEvents(job);
                job.ReplaceLogger(FSharpOption<TaskLogger>.Some(builder.Build(job.ID)));
                subscribeJobEvents(job);
            });
        }

        public override void CancelAllTasks() => IterateOver(job => job.Cancel());

        public override void RescheduleAllTasks() => IterateOver(job => { if (!job.IsRunning) job.Reschedule(); });

        /// <summary>
        /// Calls back with each job of a copy of the list, so the callback may change the list.
        /// </summary>
        public override void IterateOver(Action<Job> callback)
        {
            LoadTasks();
            Job[] jobs;
            lock (_lock) jobs = _tasks.ToArray();
            foreach (var job in jobs) callback(job);
        }

        public override bool IsAnyTaskRunning
        {
            get
            {
                LoadTasks();
                lock (_lock) return _tasks.Any(j => j.IsRunning);
            }
        }

        public override Job GetJobByIdOrDefault(Guid id)
        {
            LoadTasks();
            lock (_lock) return _tasks.FirstOrDefault(j => j.ID == id);
        }
    }

    internal static class TaskFileOperations
    {
        internal static void DeleteJobFile(SpaceTasks spaceTasks, IFileInfo file)
        {
            file.Delete();
            spaceTasks.logDebug.Invoke($"Deleted job file {file.Name}.");
        }
    }
}
