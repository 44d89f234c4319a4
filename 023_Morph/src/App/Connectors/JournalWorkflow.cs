/*
 * Decides how the action journal reacts to the outcome of writing a batch of events, and which
 * journal backend mode the service runs in. ComputeRetryState turns a database command result into
 * a DatabaseBackedResult: success, timed retry, or fallback. The ApplyBatchResult methods turn
 * that result into a shared "batch consumed" flag and, where needed, a new Mode on the
 * ActionsJournalService. ConsumeBatchLoop repeats one batch until that flag is set, with the
 * exception handler logging repeated failures only once. The Mode hash and equality helpers
 * compare modes case by case and field by field.
 */
namespace App.Connectors;

internal static partial class JournalWorkflow
{
  /// <summary>
  /// Classifies a failed AddEvents write. Errors that cannot be fixed by retrying drop the batch
  /// and report success. Other errors lead to RetryMode, or to Fallback once the retry limit is
  /// passed. currentState is only read for its previous retry count, and records only for its
  /// length in the log message.
  /// </summary>
  internal static Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult> ComputeRetryState(
    Morph.Server.FSLogic.Services.GenericDatabaseBackend @this, 
    Morph.Server.FSLogic.Models.JournalEventFullRecord[] records, 
    Morph.Server.FSLogic.Services.DatabaseBackedResult currentState, 
    Morph.Server.FSLogic.Helpers.UnitResult<Morph.Server.FSLogic.Models.JournalDbCommandError> result)
  {
    // Any result that is not a Failure counts as a successful write, so the batch is done and no
    // retry state is kept.
    bool flag = !(result is Morph.Server.FSLogic.Helpers.UnitResult<Morph.Server.FSLogic.Models.JournalDbCommandError>.Failure);
    if (flag)
    {
      return new Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>(Morph.Server.FSLogic.Services.DatabaseBackedResult.EverythingOk);
    }
    Morph.Server.FSLogic.Helpers.UnitResult<Morph.Server.FSLogic.Models.JournalDbCommandError>.Failure failure = (Morph.Server.FSLogic.Helpers.UnitResult<Morph.Server.FSLogic.Models.JournalDbCommandError>.Failure) result;
    Morph.Server.FSLogic.Models.JournalDbCommandError errorValue = failure.item;
    System.Runtime.ExceptionServices.ExceptionDispatchInfo errExInfo = null;
    bool itemIsDBPoolError = false;
    // Each error case carries an ExceptionDispatchInfo. The flag chooses between dropping the
    // batch (true) and the retry path (false).
    switch (errorValue.Tag)
    {
      
      // Connection problems are treated as transient and go to the retry logic below.
      case Morph.Server.FSLogic.Models.JournalDbCommandError.Tags.ConnectionError:
      {
        var item = ((Morph.Server.FSLogic.Models.JournalDbCommandError.ConnectionError) errorValue).item;
        errExInfo = item;
        itemIsDBPoolError = false;
        break;
      }
      case Morph.Server.FSLogic.Models.JournalDbCommandError.Tags.CommandExecutionError:
      {
        var item = ((Morph.Server.FSLogic.Models.JournalDbCommandError.CommandExecutionError) errorValue).item;
        errExInfo = item;
        itemIsDBPoolError = false;
        break;
      }
      // A command that could not even be created is not retried. The batch is discarded further
      // down.
      case Morph.Server.FSLogic.Models.JournalDbCommandError.Tags.CommandCreationError:
      {
        var item = ((Morph.Server.FSLogic.Models.JournalDbCommandError.CommandCreationError) errorValue).item;
        errExInfo = item;
        itemIsDBPoolError = true;
        break;
      }
      // A canceled command is also treated as transient and goes to the retry logic.
      case Morph.Server.FSLogic.Models.JournalDbCommandError.Tags.CommandCanceled: default:
      {
        var item = ((Morph.Server.FSLogic.Models.JournalDbCommandError.CommandCanceled) errorValue).item;
        errExInfo = item;
        itemIsDBPoolError = false;
        break;
      }
      // OtherError is handled like CommandCreationError: the records are dropped instead of
      // retried.
      case Morph.Server.FSLogic.Models.JournalDbCommandError.Tags.OtherError:
      {
        var item = ((Morph.Server.FSLogic.Models.JournalDbCommandError.OtherError) errorValue).item;
        errExInfo = item;
        itemIsDBPoolError = true;
        break;
      }
    }
    // Discard path. The batch is logged and reported as EverythingOk, so callers mark it consumed
    // and move on instead of retrying it forever.
    if (itemIsDBPoolError)
    {
      string entitiesText;
      // Picks the singular wording only for exactly one record. For example, 3 records give "3
      // entities were discarded", and an empty array gives "0 entities were discarded".
      if (records.Length == 1)
      {
        entitiesText = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<int, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, string>, Microsoft.FSharp.Core.Unit, string, string, int>("%d entity was discarded")).Invoke(records.Length);
      }
      else {
        entitiesText = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<int, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<int, string>, Microsoft.FSharp.Core.Unit, string, string, int>("%d entities were discarded")).Invoke(records.Length);
      }
      // The error-level message carries only the count. The exception itself goes to the
      // debug-level log on the next call.
      @this.eventBusPipe.LogError(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, string>, Microsoft.FSharp.Core.Unit, string, string, string>("Journal AddEvents failed. %s. See debug log for details.")).Invoke(entitiesText));
      @this.eventBusPipe.LogObject(Morph.Scheduler.LogObject.NewException(Morph.Scheduler.LogLevel.Debug, errExInfo.SourceException, "discard reason"));
      return new Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>(Morph.Server.FSLogic.Services.DatabaseBackedResult.EverythingOk);
    }
    // With no limit configured, every retryable failure returns RetryMode with count 1, so the
    // count never grows and Fallback is never reached.
    Microsoft.FSharp.Core.FSharpOption<int> maxRetryCount1 = @this.maxRetryCount;
    if (maxRetryCount1 == null)
    {
      System.DateTime utcNow;
      utcNow = System.DateTime.UtcNow;
      // The next attempt is scheduled at the current UTC time plus the backend's retryInterval.
      return new Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>(Morph.Server.FSLogic.Services.DatabaseBackedResult.NewRetryMode(utcNow.Add(@this.retryInterval), 1, errExInfo));
    }
    Microsoft.FSharp.Core.FSharpOption<int> maxRetryCount2 = maxRetryCount1;
    int maxRetryCount = maxRetryCount2.Value;
    int retryCount;
    // Continues counting only when the previous state was already RetryMode. Any other previous
    // state starts again at 1.
    retryCount = currentState is Morph.Server.FSLogic.Services.DatabaseBackedResult.RetryMode ? ((Morph.Server.FSLogic.Services.DatabaseBackedResult.RetryMode) currentState)._retryCount + 1 : 1;
    int newRetryCount = retryCount;
    // Example with maxRetryCount 3: failures give counts 1, 2 and 3 as RetryMode, and the fourth
    // gives 4 > 3, so it falls back. With a limit of 0, the first failure falls back at once.
    if (newRetryCount > maxRetryCount)
    {
      // Fallback carries the latest exception so the mode switch can record why it happened.
      return new Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>(Morph.Server.FSLogic.Services.DatabaseBackedResult.NewFallback(errExInfo));
    }
    System.DateTime utcNow1;
    utcNow1 = System.DateTime.UtcNow;
    // Still within the limit, so the incremented count is stored for the next failure to build on.
    return new Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>(Morph.Server.FSLogic.Services.DatabaseBackedResult.NewRetryMode(utcNow1.Add(@this.retryInterval), newRetryCount, errExInfo));
  }
