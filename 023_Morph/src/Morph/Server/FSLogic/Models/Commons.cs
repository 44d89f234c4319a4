/*
 * Bundles four job-start settings (active task config, retry-on-failure policy, run-time limit and
 * diagnostic log) into an immutable F# record with structural equality, hashing and a printed
 * form. It also maps a request initiator to an optional owner reference. Equality and hashing both
 * cover all four fields, so snapshots built from equal parts compare equal and hash alike.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Morph.Scheduler;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserIdentities;
using Unit = Microsoft.FSharp.Core.Unit;
namespace Morph.Server.FSLogic.Models
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class ServerJobStartSnapshot : IEquatable<ServerJobStartSnapshot>, 
  IStructuralEquatable
  {
    /// <summary>
    /// These fields are written by the constructor and exposed only through getters, so a snapshot
    /// keeps its values after construction.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal ActiveTaskConfig activeConfig;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TaskRetryOnFailureBase retryOnFailure;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TaskRunTimeLimitBase runTimeLimit;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal DiagnosticLog diagnosticLog;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public ActiveTaskConfig ActiveConfig
    {
      [DebuggerNonUserCode]
      get
      {
        return activeConfig;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public TaskRetryOnFailureBase RetryOnFailure
    {
      [DebuggerNonUserCode]
      get
      {
        return retryOnFailure;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public TaskRunTimeLimitBase RunTimeLimit
    {
      [DebuggerNonUserCode]
      get
      {
        return runTimeLimit;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public DiagnosticLog DiagnosticLog
    {
      [DebuggerNonUserCode]
      get
      {
        return diagnosticLog;
      }
    }

    /// <summary>
    /// Stores the four references as given, with no null check. DynamicDependency keeps the fields
    /// and properties from being trimmed, since %A printing reads them by reflection.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ServerJobStartSnapshot))]
    public ServerJobStartSnapshot(ActiveTaskConfig activeConfig, TaskRetryOnFailureBase retryOnFailure, TaskRunTimeLimitBase runTimeLimit, DiagnosticLog diagnosticLog)
    {
      this.activeConfig = activeConfig;
      this.retryOnFailure = retryOnFailure;
      this.runTimeLimit = runTimeLimit;
      this.diagnosticLog = diagnosticLog;
    }

    public override string ToString()
    {
      // The %+A format prints each record field by name.
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ServerJobStartSnapshot, string>, Unit, string, string, ServerJobStartSnapshot>("%+A")).Invoke(this);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      if (this == null)
        return 0;
      // Fields are mixed in reverse order, from diagnosticLog to activeConfig. Each step adds the
      // constant, the field hash and the running value shifted left 6 and right 2. Starting from
      // 0, the first step gives -1640531527 + hash(diagnosticLog), because both shifts of 0 are 0.
      // Overflow wraps in the default unchecked context.
      int num = 0;
      num = -1640531527 + (((IStructuralEquatable) this.diagnosticLog).GetHashCode(comp) + (num << 6) + (num >> 2));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TaskRunTimeLimitBase>(comp, this.runTimeLimit) + (num << 6) + (num >> 2));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TaskRetryOnFailureBase>(comp, this.retryOnFailure) + (num << 6) + (num >> 2));
      num = -1640531527 + (((IStructuralEquatable) this.activeConfig).GetHashCode(comp) + (num << 6) + (num >> 2));
      return num;
    }

    public override sealed int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(ServerJobStartSnapshot obj, IEqualityComparer comp)
    {
      if (this == null)
        return obj == null;
      // Fields are checked in declaration order and the check stops at the first mismatch, so
      // diagnosticLog is compared only when the other three match. The comparer is passed down to
      // the nested comparisons.
      if (obj == null || !((IStructuralEquatable) this.activeConfig).Equals((object) obj.activeConfig, comp) || (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TaskRetryOnFailureBase>(comp, this.retryOnFailure, obj.retryOnFailure) || !LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TaskRunTimeLimitBase>(comp, this.runTimeLimit, obj.runTimeLimit)))
        return false;
      return ((IStructuralEquatable) this.diagnosticLog).Equals((object) obj.diagnosticLog, comp);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      // Null or an object of another type gives false rather than throwing.
      ServerJobStartSnapshot obj1 = obj as ServerJobStartSnapshot;
      if (obj1 != null)
        return this.Equals(obj1, comp);
      return false;
    }

    public bool Equals(ServerJobStartSnapshot obj)
    {
      if (this == null)
        return obj == null;
      // Uses the same field order, but relies on each field's own Equals and F# ER equality
      // instead of a supplied comparer.
      if (obj == null || !this.activeConfig.Equals(obj.activeConfig) || (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TaskRetryOnFailureBase>(this.retryOnFailure, obj.retryOnFailure) || !LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TaskRunTimeLimitBase>(this.runTimeLimit, obj.runTimeLimit)))
        return false;
      return this.diagnosticLog.Equals(obj.diagnosticLog);
    }

    public override sealed bool Equals(object obj)
    {
      ServerJobStartSnapshot obj1 = obj as ServerJobStartSnapshot;
      if (obj1 != null)
        return this.Equals(obj1);
      return false;
    }
  }

  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class OwnerRefHelper
  {
    /// <summary>
    /// Returns Some owner reference when the identity is a RealUserIdentity. Any other identity
    /// type, or a null identity, yields null, which is how FSharpOption represents None. A null
    /// initiator throws NullReferenceException on the field access.
    /// </summary>
    public static FSharpOption<OwnerRef> FromInitiatorContext(InitiatorContext initiator)
    {
      IUserIdentity userIdentity = initiator.userIdentity;
      if ((object) userIdentity is RealUserIdentity realUserIdentity)
        return FSharpOption<OwnerRef>.Some(realUserIdentity.ToOwnerRef());
      return (FSharpOption<OwnerRef>) null;
    }
  }
}
