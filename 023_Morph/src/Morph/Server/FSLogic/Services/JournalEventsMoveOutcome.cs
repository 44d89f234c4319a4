/*
 * Models the result of moving journal events as a closed set of three cases: Completed, Stopped
 * and Failed. Every case carries a JournalEventsMoveStats, and only Failed also carries a
 * JournalDbCommandError. Values are built through the New* factories and inspected through the Is*
 * properties, Tag, or the shared Stats property. Equality and hashing first tell the cases apart
 * by tag and then compare payloads field by field. Formatting goes through FSharp.Core structured
 * printing, and nested debug views expose the hidden payload fields in the debugger.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class JournalEventsMoveOutcome : IEquatable<JournalEventsMoveOutcome>, IStructuralEquatable
  {
    /// <summary>
    /// Because the constructor is internal, code outside this assembly cannot add new cases, so the
    /// three nested classes are the set that the type checks below dispatch over.
    /// </summary>
    internal JournalEventsMoveOutcome()
    {
    }

    /// <summary>
    /// Returns the base type rather than Completed, so callers tell cases apart with IsCompleted,
    /// Tag or pattern matching instead of static types.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static JournalEventsMoveOutcome NewCompleted(
      JournalEventsMoveStats stats) =>
      new JournalEventsMoveOutcome.Completed(stats);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsCompleted => this is JournalEventsMoveOutcome.Completed;

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static JournalEventsMoveOutcome NewStopped(
      JournalEventsMoveStats stats) =>
      new JournalEventsMoveOutcome.Stopped(stats);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsStopped => this is JournalEventsMoveOutcome.Stopped;

    /// <summary>
    /// The stats argument becomes field 0 and the error becomes field 1 of the Failed case,
    /// matching the mapping indexes on its properties.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    public static JournalEventsMoveOutcome NewFailed(
      JournalEventsMoveStats stats,
      JournalDbCommandError error) =>
      new JournalEventsMoveOutcome.Failed(
        stats,
        error);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsFailed => this is JournalEventsMoveOutcome.Failed;

    /// <summary>
    /// Gives Completed 0, Stopped 1 and Failed 2, the same indexes the factories' mapping
    /// attributes use; Equals derives the same numbers inline to reject mismatched cases.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag => this is JournalEventsMoveOutcome.Failed ? 2 : this is JournalEventsMoveOutcome.Stopped ? 1 : 0;

    /// <summary>
    /// The DebuggerDisplay attributes on the base and every case call this to render the value with
    /// structured printf formatting.
    /// </summary>
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JournalEventsMoveOutcome, string>>(
      new PrintfFormat<FSharpFunc<JournalEventsMoveOutcome, string>, Unit, string, string, string>(
        "%+0.8A")).Invoke(
      this);

    /// <summary>
    /// Uses the FSharp.Core "%+A" structured format, so the output shows the case name and its
    /// payload.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<JournalEventsMoveOutcome, string>>(
      new PrintfFormat<FSharpFunc<JournalEventsMoveOutcome, string>, Unit, string, string, JournalEventsMoveOutcome>(
        "%+A")).Invoke(
      this);

    /// <summary>
    /// Starts from the case tag and folds in each payload hash with a fixed additive constant and
    /// shift mixing. For example, Stopped starts with num = 1, so (1 &lt;&lt; 6) + (1 &gt;&gt; 2) =
    /// 64, and the result is the constant + stats hash + 64. Completed starts at 0, so its result
    /// is just the constant + stats hash.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        var num = 0;
        if (this is JournalEventsMoveOutcome.Stopped stopped)
        {
          num = 1;
          num = -1640531527 + (stopped.stats.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          return num;
        }

        if (this is JournalEventsMoveOutcome.Failed failed)
        {
          num = 2;
          // Failed mixes the error first, starting from tag 2 (128 after the shifts), and then
          // feeds that intermediate value into the stats step. Swapping these two lines changes
          // every Failed hash.
          num = -1640531527 + (failed.error.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (failed.stats.GetHashCode(comp) + ((num << 6) + (num >> 2)));
          return num;
        }

        // Any value that is neither Stopped nor Failed is treated as Completed here.
        var completed = (JournalEventsMoveOutcome.Completed) this;
        num = 0;
        num = -1640531527 + (completed.stats.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return num;
      }

      return 0;
    }

    /// <summary>
    /// Hashes with the generic equality comparer, so the payload types decide how their own fields
    /// are hashed.
    /// </summary>
    public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Compares case tags first, so a Stopped and a Completed with equal stats are still unequal.
    /// Payloads are then compared through the given comparer.
    /// </summary>
    public bool Equals(JournalEventsMoveOutcome obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          var num1 = this is JournalEventsMoveOutcome.Failed ? 2 : this is JournalEventsMoveOutcome.Stopped ? 1 : 0;
          var num2 = obj is JournalEventsMoveOutcome.Failed ? 2 : obj is JournalEventsMoveOutcome.Stopped ? 1 : 0;
          if (num1 == num2)
          {
            if (this is JournalEventsMoveOutcome.Stopped stopped1)
            {
              var stopped2 = (JournalEventsMoveOutcome.Stopped) obj;
              var stats3 = stopped1.stats;
              var stats4 = stopped2.stats;
              return stats3.Equals(stats4, comp);
            }

            if (this is JournalEventsMoveOutcome.Failed failed1)
            {
              var failed2 = (JournalEventsMoveOutcome.Failed) obj;
              var stats5 = failed1.stats;
              var stats6 = failed2.stats;
              // Stats are compared before the error, and a stats mismatch returns false without
              // touching the error.
              if (stats5.Equals(stats6, comp))
              {
                var error1 = failed1.error;
                var error2 = failed2.error;
                return error1.Equals(error2, comp);
              }

              return false;
            }

            var completed1 = (JournalEventsMoveOutcome.Completed) this;
            var completed2 = (JournalEventsMoveOutcome.Completed) obj;
            var stats1 = completed1.stats;
            var stats2 = completed2.stats;
            return stats1.Equals(stats2, comp);
          }

          return false;
        }

        return false;
      }

      return obj == null;
    }

    /// <summary>
    /// Returns false for null or for an object of any other type, instead of throwing.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp) => obj is JournalEventsMoveOutcome moveOutcome && Equals(moveOutcome, comp);

    /// <summary>
    /// Lets callers read the stats without knowing the case, since all three cases carry them. It
    /// checks Stopped, then Failed, and otherwise casts to Completed.
    /// </summary>
    public JournalEventsMoveStats Stats
    {
      get
      {
        var journalEventsMoveOutcome = this;
        return !(journalEventsMoveOutcome is JournalEventsMoveOutcome.Stopped) ? (!(journalEventsMoveOutcome is JournalEventsMoveOutcome.Failed) ? 
          ((JournalEventsMoveOutcome.Completed)this).stats : ((JournalEventsMoveOutcome.Failed)this).stats) : 
          ((JournalEventsMoveOutcome.Stopped)this).stats;
      }
    }

    /// <summary>
    /// Follows the same tag-then-payload order as the comparer overload, but calls each payload's
    /// own Equals.
    /// </summary>
    public bool Equals(JournalEventsMoveOutcome obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          var num1 = this is JournalEventsMoveOutcome.Failed ? 2 : this is JournalEventsMoveOutcome.Stopped ? 1 : 0;
          var num2 = obj is JournalEventsMoveOutcome.Failed ? 2 : obj is JournalEventsMoveOutcome.Stopped ? 1 : 0;
          if (num1 == num2)
          {
            if (this is JournalEventsMoveOutcome.Stopped stopped1)
            {
              var stopped2 = (JournalEventsMoveOutcome.Stopped) obj;
              return stopped1.stats.Equals(stopped2.stats);
            }

            if (this is JournalEventsMoveOutcome.Failed failed1)
            {
              var failed2 = (JournalEventsMoveOutcome.Failed) obj;
              if (failed1.stats.Equals(failed2.stats))
                return failed1.error.Equals(failed2.error);
              return false;
            }

            var completed1 = (JournalEventsMoveOutcome.Completed) this;
            var completed2 = (JournalEventsMoveOutcome.Completed) obj;
            return completed1.stats.Equals(completed2.stats);
          }

          return false;
        }

        return false;
      }

      return obj == null;
    }

    /// <summary>
    /// Any object that is not a JournalEventsMoveOutcome, including null, compares unequal.
    /// </summary>
    public sealed override bool Equals(object obj) => obj is JournalEventsMoveOutcome moveOutcome && Equals(moveOutcome);

    /// <summary>
    /// Each case class stores its payload in internal readonly fields set once in an internal
    /// constructor, so a case value does not change after construction.
    /// </summary>
    [Serializable]
    [DebuggerTypeProxy(typeof(CompletedDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Completed : JournalEventsMoveOutcome
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly JournalEventsMoveStats stats;

      internal Completed(
        JournalEventsMoveStats stats)
      {
        this.stats = stats;
      }

      /// <summary>
      /// Hides the base Stats with a direct field read, so code holding a Completed reference skips
      /// the base property's type checks.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      public new JournalEventsMoveStats Stats => this.stats;
    }

    [Serializable]
    [DebuggerTypeProxy(typeof(StoppedDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Stopped : JournalEventsMoveOutcome
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly JournalEventsMoveStats stats;

      internal Stopped(
        JournalEventsMoveStats stats)
      {
        this.stats = stats;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public new JournalEventsMoveStats Stats => this.stats;
    }

    /// <summary>
    /// This is the only case with two payload fields. Both feed into equality and hashing, with the
    /// error hashed first and the stats compared first.
    /// </summary>
    [Serializable]
    [DebuggerTypeProxy(typeof(FailedDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Failed : JournalEventsMoveOutcome
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly JournalEventsMoveStats stats;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly JournalDbCommandError error;

      internal Failed(
        JournalEventsMoveStats stats,
        JournalDbCommandError error)
      {
        this.stats = stats;
        this.error = error;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      public new JournalEventsMoveStats Stats => this.stats;

      [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      public JournalDbCommandError Error => this.error;
    }

    /// <summary>
    /// Because the payload fields are marked never-browsable, the debugger shows these proxy
    /// objects in their place, each exposing the same fields as public properties.
    /// </summary>
    internal class CompletedDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal JournalEventsMoveOutcome.Completed _obj;

      public CompletedDebugView(JournalEventsMoveOutcome.Completed obj) => this._obj = obj;

      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      public JournalEventsMoveStats Stats => this._obj.stats;
    }

    internal class StoppedDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal JournalEventsMoveOutcome.Stopped _obj;

      public StoppedDebugView(JournalEventsMoveOutcome.Stopped obj) => this._obj = obj;

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public JournalEventsMoveStats Stats => this._obj.stats;
    }

    internal class FailedDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal JournalEventsMoveOutcome.Failed _obj;

      public FailedDebugView(JournalEventsMoveOutcome.Failed obj) => this._obj = obj;

      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      public JournalEventsMoveStats Stats => this._obj.stats;

      /// <summary>
      /// Lets the debugger show the error of a Failed value next to its stats.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      public JournalDbCommandError Error => this._obj.error;
    }
  }
}
