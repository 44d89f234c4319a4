using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using JobDeduplication;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    /// <summary>
    /// The jobs of one space, at most one per id. Changes of the inner collection are raised by
    /// <see cref="OnJobsCollectionChanged"/> with this collection as sender.
    /// </summary>
    [Serializable]
    public class JobCollection<TJob> where TJob : IJob, new()
    {
        internal readonly object _lock = new object();
        internal readonly ObservableCollection<TJob> _jobs = new ObservableCollection<TJob>();
        internal readonly ReadOnlyObservableCollection<TJob> _roJobs;
        internal readonly FSharpEvent<JobCollectionChangedHandler, NotifyCollectionChangedEventArgs> jobsCollectionChanged
            = new FSharpEvent<JobCollectionChangedHandler, NotifyCollectionChangedEventArgs>();

        public JobCollection()
        {
            _roJobs = new ReadOnlyObservableCollection<TJob>(_jobs);
            var self = new FSharpRef<JobCollection<TJob>>(null);
            var relay = new CollectionChangedBindings.JobCollectionChangedRelay<TJob>(this, self);
            new CollectionChangedBindings.SubscribeHandler<TJob>(_jobs).Invoke(relay.OnJobsChanged);
            self.contents = this;
        }

        public ReadOnlyObservableCollection<TJob> Items => _roJobs;

        public event JobCollectionChangedHandler OnJobsCollectionChanged
        {
            add => jobsCollectionChanged.Publish.AddHandler(value);
            remove => jobsCollectionChanged.Publish.RemoveHandler(value);
        }

        /// <summary>
        /// A new job, not yet in the collection.
        /// </summary>
        public TJob BuildEmptyJob() => new TJob();

        /// <summary>
        /// Adds the job; a job with the same id already in the collection throws.
        /// </summary>
        public void AddNewJob(TJob job)
        {
            lock (_lock)
            {
                if (SeqModule.Exists(new CollectionChangedBindings.JobIdMatcherA<TJob>(job), _jobs))
                    throw new InvalidOperationException($"A job with id {job.ID} is already in the collection.");
                _jobs.Add(job);
            }
        }

        /// <summary>
        /// Puts the job in the place of the job with its id; throws when there is none.
        /// </summary>
        public void UpdateJob(TJob job)
        {
            lock (_lock)
            {
                var index = SeqModule.TryFindIndex(new CollectionChangedBindings.JobIdMatcherB<TJob>(job), _jobs);
                if (index == null)
                    throw new InvalidOperationException($"No job with id {job.ID} in the collection.");
                _jobs[index.Value] = job;
            }
        }

        /// <summary>
        /// Removes the job with the job's id; false when there is none.
        /// </summary>
        public bool RemoveJob(TJob job)
        {
            lock (_lock)
            {
                var index = SeqModule.TryFindIndex(new CollectionChangedBindings.JobIdMatcherC<TJob>(job), _jobs);
                if (index == null) return false;
                _jobs.RemoveAt(index.Value);
                return true;
            }
        }

        /// <summary>
        /// The job with the id; the default (null) when there is none.
        /// </summary>
        public TJob GetJobByIdOrDefault(Guid id)
        {
            var matcher = new CollectionChangedBindings.JobIdEqualityMatcher<TJob>(id);
            lock (_lock)
                return _jobs.FirstOrDefault(matcher.MatchesId);
        }
    }
}
