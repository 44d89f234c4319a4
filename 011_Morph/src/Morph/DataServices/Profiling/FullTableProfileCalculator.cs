/*
 * Computes the profile of every field of a dataset in parallel and reports finished fields in
 * batches through the ProfileCalculated event. Start launches one task per field; each task adds
 * its field to a blocking collection once GetProfile returns. When all tasks end, the collection
 * is marked complete. A one-shot timer drains the collection, raises the event with the batch and
 * running totals, and re-arms itself. Once adding has completed, it disposes the collection and
 * itself.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Morph.FSContracts;
using FieldProfiling;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System.Threading.Tasks;
using ab = Microsoft.FSharp.Core.Operators;
namespace Morph.DataServices.Profiling
{
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  [Serializable]
  public class FullTableProfileCalculator
  {
    internal TimeSpan refreshPeriod;
    internal Dataset originalDataset;
    internal FSharpEvent<ProfileCalculatedEventHandler, ProfileCalculatedEventArgs> profileCalculated;
    internal int totalCount;
    internal int calculatedCount;
    internal bool isStarted;
    internal Timer timer;
    public event ProfileCalculatedEventHandler ProfileCalculated
    {
      add
      {
        profileCalculated.Publish.AddHandler(value);
      }
      remove
      {
        profileCalculated.Publish.RemoveHandler(value);
      }
    }
    
    /// <summary>
    /// Runs on the timer's thread, so handlers are called there. The event is raised on each tick,
    /// even when the batch is empty. The re-arm uses a zero period, which makes it one shot. The
    /// next tick is scheduled only after this one has finished, so ticks never overlap.
    /// </summary>
    internal void sendProfilesOfCalculatedFields<src>(src tableMetadataSelection, BlockingCollection<Field> blockingCollection)
    {
      ValueTuple<bool, Field[]> tuple = sendProfilesOfCalculatedFields2<src>(tableMetadataSelection, blockingCollection);
      bool isCompleted = tuple.Item1;
      Field[] calculatedFields = tuple.Item2;
      calculatedCount = calculatedCount + calculatedFields.Length;
      profileCalculated.Trigger(this, new ProfileCalculatedEventArgs(calculatedFields, calculatedCount, totalCount));
      if (isCompleted)
      {
        blockingCollection.Dispose();
        timer.Dispose();
      }
      else
      {
        timer.Change(refreshPeriod, TimeSpan.Zero);
      }
    }
    
    public void Start(CancellationToken token)
    {
      // A calculator can be started only once; the timer and the collection belong to a single
      // run.
      if (isStarted)
      {
        throw new InvalidOperationException("Calculation already started.");
      }
      isStarted = true;
      int i;
      BlockingCollection<Field> blockingCollection = new BlockingCollection<Field>();
      Field[] fields = originalDataset.Fields;
      if (fields == null)
      {
        throw new ArgumentNullException("fieldStore");
      }
      Task[] array = new Task[fields.Length];
      for (i = 0; i < array.Length; i = i + 1)
      {
        Task[] tasks = array;
        int num = i;
        Field field = fields[i];
        // Each iteration captures its own field local, so each task profiles a different field.
        tasks[num] = Task.Run(() =>
        {
          field.GetProfile(token);
          blockingCollection.Add(field);
        });
      }
      Task task = Task.WhenAll(array);
      // The continuation runs however the tasks end. A field whose GetProfile throws is never
      // added, so calculatedCount then stays below totalCount, yet the run still finishes.
      task.ContinueWith(_arg1 => blockingCollection.CompleteAdding());
      timer = new Timer(_state => sendProfilesOfCalculatedFields(token, blockingCollection), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
      // The timer is created disabled and then fired once at once; later ticks come only from the
      // re-arm in sendProfilesOfCalculatedFields.
      timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
    }
    
    public FullTableProfileCalculator() : base()
    {
    }

    /// <summary>
    /// A calculator of the profiles of every field of the dataset that reports the fields done every refreshPeriod
    /// (the table metadata dialog gives 10 ms); Start begins the calculation.
    /// </summary>
    public FullTableProfileCalculator(Dataset dataset, TimeSpan refreshPeriod) : base()
    {
      this.refreshPeriod = refreshPeriod;
      originalDataset = dataset;
      profileCalculated = new FSharpEvent<ProfileCalculatedEventHandler, ProfileCalculatedEventArgs>();
      totalCount = dataset.Fields.Length;
      calculatedCount = 0;
    }
    
    internal ValueTuple<bool, Field[]> sendProfilesOfCalculatedFields2<src>(src source, BlockingCollection<Field> blockingCollection)
    {
      // IsAddingCompleted is read before the drain, so when it is true no field can arrive after
      // this batch is taken.
      return new ValueTuple<bool, Field[]>(blockingCollection.IsAddingCompleted, FieldDrainer.DrainToArray<src>(source, FSharpList<Field>.Empty, blockingCollection));
    }
  }
}
