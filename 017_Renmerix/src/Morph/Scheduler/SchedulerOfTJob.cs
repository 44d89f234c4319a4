using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;

namespace Morph.Scheduler
{
    /// <summary>
    /// The desktop scheduler: watches the jobs of the attached collections and raises
    /// <see cref="OnScheduledStart"/> with each job whose scheduled time has come.
    /// </summary>
    public class Scheduler<TJob> where TJob : class, ISchedulable<TJob>
    {
        /// <summary>
        /// How often the scheduling loop looks for jobs that are due.
        /// </summary>
        internal static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(1);

        private readonly object _lock = new object();
        private readonly List<ISchedulableItemCollection<TJob>> collections = new List<ISchedulableItemCollection<TJob>>();
        private readonly FSharpEvent<ScheduledStartEventArgs<TJob>> onScheduledStart = new FSharpEvent<ScheduledStartEventArgs<TJob>>();
        private CancellationTokenSource tokenSource;

        public event FSharpHandler<ScheduledStartEventArgs<TJob>> OnScheduledStart
        {
            add => onScheduledStart.Publish.AddHandler(value);
            remove => onScheduledStart.Publish.RemoveHandler(value);
        }

        public bool IsRunning => tokenSource != null;

        /// <summary>
        /// Watches the collection's jobs from now on; each job not running gets its next scheduled time.
        /// </summary>
        public void AttachSchedulableItems(ISchedulableItemCollection<TJob> items)
        {
            lock (_lock)
            {
                if (collections.Contains(items)) return;
                collections.Add(items);
            }
            foreach (var item in items.Items)
                if (!item.IsRunning) item.Reschedule();
        }

        public void Start()
        {
            if (IsRunning) return;
            var cts = new CancellationTokenSource();
            tokenSource = cts;
            Task.Factory.StartNew(() => Run(cts.Token), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Ends the scheduling loop; jobs already started keep running.
        /// </summary>
        public void Stop()
        {
            var cts = tokenSource;
            if (cts == null) return;
            tokenSource = null;
            cts.Cancel();
        }

        private void Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    StartDueJobs(DateTime.Now);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Scheduler: " + ex.Message);
                }
                token.WaitHandle.WaitOne(TickInterval);
            }
        }

        /// <summary>
        /// Raises the start of every enabled, idle job whose scheduled time is not after now. The job is
        /// rescheduled first, so the next tick doesn't start it again.
        /// </summary>
        internal void StartDueJobs(DateTime now)
        {
            ISchedulableItemCollection<TJob>[] attached;
            lock (_lock) attached = collections.ToArray();
            foreach (var collection in attached)
            {
                foreach (var item in collection.Items)
                {
                    if (item.IsDisabled || item.IsRunning) continue;
                    if (!(item.ScheduledTime is ScheduledTime.Time t) || t.Item > now) continue;
                    item.Reschedule();
                    onScheduledStart.Trigger(new ScheduledStartEventArgs<TJob>(collection.SpaceName, ScheduledStartEventSource.Schedule, (TJob)item));
                }
            }
        }
    }
}
