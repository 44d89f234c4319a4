/*
 * Represents a run session's result-table choice as a closed three-case union, marked with
 * FSharp.Core's SumType mapping: no result table, the default result table, or a table given by
 * name. The first two cases are shared instances returned by static properties, while NewTableName
 * builds a fresh TableName case that carries a string. Every comparison, equality and hash method
 * first reduces each value to its integer tag (0, 1 or 2, as Tag reports) and reads the name
 * string only when both sides are TableName. Ordering therefore puts NoResultTable before
 * DefaultResultTable before any named table, and named tables sort by ordinal string comparison.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.Engine.RunSession
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.SumType)]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public abstract class RunSessionResultTableName : IEquatable<RunSessionResultTableName>, IStructuralEquatable, IComparable<RunSessionResultTableName>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Shared instance handed out by NoResultTable; equality works by tag, not by reference, so
    /// callers need not rely on this being the only instance.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly RunSessionResultTableName NoResultTableInstance = new RunSessionResultTableName._NoResultTable();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly RunSessionResultTableName DefaultResultTableInstance = new RunSessionResultTableName._DefaultResultTable();

    /// <summary>
    /// Internal constructor, so code outside the assembly obtains values only through
    /// NoResultTable, DefaultResultTable and NewTableName.
    /// </summary>
    [DebuggerNonUserCode]
    internal RunSessionResultTableName()
    {
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static RunSessionResultTableName NoResultTable
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get => NoResultTableInstance;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsNoResultTable
    {
        [DebuggerNonUserCode] get => this is RunSessionResultTableName._NoResultTable;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static RunSessionResultTableName DefaultResultTable
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get => DefaultResultTableInstance;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsDefaultResultTable
    {
        [DebuggerNonUserCode] get => this is RunSessionResultTableName._DefaultResultTable;
    }

    /// <summary>
    /// Allocates a new TableName on each call and stores item as given, with no null or empty
    /// check; a null item later hashes as 0 and equals another null item.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    public static RunSessionResultTableName NewTableName(string item) => new RunSessionResultTableName.TableName(item);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsTableName
    {
        [DebuggerNonUserCode] get => this is RunSessionResultTableName.TableName;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
        // Tests TableName first, then _DefaultResultTable, and falls back to 0. Example:
        // NewTableName("x") gives 2, DefaultResultTable gives 1, NoResultTable gives 0.
        [DebuggerNonUserCode] get => !(this is RunSessionResultTableName.TableName) ? (!(this is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
    }

    /// <summary>
    /// Debugger display text, produced by a printf-style format whose format text comes from hl.cep
    /// with the shown argument.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionResultTableName, string>>(new PrintfFormat<FSharpFunc<RunSessionResultTableName, string>, Unit, string, string, string>(hl.cep(1484039295))).Invoke(this);

    /// <summary>
    /// Formats this value the same way as the debugger display, through a printf-style format whose
    /// text comes from hl.cep.
    /// </summary>
    public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionResultTableName, string>>(new PrintfFormat<FSharpFunc<RunSessionResultTableName, string>, Unit, string, string, RunSessionResultTableName>(hl.cep(1484041599))).Invoke(this);

    /// <summary>
    /// Orders first by tag and then, for two named tables, by ordinal comparison of their names.
    /// </summary>
    public int CompareTo(RunSessionResultTableName obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          RunSessionResultTableName runSessionResultTableName1 = this;
          int num1 = !(runSessionResultTableName1 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName1 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          RunSessionResultTableName runSessionResultTableName2 = obj;
          int num2 = !(runSessionResultTableName2 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName2 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          // With equal tags only TableName carries data; the two singleton cases compare as 0.
          if (num1 == num2)
            return this is RunSessionResultTableName.TableName ? string.CompareOrdinal(((RunSessionResultTableName.TableName) this).item, ((RunSessionResultTableName.TableName) obj).item) : 0;
          // Tag difference rather than just its sign. Example: NoResultTable against
          // NewTableName("a") gives 0 - 2 = -2.
          return num1 - num2;
        }
        // A null argument sorts before any instance.
        return 1;
      }
      return obj != null ? -1 : 0;
    }

    /// <summary>
    /// The cast throws InvalidCastException for an object of another type; a null argument reaches
    /// the typed overload and gives 1.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((RunSessionResultTableName) obj);

    /// <summary>
    /// Orders values exactly as the typed CompareTo does: tag first, then ordinal name comparison.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      RunSessionResultTableName runSessionResultTableName1 = (RunSessionResultTableName) obj;
      if (this != null)
      {
        if ((RunSessionResultTableName) obj != null)
        {
          RunSessionResultTableName runSessionResultTableName2 = this;
          int num1 = !(runSessionResultTableName2 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName2 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          RunSessionResultTableName runSessionResultTableName3 = runSessionResultTableName1;
          int num2 = !(runSessionResultTableName3 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName3 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          if (num1 == num2)
            return this is RunSessionResultTableName.TableName ? string.CompareOrdinal(((RunSessionResultTableName.TableName) this).item, ((RunSessionResultTableName.TableName) runSessionResultTableName1).item) : 0;
          return num1 - num2;
        }
        return 1;
      }
      return (RunSessionResultTableName) obj != null ? -1 : 0;
    }

    /// <summary>
    /// Hashes the two singleton cases to their tag alone and mixes a named table's tag with its
    /// string hash.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        int num1 = 0;
        RunSessionResultTableName runSessionResultTableName = this;
        if (runSessionResultTableName is RunSessionResultTableName.TableName)
        {
          RunSessionResultTableName.TableName tableName = (RunSessionResultTableName.TableName) this;
          num1 = 2;
          int num2 = -1640531527;
          string item = tableName.item;
          int num3 = item != null ? item.GetHashCode() : 0;
          // Worked example: num1 = 2 gives (2 << 6) + (2 >> 2) = 128 + 0 = 128, so a named table
          // hashes to -1640531527 + item hash + 128; a null item gives -1640531399.
          int num4 = (num1 << 6) + (num1 >> 2);
          return num2 + (num3 + num4);
        }
        // Only the singleton cases reach here, so the result is 1 for DefaultResultTable and 0 for
        // NoResultTable.
        return !(runSessionResultTableName is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
      }
      return 0;
    }

    /// <summary>
    /// Routes through the comparer overload so that values which are equal under Equals, having the
    /// same tag and the same name, also share a hash.
    /// </summary>
    public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Any argument that is not a RunSessionResultTableName, null included, gives false.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj is RunSessionResultTableName other)
        {
          RunSessionResultTableName runSessionResultTableName1 = this;
          int num1 = !(runSessionResultTableName1 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName1 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          RunSessionResultTableName runSessionResultTableName2 = other;
          int num2 = !(runSessionResultTableName2 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName2 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          // Tags must match, and for named tables the names must match under ordinal
          // string.Equals, where two null names count as equal.
          return num1 == num2 && (!(this is RunSessionResultTableName.TableName) || string.Equals(((RunSessionResultTableName.TableName) this).item, ((RunSessionResultTableName.TableName) other).item));
        }
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// Same rule as the comparer overload: equal tags, plus equal names when both are TableName.
    /// </summary>
    public bool Equals(RunSessionResultTableName obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          RunSessionResultTableName runSessionResultTableName1 = this;
          int num1 = !(runSessionResultTableName1 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName1 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          RunSessionResultTableName runSessionResultTableName2 = obj;
          int num2 = !(runSessionResultTableName2 is RunSessionResultTableName.TableName) ? (!(runSessionResultTableName2 is RunSessionResultTableName._DefaultResultTable) ? 0 : 1) : 2;
          return num1 == num2 && (!(this is RunSessionResultTableName.TableName) || string.Equals(((RunSessionResultTableName.TableName) this).item, ((RunSessionResultTableName.TableName) obj).item));
        }
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// The as-cast turns a null or foreign-typed argument into false before the typed Equals runs.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      RunSessionResultTableName runSessionResultTableName = obj as RunSessionResultTableName;
      return runSessionResultTableName != null && this.Equals(runSessionResultTableName);
    }

    /// <summary>
    /// Debugger proxy for TableName, wired up through the DebuggerTypeProxy attribute on that case.
    /// </summary>
    [SpecialName]
    internal sealed class TableNameDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal RunSessionResultTableName.TableName Table;

      [DebuggerNonUserCode]
      public TableNameDebugView(RunSessionResultTableName.TableName table) => this.Table = table;
    }

    /// <summary>
    /// Debugger proxy for the default-table case, holding the instance it displays.
    /// </summary>
    [SpecialName]
    internal sealed class DefaultResultTableDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal RunSessionResultTableName._DefaultResultTable DefaultResultTable2;

      [DebuggerNonUserCode]
      public DefaultResultTableDebugView(RunSessionResultTableName._DefaultResultTable defaultResultTable) => this.DefaultResultTable2 = defaultResultTable;
    }

    /// <summary>
    /// Debugger proxy for the no-table case, holding the instance it displays.
    /// </summary>
    [SpecialName]
    internal sealed class NoResultTableDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal RunSessionResultTableName._NoResultTable NoResultTable2;

      [DebuggerNonUserCode]
      public NoResultTableDebugView(RunSessionResultTableName._NoResultTable noResultTable) => this.NoResultTable2 = noResultTable;
    }

    /// <summary>
    /// Named-table case and the only one that carries data; its constructor is internal, so
    /// instances come from NewTableName.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (RunSessionResultTableName.TableNameDebugView))]
    public class TableName : RunSessionResultTableName
    {
      /// <summary>
      /// Name stored as given at construction; may be null.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string item;

      [DebuggerNonUserCode]
      internal TableName(string item) => this.item = item;

      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      [DebuggerNonUserCode]
      public string Item
      {
        [DebuggerNonUserCode] get => this.item;
      }
    }

    /// <summary>
    /// Case behind DefaultResultTable, reported as tag 1.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (RunSessionResultTableName.DefaultResultTableDebugView))]
    internal sealed class _DefaultResultTable : RunSessionResultTableName
    {
      [DebuggerNonUserCode]
      internal _DefaultResultTable()
      {
      }
    }

    /// <summary>
    /// Case behind NoResultTable, reported as tag 0.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (RunSessionResultTableName.NoResultTableDebugView))]
    internal sealed class _NoResultTable : RunSessionResultTableName
    {
      [DebuggerNonUserCode]
      internal _NoResultTable()
      {
      }
    }
  }
}