/// <summary>
/// Structural hash of a Mode value. Each case starts from its own seed (0 to 5) and folds in its
/// fields' hashes in a fixed order, using the supplied comparer. Values that ModeEqualsWithComparer
/// calls equal must hash the same, so fields added to a case must be added here as well.
/// </summary>
internal static int GetModeHashCode(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Services.Mode @this, Microsoft.FSharp.Core.Unit unitVar)
  {
    int hash = 0;
    switch (@this.Tag)
    {
      case Morph.Server.FSLogic.Services.Mode.Tags.InternalNormalBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.InternalNormalBackend) @this;
        int tagHash = 1;
        // Combine step: seed constant + field hash + (tagHash << 6) + (tagHash >> 2). For the seed
        // 1 the shift part is 64 + 0, so the result is the constant plus the backend hash plus 64.
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend)) + ((tagHash << 6) + (tagHash >> 2)));
        return tagHash;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.InternalRetryMode:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.InternalRetryMode) @this;
        int tagHash = 2;
        // The reason is folded in before the backend. Because each step shifts the running value,
        // swapping the order would change every InternalRetryMode hash.
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._retryReason)) + ((tagHash << 6) + (tagHash >> 2)));
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend)) + ((tagHash << 6) + (tagHash >> 2)));
        return tagHash;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.ExternalFallbackBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.ExternalFallbackBackend) @this;
        int tagHash = 3;
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._fallbackReason)) + ((tagHash << 6) + (tagHash >> 2)));
        // The ODBC settings hash through their own comparer-aware GetHashCode, not through the
        // generic intrinsic used for the other fields.
        tagHash = ((-1640531527 + _unboundMatchValue._settings.GetHashCode(comp)) + ((tagHash << 6) + (tagHash >> 2)));
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend)) + ((tagHash << 6) + (tagHash >> 2)));
        return tagHash;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.ExternalOdbcBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.ExternalOdbcBackend) @this;
        int tagHash = 4;
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Services.ExternalOdbcDatabaseBackend>(comp, _unboundMatchValue._externalBackend)) + ((tagHash << 6) + (tagHash >> 2)));
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend)) + ((tagHash << 6) + (tagHash >> 2)));
        return tagHash;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.FatalStartup:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.FatalStartup) @this;
        int tagHash = 5;
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._ex)) + ((tagHash << 6) + (tagHash >> 2)));
        return tagHash;
      }
      // Any other tag is handled as NotConfigured with seed 0. Its only field is the exception.
      default:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.NotConfigured) @this;
        int tagHash = 0;
        tagHash = ((-1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._ex)) + ((tagHash << 6) + (tagHash >> 2)));
        return tagHash;
      }
    }
  }
