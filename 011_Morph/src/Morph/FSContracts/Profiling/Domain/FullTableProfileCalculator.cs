/*
 * Profiles each field of a dataset on its own task and reports the results in batches through the
 * ProfileCalculated event. Start queues finished fields into a shared blocking collection, marks
 * that collection complete once every field task ends, and starts a timer whose callback is built
 * from this calculator, the token and the collection. ReportProgress raises the event with each
 * drained batch and the running count, then rearms the timer or disposes it and the collection.
 * Start may run once per instance.
 */
using System;
using System.Threading;

namespace Morph.FSContracts.Profiling.Domain
{
    [Serializable]
    public class FullTableProfileCalculator
    {
        internal TimeSpan refreshPeriod;
        internal Dataset originalDataset;
        internal event ProfileCalculatedEventHandler profileCalculated;
        internal int totalCount;
        internal int calculatedCount;

        internal bool isStarted;
        internal Timer timer;

        internal void ReportProgress<T>(T obj, System.Collections.Concurrent.BlockingCollection<Field> calculatedFieldCollection)
        {
            (bool isCompleted, Field[] newFields) = DrainBatch<T>(obj, calculatedFieldCollection);

            this.calculatedCount += newFields.Length;
            this.profileCalculated?.Invoke(this, new ProfileCalculatedEventArgs(newFields, this.calculatedCount, this.totalCount));

            // Once adding was complete before the drain, no further batches can arrive, so this is
            // the last report.
            if (isCompleted)
            {
                calculatedFieldCollection.Dispose();
                timer.Dispose();
                return;
            }

            // A zero period makes the timer fire once after refreshPeriod, so the next drain
            // starts only after this one has finished.
            timer.Change(this.refreshPeriod, TimeSpan.Zero);
        }

        public void Start(CancellationToken token)
        {
            if (this.isStarted)
            {
                throw new InvalidOperationException("Method \"Start\" can be called once for each calculator");
            }

            this.isStarted = true;

            var calculatedFieldCollection = new System.Collections.Concurrent.BlockingCollection<Field>();
            #nullable disable
            var fields = this.originalDataset.Fields;
            #nullable restore
            if (fields == null) throw new ArgumentNullException();

            var fieldTasks = new System.Threading.Tasks.Task[fields.Length];

            for (var i = 0; i < fieldTasks.Length; i++)
            {
                var field = fields[i];
                fieldTasks[i] = System.Threading.Tasks.Task.Run(
                    new Action(new FieldProfiling.FieldDrainer.FieldProfileJob(token, calculatedFieldCollection, field).ProfileAndQueue));
            }

            var allDatasetTasksCompleted = System.Threading.Tasks.Task.WhenAll(fieldTasks);
            // ContinueWith runs whether the tasks succeed, fault or are cancelled, so the drain
            // loop can still reach completion.
            allDatasetTasksCompleted.ContinueWith(_ => calculatedFieldCollection.CompleteAdding());

            this.timer = new Timer(new FieldProfiling.FieldDrainer.ProfileWorkState(this, token, calculatedFieldCollection).Run, null, Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan);
            // The timer is created disabled and started only after it is assigned, so the callback
            // never sees a null timer.
            this.timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        public event ProfileCalculatedEventHandler ProfileCalculated
        {
            add { this.profileCalculated += value; }
            remove { this.profileCalculated -= value; }
        }

        internal (bool isCompleted, Field[] newFields) DrainBatch<T>(T obj,
            System.Collections.Concurrent.BlockingCollection<Field> calculatedFieldCollection)
        {
            // Tuple elements are evaluated left to right, so completion is read before draining; a
            // field added between the drain and a later check would otherwise be lost.
            return (calculatedFieldCollection.IsAddingCompleted, FieldProfiling.FieldDrainer.DrainToArray<T>(obj, Microsoft.FSharp.Collections.FSharpList<Field>.Empty, calculatedFieldCollection));
        }
    }
}
