/*
 * Models a grid selection change as an F#-style two-case union: a Select or Unselect value
 * carrying a column index and a row index, built through NewSelect and NewUnselect because the
 * base and case constructors are internal. Tag, IsSelect and IsUnselect report the case by type
 * test, and equality, hashing and ordering all branch on that case before looking at the two
 * indices. The typed CompareTo puts Select before Unselect and hands ties within a case to
 * ComparisonHelper. ToString and the debugger display both format the value through F# structured
 * printing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using FieldProfiling;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Views
{
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class DatasetSelectionMode : IEquatable<DatasetSelectionMode>, IStructuralEquatable, IComparable<DatasetSelectionMode>, IComparable, IStructuralComparable
  {
    [DebuggerNonUserCode]
    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSelectionMode))]
    internal DatasetSelectionMode()
    {
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    [DebuggerNonUserCode]
    public static DatasetSelectionMode NewSelect(int _columnIndex, int _rowIndex)
    {
      return new DatasetSelectionMode.Select(_columnIndex, _rowIndex);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsSelect
    {
      [DebuggerNonUserCode] get => this is DatasetSelectionMode.Select;
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static DatasetSelectionMode NewUnselect(int _columnIndex, int _rowIndex)
    {
      return new DatasetSelectionMode.Unselect(_columnIndex, _rowIndex);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public bool IsUnselect
    {
      [DebuggerNonUserCode] get => this is DatasetSelectionMode.Unselect;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public int Tag => this is DatasetSelectionMode.Unselect ? 1 : 0;

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      // Called by the DebuggerDisplay attributes on the base and on both cases.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetSelectionMode, string>>(new PrintfFormat<FSharpFunc<DatasetSelectionMode, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetSelectionMode, string>>(new PrintfFormat<FSharpFunc<DatasetSelectionMode, string>, Unit, string, string, DatasetSelectionMode>("%+A")).Invoke(this);
    }

    public int CompareTo(DatasetSelectionMode obj)
    {
      // Cases are ranked by tag first: comparing Select(9,9) with Unselect(0,0) gives 0 - 1 = -1
      // without looking at the indices, and ComparisonHelper decides only when both tags match. A
      // null argument sorts below any value.
      if (this != null)
      {
        if (obj == null)
          return 1;
        int num1 = this is DatasetSelectionMode.Unselect ? 1 : 0;
        int num2 = obj is DatasetSelectionMode.Unselect ? 1 : 0;
        return num1 != num2 ? num1 - num2 : ComparisonHelper.CompareSelections(this, obj, null);
      }
      return obj == null ? 0 : -1;
    }

    public int CompareTo(object obj)
    {
      // A null argument passes through the cast and yields 1; a non-null object of another type
      // makes the cast throw InvalidCastException.
      return this.CompareTo((DatasetSelectionMode) obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // Unlike the typed overload, this one does no tag ranking of its own and passes any two
      // non-null values to ComparisonHelper.CompareSelectionModes, with null in the comparer
      // position.
      DatasetSelectionMode obj1 = (DatasetSelectionMode) obj;
      if (this != null)
        return obj1 != null ? ComparisonHelper.CompareSelectionModes(this, obj1, null) : 1;
      return obj1 != null ? -1 : 0;
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      // The start value is 0 for Select and 1 for Unselect, so equal indices hash differently
      // across cases; rowIndex is mixed in before columnIndex. Example with rowIndex 0: Select
      // gives -1640531527 + (0 + 0) after the first step, while Unselect gives -1640531527 + (0 +
      // 64 + 0) = -1640531463. The sums wrap on overflow in the default unchecked context.
      if (this == null)
        return 0;
      int num;
      if (this is DatasetSelectionMode.Select select)
      {
        num = 0;
        num = -1640531527 + (select._rowIndex + ((num << 6) + (num >> 2)));
        num = -1640531527 + (select._columnIndex + ((num << 6) + (num >> 2)));
        return num;
      }
      DatasetSelectionMode.Unselect unselect = (DatasetSelectionMode.Unselect) this;
      num = 1;
      num = -1640531527 + (unselect._rowIndex + ((num << 6) + (num >> 2)));
      num = -1640531527 + (unselect._columnIndex + ((num << 6) + (num >> 2)));
      return num;
    }

    public sealed override int GetHashCode()
    {
      // The overload above never consults its comparer, so both hash methods give the same number
      // for the same value.
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(DatasetSelectionMode obj, IEqualityComparer comp)
    {
      if (this == null)
        return obj == null;
      // Tags are compared first, so the casts below cannot fail: once tags match, obj is the same
      // case as this.
      if (obj == null || this.Tag != obj.Tag)
        return false;
      if (this is DatasetSelectionMode.Select select)
      {
        DatasetSelectionMode.Select other = (DatasetSelectionMode.Select) obj;
        return select._columnIndex == other._columnIndex && select._rowIndex == other._rowIndex;
      }
      DatasetSelectionMode.Unselect unselect = (DatasetSelectionMode.Unselect) this;
      DatasetSelectionMode.Unselect otherUnselect = (DatasetSelectionMode.Unselect) obj;
      return unselect._columnIndex == otherUnselect._columnIndex && unselect._rowIndex == otherUnselect._rowIndex;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      DatasetSelectionMode other = obj as DatasetSelectionMode;
      return other != null && this.Equals(other, comp);
    }

    /// <summary>
    /// Same rules as the comparer overload: equal only when case, columnIndex and rowIndex all
    /// match, e.g. NewSelect(2,3) equals NewSelect(2,3) but not NewUnselect(2,3).
    /// </summary>
    public bool Equals(DatasetSelectionMode obj)
    {
      if (this == null)
        return obj == null;
      if (obj == null || this.Tag != obj.Tag)
        return false;
      if (this is DatasetSelectionMode.Select select)
      {
        DatasetSelectionMode.Select other = (DatasetSelectionMode.Select) obj;
        return select._columnIndex == other._columnIndex && select._rowIndex == other._rowIndex;
      }
      DatasetSelectionMode.Unselect unselect = (DatasetSelectionMode.Unselect) this;
      DatasetSelectionMode.Unselect otherUnselect = (DatasetSelectionMode.Unselect) obj;
      return unselect._columnIndex == otherUnselect._columnIndex && unselect._rowIndex == otherUnselect._rowIndex;
    }

    /// <summary>
    /// The as-cast turns null or any other type into a false result instead of an exception.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      DatasetSelectionMode other = obj as DatasetSelectionMode;
      return other != null && this.Equals(other);
    }

    /// <summary>
    /// Both fields are readonly and set once in the constructor, so a value never changes after
    /// creation and its hash stays stable in sets and dictionaries.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(DatasetSelectionMode.SelectDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Select : DatasetSelectionMode
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _columnIndex;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _rowIndex;

      [DebuggerNonUserCode]
      [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSelectionMode))]
      internal Select(int _columnIndex, int _rowIndex)
      {
        this._columnIndex = _columnIndex;
        this._rowIndex = _rowIndex;
      }

      /// <summary>
      /// Read-only views of the fields; the mapping numbers mark case 0, field positions 0 and 1,
      /// matching the NewSelect argument order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public int columnIndex => this._columnIndex;

      [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
      [DebuggerNonUserCode]
      public int rowIndex => this._rowIndex;
    }

    /// <summary>
    /// Mirrors Select field for field; only the type, and through it Tag 1, tells the two cases
    /// apart.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(DatasetSelectionMode.UnselectDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Unselect : DatasetSelectionMode
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _columnIndex;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _rowIndex;

      [DebuggerNonUserCode]
      [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSelectionMode))]
      internal Unselect(int _columnIndex, int _rowIndex)
      {
        this._columnIndex = _columnIndex;
        this._rowIndex = _rowIndex;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public int columnIndex => this._columnIndex;

      [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
      [DebuggerNonUserCode]
      public int rowIndex => this._rowIndex;
    }

    /// <summary>
    /// Target of the DebuggerTypeProxy on Select, built with the value being inspected.
    /// </summary>
    [SpecialName]
    internal sealed class SelectDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal DatasetSelectionMode.Select selectValue;

      [DebuggerNonUserCode]
      [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSelectionMode))]
      public SelectDebugView(DatasetSelectionMode.Select coreCase)
      {
        this.selectValue = coreCase;
      }
    }

    /// <summary>
    /// Target of the DebuggerTypeProxy on Unselect, built with the value being inspected.
    /// </summary>
    [SpecialName]
    internal sealed class UnselectDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal DatasetSelectionMode.Unselect unselectValue;

      [DebuggerNonUserCode]
      [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSelectionMode))]
      public UnselectDebugView(DatasetSelectionMode.Unselect coreCase)
      {
        this.unselectValue = coreCase;
      }
    }
  }
}