internal static bool ModeEqualsWithComparer(Morph.Server.FSLogic.Services.Mode @this, Morph.Server.FSLogic.Services.Mode obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar)
  {
    switch (@this.Tag)
    {
      case Morph.Server.FSLogic.Services.Mode.Tags.InternalNormalBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.InternalNormalBackend) @this;
        // A cast to the wrong case would throw InvalidCastException, so callers must compare the
        // tags first.
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.InternalNormalBackend) obj;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.InternalRetryMode:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.InternalRetryMode) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.InternalRetryMode) obj;
        bool res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
        // The backend is compared first, and the retry reason only when the backends match.
        return res ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._retryReason, _unboundMatchValueObj._retryReason) : false;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.ExternalFallbackBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.ExternalFallbackBackend) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.ExternalFallbackBackend) obj;
        bool res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
        if (res)
        {
          Morph.Server.FSLogic.Models.JournalDbOdbcSettings settings1 = _unboundMatchValue._settings;
          Morph.Server.FSLogic.Models.JournalDbOdbcSettings settings2 = _unboundMatchValueObj._settings;
          // Settings compare through their own comparer-aware Equals. The fallback reason is
          // checked only when both the backend and the settings match.
          bool res1 = settings1.Equals(settings2, comp);
          return res1 ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._fallbackReason, _unboundMatchValueObj._fallbackReason) : false;
        }
        else {
          return false;
        }
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.ExternalOdbcBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.ExternalOdbcBackend) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.ExternalOdbcBackend) obj;
        bool res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(comp, _unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
        return res ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Services.ExternalOdbcDatabaseBackend>(comp, _unboundMatchValue._externalBackend, _unboundMatchValueObj._externalBackend) : false;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.FatalStartup:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.FatalStartup) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.FatalStartup) obj;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._ex, _unboundMatchValueObj._ex);
      }
      default:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.NotConfigured) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.NotConfigured) obj;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(comp, _unboundMatchValue._ex, _unboundMatchValueObj._ex);
      }
    }
  }
