using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using FieldProfiling;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataServices
{
  /// <summary>
  /// Result of a release attempt, with three cases held in Tag as 0, 1 or 2. Equality, hashing and
  /// ordering all go by the tag alone, so any two instances with the same tag are equal and the
  /// cases sort in tag order.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public sealed class ReleaseExclusiveAccessResult : IEquatable<ReleaseExclusiveAccessResult>, IStructuralEquatable, IComparable<ReleaseExclusiveAccessResult>, IComparable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ReleaseExclusiveAccessResult ReleasedValue = new ReleaseExclusiveAccessResult(0);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ReleaseExclusiveAccessResult WasNotAcquiredValue = new ReleaseExclusiveAccessResult(1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ReleaseExclusiveAccessResult AcquiredByDifferentOwnerValue = new ReleaseExclusiveAccessResult(2);

    [DebuggerNonUserCode]
    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (ReleaseExclusiveAccessResult))]
    internal ReleaseExclusiveAccessResult(int tag)
    {
      _tag = tag;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ReleaseExclusiveAccessResult Released
    {

      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      get
      {
        return ReleaseExclusiveAccessResult.ReleasedValue;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsReleased
    {

      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 0;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ReleaseExclusiveAccessResult WasNotAcquired
    {

      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      get
      {
        return ReleaseExclusiveAccessResult.WasNotAcquiredValue;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsWasNotAcquired
    {

      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 1;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static ReleaseExclusiveAccessResult AcquiredByDifferentOwner
    {

      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      get
      {
        return ReleaseExclusiveAccessResult.AcquiredByDifferentOwnerValue;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsAcquiredByDifferentOwner
    {

      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 2;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {

      [DebuggerNonUserCode]
      get
      {
        return this._tag;
      }
    }

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ReleaseExclusiveAccessResult, string>>(new PrintfFormat<FSharpFunc<ReleaseExclusiveAccessResult, string>, Unit, string, string, string>(FormatStringSource.awh(-1288353684))).Invoke(this);
    }

    /// <summary>
    /// Text comes from a printf-style format built from FormatStringSource and applied to this
    /// value.
    /// </summary>
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ReleaseExclusiveAccessResult, string>>(new PrintfFormat<FSharpFunc<ReleaseExclusiveAccessResult, string>, Unit, string, string, ReleaseExclusiveAccessResult>(FormatStringSource.awh(-1288353767))).Invoke(this);
    }

    public int CompareTo(ReleaseExclusiveAccessResult obj)
    {
      // Orders by tag difference. For example, Released compared with AcquiredByDifferentOwner
      // gives 0 - 2 = -2, and a null argument sorts below this instance and gives 1.
      return this != null ? (obj != null ? this._tag - obj._tag : 1) : (obj != null ? -1 : 0);
    }

    public int CompareTo(object obj)
    {
      // Casts directly, so an argument of another type throws InvalidCastException. A null
      // argument reaches the typed overload and gives 1.
      return this.CompareTo((ReleaseExclusiveAccessResult) obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // The comparer argument is ignored, and the result matches the typed CompareTo.
      ReleaseExclusiveAccessResult exclusiveAccessResult = (ReleaseExclusiveAccessResult) obj;
      return this != null ? (exclusiveAccessResult != null ? this._tag - exclusiveAccessResult._tag : 1) : (exclusiveAccessResult != null ? -1 : 0);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      // The hash is the tag itself (0, 1 or 2), which keeps it consistent with the tag-based
      // Equals.
      return this != null ? this._tag : 0;
    }

    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(ReleaseExclusiveAccessResult obj, IEqualityComparer comp)
    {
      return this != null ? (obj != null ? this._tag == obj._tag : false) : obj == null;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      ReleaseExclusiveAccessResult exclusiveAccessResult = obj as ReleaseExclusiveAccessResult;
      // An argument of another type, or null, yields false instead of throwing, unlike
      // CompareTo(object).
      return exclusiveAccessResult != null && this.Equals(exclusiveAccessResult, comp);
    }

    public bool Equals(ReleaseExclusiveAccessResult obj)
    {
      // A null argument is never equal to this instance.
      return this != null ? (obj != null ? this._tag == obj._tag : false) : obj == null;
    }

    public sealed override bool Equals(object obj)
    {
      ReleaseExclusiveAccessResult exclusiveAccessResult = obj as ReleaseExclusiveAccessResult;
      return exclusiveAccessResult != null && this.Equals(exclusiveAccessResult);
    }
  }
}

namespace Morph.DataServices
{
  /// <summary>
  /// Per-resource record that pairs a Mutex with the object that currently holds it. Owner is null
  /// while the resource is free. Ownership is checked by reference identity, so two distinct
  /// objects that compare equal still count as different owners.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  internal sealed class ResourceInfo : IDisposable
  {
    internal bool createdNew;
    internal Mutex mutex;
    internal object owner;

    void IDisposable.Dispose()
    {
      // Disposes the mutex handle. RemoveIdleResources reaches this through the IDisposable
      // interface, since the method is implemented explicitly.
      this.mutex.Dispose();
    }

    internal bool IsOwnedBy<TOwner>(TOwner candidate)
    {
      return object.ReferenceEquals(this.owner, candidate);
    }

    internal bool IsHeld()
    {
       return !object.ReferenceEquals(this.owner, null);
    }

    /// <summary>
    /// The checks run in order. No owner gives WasNotAcquired, the same object gives Released after
    /// freeing, and any other object gives AcquiredByDifferentOwner with state untouched. For
    /// example, if A holds the resource, TryRelease(B) returns AcquiredByDifferentOwner and A still
    /// holds it.
    /// </summary>
    internal ReleaseExclusiveAccessResult TryRelease<TOwner>(TOwner owner)
    {
      if (object.ReferenceEquals(this.owner, null))
        return ReleaseExclusiveAccessResult.WasNotAcquired;
      if (object.ReferenceEquals(this.owner, owner))
      {
        // Owner is cleared before ReleaseMutex. Mutex.ReleaseMutex throws when the calling thread
        // doesn't own the mutex, so this branch must run on the thread that acquired it.
        this.owner = null;
        this.mutex.ReleaseMutex();
        return ReleaseExclusiveAccessResult.Released;
      }
      else
        return ReleaseExclusiveAccessResult.AcquiredByDifferentOwner;
    }
  }
}

namespace Morph.DataServices
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public partial class ResourceWorker : IDisposable
  {
    internal TimeSpan workerInterval;
    internal int idleCyclesThreshold;
    internal int cleanupAfterCycles;
    internal object startLockObject;
    internal Thread workerThread;
    internal bool finishing;
    /// <summary>
    /// Dictionary maps from resource key to pending acquire and release requests. Dispose reaches
    /// them only after Join has returned, so the worker thread is no longer running when FailQueues
    /// walks them.
    /// </summary>
    internal Dictionary<string, ResourceQueue<AcquireExclusiveAccessResult>> acquireQueues;
    internal Dictionary<string, ResourceQueue<ReleaseExclusiveAccessResult>> releaseQueues;
    /// <summary>
    /// Maps each resource key to its mutex record and is shared by the cleanup and failure paths
    /// below.
    /// </summary>
    internal ConcurrentDictionary<string, ResourceInfo> resourceOwners;

    /// <summary>
    /// Runs the worker loop on a new background thread, so it won't keep the process alive at exit.
    /// Dispose joins workerThread, so Start must have run before Dispose.
    /// </summary>
    public void Start()
    {
      this.workerThread = new Thread(new ThreadStart(new ResourceHelpers.WorkerLoop(this).Run));
      this.workerThread.IsBackground = true;
      this.workerThread.Start();
    }

    void IDisposable.Dispose()
    {
      // Shutdown order: set the finishing flag, then Join until the worker's run method returns.
      // Only after that are waiting requests failed with ObjectDisposedException and resource
      // records disposed, so this step never overlaps the worker thread.
      this.finishing = true;
      this.workerThread.Join();
      ObjectDisposedException disposedException = new ObjectDisposedException(FormatStringSource.awh(-1288371216));
      this.FailPendingRequests(disposedException);
    }

    internal void RemoveIdleResources(ConcurrentDictionary<string, ResourceInfo> resources)
    {
      // Takes an array snapshot of the entries that pass ResourceInfoPredicate before removing
      // any, so the loop works on a fixed set while the dictionary changes.
      KeyValuePair<string, ResourceInfo>[] kvpArray = SeqModule.ToArray<KeyValuePair<string, ResourceInfo>>(SeqModule.Filter<KeyValuePair<string, ResourceInfo>>(ResourceHelpers.ResourceInfoPredicate.Instance, resources));
      if (kvpArray == null)
        throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
      int index = 0;
      for (; index < kvpArray.Length; ++index)
      {
        KeyValuePair<string, ResourceInfo> entry = kvpArray[index];
        ResourceInfo removed = null;
        // The TryRemove result is not checked. The snapshot's record is disposed either way, which
        // disposes its mutex.
        resources.TryRemove(entry.Key, out removed);
        ((IDisposable) entry.Value).Dispose();
      }
    }

    /// <summary>
    /// Runs three cleanup passes in a fixed order: acquire queues, then release queues, then
    /// resource records. Each collection comes in as an argument rather than being read from the
    /// fields.
    /// </summary>
    [CompilationArgumentCounts(new int[] {1, 1, 1})]
    internal void CleanupAll(Dictionary<string, ResourceQueue<AcquireExclusiveAccessResult>> acquire, Dictionary<string, ResourceQueue<ReleaseExclusiveAccessResult>> release, ConcurrentDictionary<string, ResourceInfo> owners)
    {
      this.RemoveEmptyQueues<string, AcquireExclusiveAccessResult>(acquire);
      this.RemoveEmptyQueues<string, ReleaseExclusiveAccessResult>(release);
      this.RemoveIdleResources(owners);
    }

    internal void FailPendingRequests(Exception error)
    {
      // Both queue maps are failed with the same exception instance.
      this.FailQueues<AcquireExclusiveAccessResult>(error, this.acquireQueues);
      this.FailQueues<ReleaseExclusiveAccessResult>(error, this.releaseQueues);
      // ConcurrentDictionary.Values returns a snapshot collection. Each record in it is handed to
      // ResourceInfoDisposer, and the entries themselves stay in resourceOwners.
      ICollection<ResourceInfo> values = this.resourceOwners.Values;
      SeqModule.Iterate<ResourceInfo>(ResourceHelpers.ResourceInfoDisposer.Instance, values);
    }
  }
}
