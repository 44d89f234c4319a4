using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Linq;
using System.Xml.Linq;
using Morph.Scheduler.Converter;

namespace Morph.Scheduler
{
    /// <summary>
    /// The jobs of one space kept on disk: one XML file per job in the space folder below the storage root.
    /// </summary>
    public class TasksRepository<TJob> : ITasksRepository where TJob : IXmlPersistedJob, new()
    {
        public TasksRepository(string spaceName, SpaceStorageConfiguration storage, DefaultJobCollectionFactory<TJob> jobCollectionFactory,
            JobBaseConvertationPipeline convertationPipeline)
        {
            SpaceName = spaceName;
            SpaceTasks = new SpaceTasks<TJob>(storage.FileSystem, storage.FileSystem.Path.Combine(storage.RootFolder, SpaceNameNormalized),
                jobCollectionFactory.Create(), convertationPipeline);
        }

        /// <summary>
        /// For a repository whose jobs are kept in a collection of its own kind (the server's).
        /// </summary>
        protected TasksRepository(string spaceName, SpaceTasks<TJob> spaceTasks)
        {
            SpaceName = spaceName;
            SpaceTasks = spaceTasks;
        }

        public string SpaceName { get; }

        public string SpaceNameNormalized => SpaceBaseHelper.NormalizeName(SpaceName);

        public SpaceTasks<TJob> SpaceTasks { get; }

        public int TaskCount => SpaceTasks.Items.Count;

        public Exception[] ReloadTasks() => SpaceTasks.ReloadTasks();
    }

    /// <summary>
    /// Builds the in-memory collection a repository keeps its jobs in.
    /// </summary>
    public class DefaultJobCollectionFactory<TJob> where TJob : IJob, new()
    {
        public virtual JobCollection<TJob> Create() => new JobCollection<TJob>();
    }

    /// <summary>
    /// The jobs of a repository: each change the collection takes is written to the job's file ({ID}.xml); one it
    /// refuses (a second job with an id it holds, an update of a job it does not hold) leaves the files as they are.
    /// </summary>
    public class SpaceTasks<TJob> where TJob : IXmlPersistedJob, new()
    {
        private readonly IFileSystem fileSystem;
        private readonly string tasksFolder;
        private readonly JobCollection<TJob> jobs;
        private readonly JobBaseConvertationPipeline convertationPipeline;
        private bool tasksLoaded;

        public SpaceTasks(IFileSystem fileSystem, string tasksFolder, JobCollection<TJob> jobs, JobBaseConvertationPipeline convertationPipeline)
        {
            this.fileSystem = fileSystem;
            this.tasksFolder = tasksFolder;
            this.jobs = jobs;
            this.convertationPipeline = convertationPipeline;
        }

        protected IFileSystem FileSystem => fileSystem;

        protected string TasksFolder => tasksFolder;

        public ReadOnlyObservableCollection<TJob> Items => jobs.Items;

        public event JobCollectionChangedHandler OnJobsCollectionChanged
        {
            add => jobs.OnJobsCollectionChanged += value;
            remove => jobs.OnJobsCollectionChanged -= value;
        }

        public TJob[] GetTasks() => Items.ToArray();

        public TJob BuildEmptyJob() => jobs.BuildEmptyJob();

        public TJob GetJobById(Guid id) => jobs.GetJobByIdOrDefault(id);

        public void AddNewJob(TJob job)
        {
            jobs.AddNewJob(job);
            SaveJob(job);
        }

        public void UpdateJob(TJob job)
        {
            jobs.UpdateJob(job);
            SaveJob(job);
        }

        public bool RemoveJob(TJob job)
        {
            string path = JobFilePath(job);
            if (fileSystem.File.Exists(path))
                fileSystem.File.Delete(path);
            return jobs.RemoveJob(job);
        }

        /// <summary>
        /// Reads the job files once; a file that can't be read is skipped.
        /// </summary>
        public void LoadTasks()
        {
            if (tasksLoaded) return;
            tasksLoaded = true;
            foreach (var error in ReadJobFiles())
                Trace.TraceError(error.Message);
        }

        /// <summary>
        /// Drops the jobs held and reads the job files again; returns one error for each file that can't be read.
        /// </summary>
        public virtual Exception[] ReloadTasks()
        {
            foreach (var job in jobs.Items.ToArray())
                jobs.RemoveJob(job);
            tasksLoaded = true;
            return ReadJobFiles();
        }

        private Exception[] ReadJobFiles()
        {
            var errors = new System.Collections.Generic.List<Exception>();
            if (!fileSystem.Directory.Exists(tasksFolder)) return errors.ToArray();
            foreach (var path in fileSystem.Directory.GetFiles(tasksFolder, "*.xml").OrderBy(p => p, StringComparer.Ordinal))
            {
                try
                {
                    var job = jobs.BuildEmptyJob();
                    job.LoadXml(convertationPipeline.Convert(XDocument.Parse(fileSystem.File.ReadAllText(path))));
                    jobs.AddNewJob(job);
                }
                catch (Exception ex)
                {
                    errors.Add(new Exception($"Can't load job {path}: {ex.Message}", ex));
                }
            }
            return errors.ToArray();
        }

        private string JobFilePath(TJob job) => fileSystem.Path.Combine(tasksFolder, job.ID.ToString("D") + ".xml");

        private void SaveJob(TJob job)
        {
            fileSystem.Directory.CreateDirectory(tasksFolder);
            fileSystem.File.WriteAllText(JobFilePath(job), job.ToXml().ToString());
        }
    }
}