internal static bool ModeEquals(Morph.Server.FSLogic.Services.Mode @this, Morph.Server.FSLogic.Services.Mode obj, Microsoft.FSharp.Core.Unit unitVar)
  {
    switch (@this.Tag)
    {
      case Morph.Server.FSLogic.Services.Mode.Tags.InternalNormalBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.InternalNormalBackend) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.InternalNormalBackend) obj;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(_unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.InternalRetryMode:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.InternalRetryMode) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.InternalRetryMode) obj;
        bool res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(_unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
        return res ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(_unboundMatchValue._retryReason, _unboundMatchValueObj._retryReason) : false;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.ExternalFallbackBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.ExternalFallbackBackend) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.ExternalFallbackBackend) obj;
        bool res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(_unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
        if (res)
        {
          // The settings use their plain Equals overload here, matching the comparer-free style of
          // this method.
          bool res1 = _unboundMatchValue._settings.Equals(_unboundMatchValueObj._settings);
          return res1 ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(_unboundMatchValue._fallbackReason, _unboundMatchValueObj._fallbackReason) : false;
        }
        else {
          return false;
        }
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.ExternalOdbcBackend:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.ExternalOdbcBackend) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.ExternalOdbcBackend) obj;
        bool res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.Server.FSLogic.Services.InternalDatabaseBackend>(_unboundMatchValue._internalBackend, _unboundMatchValueObj._internalBackend);
        return res ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.Server.FSLogic.Services.ExternalOdbcDatabaseBackend>(_unboundMatchValue._externalBackend, _unboundMatchValueObj._externalBackend) : false;
      }
      case Morph.Server.FSLogic.Services.Mode.Tags.FatalStartup:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.FatalStartup) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.FatalStartup) obj;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(_unboundMatchValue._ex, _unboundMatchValueObj._ex);
      }
      default:
      {
        var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.NotConfigured) @this;
        var _unboundMatchValueObj = (Morph.Server.FSLogic.Services.Mode.NotConfigured) obj;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Runtime.ExceptionServices.ExceptionDispatchInfo>(_unboundMatchValue._ex, _unboundMatchValueObj._ex);
      }
    }
  }

  [System.Serializable]
  internal sealed partial class AwaitBackendResultStart : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>>
  {
    /// <summary>
    /// Holds the awaiter of a pending DatabaseBackedResult task so that this workflow step can
    /// resume once that task completes.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> Awaiter;
    [System.Diagnostics.DebuggerNonUserCode]
    internal AwaitBackendResultStart(System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> awaiter)
    {
      this.Awaiter = awaiter;
    }
  }

  [System.Serializable]
  internal sealed partial class AwaitBackendResultRetry : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>>
  {
    /// <summary>
    /// Holds the awaiter of a pending DatabaseBackedResult task for this step of the workflow.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> Awaiter;
    [System.Diagnostics.DebuggerNonUserCode]
    internal AwaitBackendResultRetry(System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> awaiter)
    {
      this.Awaiter = awaiter;
    }
  }

  [System.Serializable]
  internal sealed partial class AwaitBackendResultFallback : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>>
  {
    /// <summary>
    /// Holds the awaiter of a pending DatabaseBackedResult task for this step of the workflow.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> Awaiter;
    [System.Diagnostics.DebuggerNonUserCode]
    internal AwaitBackendResultFallback(System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> awaiter)
    {
      this.Awaiter = awaiter;
    }
  }

  [System.Serializable]
  internal sealed partial class AwaitBackendResultCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>>
  {
    /// <summary>
    /// Holds the awaiter of a pending DatabaseBackedResult task for this step of the workflow.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> Awaiter;
    [System.Diagnostics.DebuggerNonUserCode]
    internal AwaitBackendResultCheck(System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> awaiter)
    {
      this.Awaiter = awaiter;
    }
  }

  [System.Serializable]
  internal sealed partial class AwaitBackendResultFinish : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Services.DatabaseBackedResult>>
  {
    /// <summary>
    /// Holds the awaiter of a pending DatabaseBackedResult task for this step of the workflow.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> Awaiter;
    [System.Diagnostics.DebuggerNonUserCode]
    internal AwaitBackendResultFinish(System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> awaiter)
    {
      this.Awaiter = awaiter;
    }
  }

  /// <summary>
  /// Applies a batch result while writing to the external ODBC journal. Success consumes the batch.
  /// RetryMode keeps it for another pass. Any other result is treated as Fallback: the batch stays
  /// unconsumed and the service switches to ExternalFallbackBackend.
  /// </summary>
  internal static Ply.Ply<Microsoft.FSharp.Core.Unit> ApplyBatchResultExternal(Morph.Server.FSLogic.Services.ActionsJournalService @this, 
    Morph.Server.FSLogic.Services.InternalDatabaseBackend inter, 
    Morph.Server.FSLogic.Services.ExternalOdbcDatabaseBackend ext, 
    Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed, 
    Morph.Server.FSLogic.Services.DatabaseBackedResult result)
  {
    Morph.Server.FSLogic.Services.DatabaseBackedResult _unboundMatchValue = result;
    if (_unboundMatchValue is Morph.Server.FSLogic.Services.DatabaseBackedResult._EverythingOk)
    {
      // Setting the shared flag stops ConsumeBatchLoop, because its predicate tests for a false
      // value.
      _batchConsumed.contents = true;
      return Ply.TplPrimitives.zero;
    }
    else if (_unboundMatchValue is Morph.Server.FSLogic.Services.DatabaseBackedResult.RetryMode)
    {
      // The batch stays unconsumed, so the loop runs it again on its next pass.
      _batchConsumed.contents = false;
      return Ply.TplPrimitives.zero;
    }
    else {
      Morph.Server.FSLogic.Services.DatabaseBackedResult.Fallback _unboundMatchValue1 = (Morph.Server.FSLogic.Services.DatabaseBackedResult.Fallback) result;
      System.Runtime.ExceptionServices.ExceptionDispatchInfo ex = _unboundMatchValue1._reason;
      _batchConsumed.contents = false;
      // The new mode keeps the same internal backend and the external settings, and records why it
      // fell back. The batch is not consumed, so the next pass runs under the new mode.
      @this.SetCurrentMode(Morph.Server.FSLogic.Services.Mode.NewExternalFallbackBackend(inter, ext.settings, ex));
      return Ply.TplPrimitives.zero;
    }
  }
  /// <summary>
  /// Applies a batch result while the internal journal is in retry mode. Success and RetryMode are
  /// handled as in the external case. Fallback keeps the service in InternalRetryMode, now with the
  /// latest reason.
  /// </summary>
  internal static Ply.Ply<Microsoft.FSharp.Core.Unit> ApplyBatchResultInternalRetry(Morph.Server.FSLogic.Services.ActionsJournalService @this, 
    Morph.Server.FSLogic.Services.InternalDatabaseBackend i, 
    Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed, 
    Morph.Server.FSLogic.Services.DatabaseBackedResult result)
  {
    Morph.Server.FSLogic.Services.DatabaseBackedResult _unboundMatchValue = result;
    if (_unboundMatchValue is Morph.Server.FSLogic.Services.DatabaseBackedResult._EverythingOk)
    {
      _batchConsumed.contents = true;
      return Ply.TplPrimitives.zero;
    }
    else if (_unboundMatchValue is Morph.Server.FSLogic.Services.DatabaseBackedResult.RetryMode)
    {
      _batchConsumed.contents = false;
      return Ply.TplPrimitives.zero;
    }
    else {
      Morph.Server.FSLogic.Services.DatabaseBackedResult.Fallback _unboundMatchValue1 = (Morph.Server.FSLogic.Services.DatabaseBackedResult.Fallback) result;
      System.Runtime.ExceptionServices.ExceptionDispatchInfo ex = _unboundMatchValue1._reason;
      _batchConsumed.contents = false;
      // The internal backend is kept, and only the stored retry reason is replaced with the new
      // exception.
      @this.SetCurrentMode(Morph.Server.FSLogic.Services.Mode.NewInternalRetryMode(i, ex));
      return Ply.TplPrimitives.zero;
    }
  }
  /// <summary>
  /// Applies a batch result for the internal journal. Only EverythingOk consumes the batch. Every
  /// other result leaves it unconsumed and leaves the mode unchanged.
  /// </summary>
  internal static Ply.Ply<Microsoft.FSharp.Core.Unit> ApplyBatchResultInternalNormal(Morph.Server.FSLogic.Services.ActionsJournalService @this, 
    Morph.Server.FSLogic.Services.InternalDatabaseBackend i, 
    Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed, 
    Morph.Server.FSLogic.Services.DatabaseBackedResult result)
  {
    // Any RetryMode or Fallback result leaves the flag false, so the loop tries the same batch
    // again.
    _batchConsumed.contents = result is Morph.Server.FSLogic.Services.DatabaseBackedResult._EverythingOk;
    if (_batchConsumed.contents)
    {
      // After a success the mode is set again to InternalNormalBackend with the same backend.
      @this.SetCurrentMode(Morph.Server.FSLogic.Services.Mode.NewInternalNormalBackend(i));
      return Ply.TplPrimitives.zero;
    }
    else 
      return Ply.TplPrimitives.zero;
  }
  /// <summary>
  /// Chooses the starting Mode from the journal database configuration and from the outcome of
  /// initializing that database, stores the mode on the service, and returns a completed task.
  /// </summary>
  internal static Ply.Ply<System.Threading.Tasks.Task> ApplyInitializedJournalMode(Morph.Server.FSLogic.Services.ActionsJournalService @this, 
    Morph.Server.FSLogic.Models.JournalDbConfiguration configuration, 
    Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult initializeResult)
  {
    Morph.Server.FSLogic.Services.Mode newMode;
    Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult _unboundMatchValue = initializeResult;
    Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository internalJournal;
    Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository> externalJournal;
    Morph.Server.FSLogic.Models.JournalDbOdbcSettings odbcSettings;
    Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository e;
    if (_unboundMatchValue is Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.InternalJournalError)
    {
      Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.InternalJournalError _unboundMatchValue1 = (Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.InternalJournalError) initializeResult;
      System.Runtime.ExceptionServices.ExceptionDispatchInfo internalJournalError = _unboundMatchValue1.internalJournalError;
      // An internal journal failure is rethrown here with its original stack trace, so it surfaces
      // to the caller of this method.
      internalJournalError.Throw();
      newMode = Morph.Server.FSLogic.Services.Mode.NewFatalStartup(internalJournalError);
    }
    else if (initializeResult is Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.ExternalJournalError)
    {
      Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.ExternalJournalError _unboundMatchValue1 = (Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.ExternalJournalError) _unboundMatchValue;
      internalJournal = _unboundMatchValue1.internalJournal;
      System.Runtime.ExceptionServices.ExceptionDispatchInfo externalJournalError = _unboundMatchValue1.externalJournalError;
      // The external journal failed, but the internal one is usable. With an External
      // configuration the service starts in fallback with the recorded error. With any other
      // configuration it starts as FatalStartup with a misconfiguration exception.
      if (configuration is Morph.Server.FSLogic.Models.JournalDbConfiguration.External)
      {
        Morph.Server.FSLogic.Models.JournalDbConfiguration.External _unboundMatchValue3 = (Morph.Server.FSLogic.Models.JournalDbConfiguration.External) configuration;
        odbcSettings = _unboundMatchValue3.item;
        // Both internal backend objects built in this method share the service's pipe.
        newMode = Morph.Server.FSLogic.Services.Mode.NewExternalFallbackBackend(new Morph.Server.FSLogic.Services.InternalDatabaseBackend(internalJournal, @this.pipe), odbcSettings, externalJournalError);
      }
      else
        newMode = Morph.Server.FSLogic.Services.Mode.NewFatalStartup(System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(new System.Exception("InitializeJournalDbAsync misconfiguration")));
    }
    else {
      Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.Success _unboundMatchValue1 = (Morph.Server.FSLogic.Interfaces.JournalDbInitializationResult.Success) initializeResult;
      internalJournal = _unboundMatchValue1.internalJournal;
      externalJournal = _unboundMatchValue1.externalJournal;
      // Successful initialization. External configurations try ODBC, and all others run on the
      // internal journal only.
      if (configuration is Morph.Server.FSLogic.Models.JournalDbConfiguration.External)
      {
        Morph.Server.FSLogic.Models.JournalDbConfiguration.External _unboundMatchValue3 = (Morph.Server.FSLogic.Models.JournalDbConfiguration.External) configuration;
        odbcSettings = _unboundMatchValue3.item;
        // F# represents None as null, so this type test is true only for Some. None leads to
        // fallback, with a captured exception explaining that no external repository was returned.
        if (externalJournal is Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository>)
        {
          Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository> _unboundMatchValue7 = externalJournal;
          e = _unboundMatchValue7.Value;
          newMode = Morph.Server.FSLogic.Services.Mode.NewExternalOdbcBackend(new Morph.Server.FSLogic.Services.InternalDatabaseBackend(internalJournal, @this.pipe), new Morph.Server.FSLogic.Services.ExternalOdbcDatabaseBackend(e, @this.pipe, odbcSettings));
        }
        else
          newMode = Morph.Server.FSLogic.Services.Mode.NewExternalFallbackBackend(new Morph.Server.FSLogic.Services.InternalDatabaseBackend(internalJournal, @this.pipe), odbcSettings, System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(new System.Exception("InitializeJournalDbAsync returns none for external db")));
      }
      else
        newMode = Morph.Server.FSLogic.Services.Mode.NewInternalNormalBackend(new Morph.Server.FSLogic.Services.InternalDatabaseBackend(internalJournal, @this.pipe));
    }
    // The mode is stored before the completed task is returned, so callers that await it see the
    // new mode.
    @this.SetCurrentMode(newMode);
    return new Ply.Ply<System.Threading.Tasks.Task>(System.Threading.Tasks.Task.CompletedTask);
  }
/// <summary>
/// Computes the mode after an attempt to open an external ODBC repository. It does not store the
/// mode. It only returns it. An Error result rethrows its captured exception. On Ok, modes that
/// already hold an internal backend move to ExternalOdbcBackend, and the other modes are returned
/// unchanged.
/// </summary>
internal static Ply.Ply<Morph.Server.FSLogic.Services.Mode> SwitchToOdbcMode(Morph.Server.FSLogic.Services.ActionsJournalService @this, 
    Morph.Server.FSLogic.Services.Mode currentMode, 
    Morph.Server.FSLogic.Models.JournalDbOdbcSettings odbcSettings, 
    Microsoft.FSharp.Core.FSharpResult<Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository, System.Runtime.ExceptionServices.ExceptionDispatchInfo> result)
  {
    // In FSharpResult, tag 1 is Error, so this is true for Ok.
    bool _incmatch15 = !(result.Tag == 1);
    if (_incmatch15)
    {
      Morph.Server.FSLogic.Interfaces.IJournallerEventsRepository repo = result.ResultValue;
      Morph.Server.FSLogic.Services.ExternalOdbcDatabaseBackend eb = new Morph.Server.FSLogic.Services.ExternalOdbcDatabaseBackend(repo, @this.pipe, odbcSettings);
      // The external backend is built before the case is checked, so it is created even when the
      // case below returns the current mode unchanged.
      switch (currentMode.Tag)
      {
        // NotConfigured and InternalRetryMode are never switched to ODBC here.
        case Morph.Server.FSLogic.Services.Mode.Tags.NotConfigured: case Morph.Server.FSLogic.Services.Mode.Tags.InternalRetryMode:
        {
          return new Ply.Ply<Morph.Server.FSLogic.Services.Mode>(currentMode);
        }
        // The internal backend from the current mode is reused, so only the external part changes.
        case Morph.Server.FSLogic.Services.Mode.Tags.InternalNormalBackend:
        {
          var _unboundMatchValue = (Morph.Server.FSLogic.Services.Mode.InternalNormalBackend) currentMode;
          var i = _unboundMatchValue._internalBackend;
          return new Ply.Ply<Morph.Server.FSLogic.Services.Mode>(Morph.Server.FSLogic.Services.Mode.NewExternalOdbcBackend(i, eb));
        }
        case Morph.Server.FSLogic.Services.Mode.Tags.ExternalFallbackBackend:
        {
          var _unboundMatchValue2 = (Morph.Server.FSLogic.Services.Mode.ExternalFallbackBackend) currentMode;
          var i1 = _unboundMatchValue2._internalBackend;
          return new Ply.Ply<Morph.Server.FSLogic.Services.Mode>(Morph.Server.FSLogic.Services.Mode.NewExternalOdbcBackend(i1, eb));
        }
        case Morph.Server.FSLogic.Services.Mode.Tags.ExternalOdbcBackend:
        {
          var _unboundMatchValue3 = (Morph.Server.FSLogic.Services.Mode.ExternalOdbcBackend) currentMode;
          var i2 = _unboundMatchValue3._internalBackend;
          return new Ply.Ply<Morph.Server.FSLogic.Services.Mode>(Morph.Server.FSLogic.Services.Mode.NewExternalOdbcBackend(i2, eb));
        }
        // FatalStartup and any other tag keep the current mode.
        case Morph.Server.FSLogic.Services.Mode.Tags.FatalStartup: default:
        {
          return new Ply.Ply<Morph.Server.FSLogic.Services.Mode>(currentMode);
        }
      }
    }
    else {
      System.Runtime.ExceptionServices.ExceptionDispatchInfo ex = result.ErrorValue;
      // Rethrows the open failure with its original stack trace.
      ex.Throw();
      return new Ply.Ply<Morph.Server.FSLogic.Services.Mode>(currentMode);
    }
  }
  /// <summary>
  /// Stores the given mode on the service. Callers can use it, for example, with the mode computed
  /// by SwitchToOdbcMode.
  /// </summary>
  internal static Ply.Ply<Microsoft.FSharp.Core.Unit> ApplyModeChange(Morph.Server.FSLogic.Services.ActionsJournalService @this, 
    Morph.Server.FSLogic.Services.Mode newMode)
  {
    @this.SetCurrentMode(newMode);
    return Ply.TplPrimitives.zero;
  }
  /// <summary>
  /// Loop condition for ConsumeBatchLoop: keep going while the shared flag is false.
  /// </summary>
  [System.Serializable]
  internal sealed class BatchNotConsumedPredicate : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, bool>
  {
    public Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed;
    [System.Diagnostics.DebuggerNonUserCode]
    internal BatchNotConsumedPredicate(Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed)
    {
      this._batchConsumed = _batchConsumed;
    }
    public override bool Invoke(Microsoft.FSharp.Core.Unit unitVar)
    {
      // The flag is read on every check, so a write made by any ApplyBatchResult method during the
      // pass ends the loop before the next one.
      return !_batchConsumed.contents;
    }
  }
  [System.Serializable]
  internal sealed partial class ConsumeBatchAfterAwait : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>>
  {
    /// <summary>
    /// Carries the shared consumed flag together with the awaiter of the pending batch result, so
    /// that the step can set the flag once the result arrives.
    /// </summary>
    public Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> Awaiter;
    [System.Diagnostics.DebuggerNonUserCode]
    internal ConsumeBatchAfterAwait(Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed, System.Runtime.CompilerServices.TaskAwaiter<Morph.Server.FSLogic.Services.DatabaseBackedResult> awaiter)
    {
      this._batchConsumed = _batchConsumed;
      this.Awaiter = awaiter;
    }
  }
  [System.Serializable]
  internal sealed partial class ConsumeBatchExceptionHandler : Microsoft.FSharp.Core.FSharpFunc<System.Exception, Ply.Ply<Microsoft.FSharp.Core.Unit>>
  {
    /// <summary>
    /// Logs an exception thrown during a batch pass and swallows it, so the loop keeps going. If
    /// the exception has the same hash as the one reported last, it is not logged again, which
    /// keeps a failure that repeats on every pass from filling the log.
    /// </summary>
    public Morph.Server.FSLogic.Services.ActionsJournalService @this;
    public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpOption<int>> _lastReportedErrorHash;
    public override Ply.Ply<Microsoft.FSharp.Core.Unit> Invoke(System.Exception ex)
    {
      Microsoft.FSharp.Core.FSharpOption<int> _lastReportedErrorHash1 = _lastReportedErrorHash.contents;
      // The service's CalculateErrorHash decides what counts as the same error. Two exceptions
      // with equal hashes are treated as one.
      int exHash = @this.CalculateErrorHash(ex);
      bool _incmatch5 = false;
      if (_lastReportedErrorHash1 != null)
      {
        var _unboundMatchValue = _lastReportedErrorHash1;
        var h = _unboundMatchValue.Value;
        _incmatch5 = h == exHash;
      }
      // Example sequence A, A, B, A: A is logged, the second A is skipped, B is logged as
      // "Another", and the last A is logged again because only the most recent hash is remembered.
      if (_incmatch5)
      {
        return Ply.TplPrimitives.zero;
      }
      else {
        int exHash1 = exHash;
        _lastReportedErrorHash.contents = Microsoft.FSharp.Core.FSharpOption<int>.Some(exHash1);
        // The hash is stored before logging. The "Another" wording is used whenever some error was
        // already reported in this loop, which is decided from the value read before the update.
        @this.pipe.LogException(ex, _lastReportedErrorHash1 != null ? "Another exception during ConsumeBatch in JournalService, repeating" : "Exception during ConsumeBatch in JournalService, repeating");
        return Ply.TplPrimitives.zero;
      }
    }
  }
  [System.Serializable]
  internal sealed partial class AwaitTaskStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>>
  {
    /// <summary>
    /// Holds the awaiter of a pending non-generic Task for this step of the workflow.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public System.Runtime.CompilerServices.TaskAwaiter Awaiter;
    [System.Diagnostics.DebuggerNonUserCode]
    internal AwaitTaskStep(System.Runtime.CompilerServices.TaskAwaiter awaiter)
    {
      this.Awaiter = awaiter;
    }
  }
  [System.Serializable]
  internal sealed partial class ConsumeBatchFinalizer : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>>
  {
    /// <summary>
    /// Shares the same consumed flag as the loop predicate and the other steps of one
    /// ConsumeBatchLoop run.
    /// </summary>
    public Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed;
    [System.Diagnostics.DebuggerNonUserCode]
    internal ConsumeBatchFinalizer(Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed)
    {
      this._batchConsumed = _batchConsumed;
    }
  }
  [System.Serializable]
  internal sealed partial class ConsumeBatchBody : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>>
  {
    /// <summary>
    /// One pass of the loop. It tries to consume the batch, lets the exception handler deal with
    /// any failure, and then runs the finalizer. All of these steps share the same two refs.
    /// </summary>
    public Morph.Server.FSLogic.Services.ActionsJournalService @this;
    public Morph.Server.FSLogic.Models.JournalEventFullRecord[] values;
    public Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed;
    public Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpOption<int>> _lastReportedErrorHash;
    public override Ply.Ply<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
    {
      // tryWith wraps only the attempt, so the finalizer runs after a pass that succeeds and after
      // one whose exception was handled.
      return Ply.TplPrimitives.combine<Microsoft.FSharp.Core.Unit>(Ply.TplPrimitives.tryWith<Microsoft.FSharp.Core.Unit>(new JournalWorkflow.ConsumeBatchAttempt(this.@this, values, _batchConsumed), new JournalWorkflow.ConsumeBatchExceptionHandler(this.@this, _lastReportedErrorHash)), new JournalWorkflow.ConsumeBatchFinalizer(_batchConsumed));
    }
  }
  /// <summary>
  /// Keeps running passes over one batch until some pass sets the consumed flag.
  /// </summary>
  [System.Serializable]
  internal sealed class ConsumeBatchLoop : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.Unit>>
  {
    public Morph.Server.FSLogic.Services.ActionsJournalService @this;
    public Morph.Server.FSLogic.Models.JournalEventFullRecord[] values;
    public override Ply.Ply<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
    {
      // New refs for each call, so every batch starts unconsumed and with no remembered error
      // hash. The predicate, the body and the handler all see the same instances.
      Microsoft.FSharp.Core.FSharpRef<bool> _batchConsumed = new Microsoft.FSharp.Core.FSharpRef<bool>(false);
      Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpOption<int>> _lastReportedErrorHash = new Microsoft.FSharp.Core.FSharpRef<Microsoft.FSharp.Core.FSharpOption<int>>(null);
      // There is no exit other than the flag. A pass that never consumes the batch, such as one
      // that only produces RetryMode, makes the loop run again.
      return Ply.TplPrimitives.whileLoop(new JournalWorkflow.BatchNotConsumedPredicate(_batchConsumed), new JournalWorkflow.ConsumeBatchBody(this.@this, values, _batchConsumed, _lastReportedErrorHash));
    }
  }
}
