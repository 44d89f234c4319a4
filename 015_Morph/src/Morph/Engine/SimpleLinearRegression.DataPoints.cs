/*
 * Defines the values that simple linear regression works with: a grouping mode (no grouping, or a
 * regression grouped by an array of fields), the data-point cases Defined, Undefined and Skipped,
 * the regression-column cases, and an (X, Y, I) record for a defined point. Each union type
 * follows the F# discriminated-union shape. It has an abstract base with an internal constructor
 * and one nested subclass per case. Static factories build the cases, and Is* and Tag members test
 * the runtime subclass. Values print through the F# %+A formatter. GroupingMode and
 * DefinedDataPoint compare by content, and DefinedDataPoint also orders by X, then Y, then I.
 */
namespace Morph.Engine
{
  using Microsoft.FSharp.Core;
  using Morph.FSContracts;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using DefinedDataPoint = SimpleLinearRegression.DefinedDataPoint;

  public static partial class SimpleLinearRegression
  {
    /// <summary>
    /// A union of two cases, told apart only by runtime type: tag 0 is NoGrouping and tag 1 is
    /// GroupedRegression.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), CompilationMapping(SourceConstructFlags.SumType), DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class GroupingMode : IEquatable<SimpleLinearRegression.GroupingMode>, IStructuralEquatable
    {
      /// <summary>
      /// The constructor is internal, so only the nested case classes in this assembly can derive
      /// from the base.
      /// </summary>
      [DebuggerNonUserCode]
      internal GroupingMode()
      {
      }

      /// <summary>
      /// Always returns the one shared instance created in _unique_NoGrouping, so callers never
      /// allocate a new NoGrouping.
      /// </summary>
      [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static SimpleLinearRegression.GroupingMode NoGrouping
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return SimpleLinearRegression.GroupingMode._unique_NoGrouping;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsNoGrouping
      {
        [DebuggerNonUserCode]
        get
        {
          // This checks the type rather than the reference, so any _NoGrouping instance answers
          // true.
          return (this) is SimpleLinearRegression.GroupingMode._NoGrouping;
        }
      }
      
      /// <summary>
      /// The array is stored as given, without a copy, so changing its elements later changes this
      /// mode's equality and hash.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static SimpleLinearRegression.GroupingMode NewGroupedRegression(Field[] _groupFields)
      {
        return new SimpleLinearRegression.GroupingMode.GroupedRegression(_groupFields);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsGroupedRegression
      {
        [DebuggerNonUserCode]
        get
        {
          return (this) is SimpleLinearRegression.GroupingMode.GroupedRegression;
        }
      }

      [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          // Any instance that is not GroupedRegression reports tag 0, which matches the two
          // CompilationMapping case numbers.
          return ((this) is SimpleLinearRegression.GroupingMode.GroupedRegression) ? 1 : 0;
        }
      }

      [DebuggerNonUserCode, SpecialName]
      internal object __DebugDisplay()
      {
        // The DebuggerDisplay attribute calls this method. The %+A format prints the case name and
        // its field values, and nq drops the surrounding quotes in the debugger.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SimpleLinearRegression.GroupingMode, string>>(new PrintfFormat<FSharpFunc<SimpleLinearRegression.GroupingMode, string>, Unit, string, string, string>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Mixes the case tag into the hash of the field array. For example, a grouped mode with
      /// field hash h gives -1640531527 + (h + ((1 &lt;&lt; 6) + (1 &gt;&gt; 2))) = -1640531527 + h
      /// + 64. The array hash goes through comp, so it covers the elements rather than the array
      /// reference.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          SimpleLinearRegression.GroupingMode.GroupedRegression group;
          if ((this) is SimpleLinearRegression.GroupingMode.GroupedRegression)
          {
            group = (SimpleLinearRegression.GroupingMode.GroupedRegression) this;
            num = 1;
            return (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field[]>(comp, group._groupFields) + ((num << 6) + (num >> 2))));
          }
          // Only non-grouped values reach this line, so every NoGrouping hashes to 0. That agrees
          // with Equals, which treats all NoGrouping values as equal.
          return ((!((this) is SimpleLinearRegression.GroupingMode.GroupedRegression)) ? 0 : 1);
        }
        return 0;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SimpleLinearRegression.GroupingMode, string>>(new PrintfFormat<FSharpFunc<SimpleLinearRegression.GroupingMode, string>, Unit, string, string, SimpleLinearRegression.GroupingMode>("%+A")).Invoke(this);
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Compares the case tags first; different cases are never equal. Two NoGrouping values are
      /// equal with no further check. Two GroupedRegression values are equal when their arrays
      /// match element by element under comp.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          SimpleLinearRegression.GroupingMode mode = obj as SimpleLinearRegression.GroupingMode;
          if (mode != null)
          {
            int num = (((this is SimpleLinearRegression.GroupingMode.GroupedRegression)) ? 1 : 0);
            int num2 = (((mode is SimpleLinearRegression.GroupingMode.GroupedRegression)) ? 1 : 0);
            if (num == num2)
            {
              if ((this) is SimpleLinearRegression.GroupingMode.GroupedRegression)
              {
                SimpleLinearRegression.GroupingMode.GroupedRegression grouping = (SimpleLinearRegression.GroupingMode.GroupedRegression) this;
                SimpleLinearRegression.GroupingMode.GroupedRegression regression2 = (SimpleLinearRegression.GroupingMode.GroupedRegression) mode;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field[]>(comp, grouping._groupFields, regression2._groupFields);
              }
              return true;
            }
            return false;
          }
          return false;
        }
        return (obj == null);
      }

      public bool Equals(SimpleLinearRegression.GroupingMode obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int num = (this is SimpleLinearRegression.GroupingMode.GroupedRegression) ? 1 : 0;
            int num2 = (obj is SimpleLinearRegression.GroupingMode.GroupedRegression) ? 1 : 0;
            if (num == num2)
            {
              if (this is SimpleLinearRegression.GroupingMode.GroupedRegression)
              {
                SimpleLinearRegression.GroupingMode.GroupedRegression grouping = (SimpleLinearRegression.GroupingMode.GroupedRegression) this;
                SimpleLinearRegression.GroupingMode.GroupedRegression regression2 = (SimpleLinearRegression.GroupingMode.GroupedRegression) obj;
                // The typed IEquatable path uses F# equivalence-relation equality on the arrays
                // instead of a supplied comparer. As on the other path, two distinct arrays with
                // equal elements make the modes equal.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field[]>(grouping._groupFields, regression2._groupFields);
              }
              return true;
            }
            return false;
          }
          return false;
        }
        return (obj == null);
      }

      /// <summary>
      /// Null or an object of another type gives false; otherwise the call goes to the typed
      /// Equals.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        SimpleLinearRegression.GroupingMode mode = obj as SimpleLinearRegression.GroupingMode;
        if (mode != null)
        {
          return this.Equals(mode);
        }
        return false;
      }

      /// <summary>
      /// Holds the fields that divide the data into separate regressions. The class is public and
      /// not sealed.
      /// </summary>
      [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class GroupedRegression : SimpleLinearRegression.GroupingMode
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Field[] _groupFields;

        [DebuggerNonUserCode]
        internal GroupedRegression(Field[] _groupFields)
        {
          this._groupFields = _groupFields;
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 0), DebuggerNonUserCode]
        public Field[] groupFields
        {
          [DebuggerNonUserCode]
          get
          {
            return this._groupFields;
          }
        }
      }
      
      [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal sealed class _NoGrouping : SimpleLinearRegression.GroupingMode
      {
        [DebuggerNonUserCode]
        internal _NoGrouping()
        {
        }
      }
      
      /// <summary>
      /// The singleton is built once, when the type is initialised, and NoGrouping hands it out.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly SimpleLinearRegression.GroupingMode _unique_NoGrouping = new SimpleLinearRegression.GroupingMode._NoGrouping();
    }

    public abstract partial class DataPoint : IEquatable<SimpleLinearRegression.DataPoint>, IStructuralEquatable, IComparable<SimpleLinearRegression.DataPoint>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Case 0 of DataPoint wraps a full DefinedDataPoint record.
      /// </summary>
      [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Defined : SimpleLinearRegression.DataPoint
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly DefinedDataPoint item;

        [DebuggerNonUserCode]
        internal Defined(DefinedDataPoint item)
        {
          this.item = item;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 0), DebuggerNonUserCode]
        public DefinedDataPoint Item
        {
          [DebuggerNonUserCode]
          get
          {
            return this.item;
          }
        }
      }
      
      /// <summary>
      /// Case 1 of DataPoint wraps an UndefinedDataPoint, exposed through Item.
      /// </summary>
      [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Undefined : SimpleLinearRegression.DataPoint
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly UndefinedDataPoint item;
        
        [DebuggerNonUserCode]
        internal Undefined(UndefinedDataPoint item)
        {
          this.item = item;
        }

        [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public UndefinedDataPoint Item
        {
          [DebuggerNonUserCode]
          get
          {
            return this.item;
          }
        }
      }
      
      /// <summary>
      /// Case 2 of DataPoint keeps only an int position and no x or y values.
      /// </summary>
      [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Skipped : SimpleLinearRegression.DataPoint
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _index;
        
        [DebuggerNonUserCode]
        internal Skipped(int _index)
        {
          this._index = _index;
        }

        [CompilationMapping(SourceConstructFlags.Field, 2, 0), DebuggerNonUserCode]
        public int index
        {
          [DebuggerNonUserCode]
          get
          {
            return this._index;
          }
        }
      }
    }

    [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), CompilationMapping(SourceConstructFlags.SumType), DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract partial class RegressionColumn : IEquatable<SimpleLinearRegression.RegressionColumn>, IStructuralEquatable
    {
      [DebuggerNonUserCode]
      internal RegressionColumn()
      {
      }

      /// <summary>
      /// Case 0 of RegressionColumn pairs a string with a ColumnBase. The factory passes both
      /// straight to the case constructor.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static SimpleLinearRegression.RegressionColumn NewTrendColumn(string item1, ColumnBase item2)
      {
        return new SimpleLinearRegression.RegressionColumn.TrendColumn(item1, item2);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsTrendColumn
      {
        [DebuggerNonUserCode]
        get
        {
          return (this) is SimpleLinearRegression.RegressionColumn.TrendColumn;
        }
      }
      
      /// <summary>
      /// Case 1 of RegressionColumn carries a single ColumnBase.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static SimpleLinearRegression.RegressionColumn NewExtrapolatedColumn(ColumnBase item)
      {
        return new SimpleLinearRegression.RegressionColumn.ExtrapolatedColumn(item);
      }

      [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsExtrapolatedColumn
      {
        [DebuggerNonUserCode]
        get
        {
          return (this) is SimpleLinearRegression.RegressionColumn.ExtrapolatedColumn;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          // Anything that is not ExtrapolatedColumn reports 0, the TrendColumn tag.
          return ((this) is SimpleLinearRegression.RegressionColumn.ExtrapolatedColumn) ? 1 : 0;
        }
      }
            
      [DebuggerNonUserCode, SpecialName]
      internal object __DebugDisplay()
      {
        // Formats the column the same way as ToString, for the debugger view named in
        // DebuggerDisplay.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SimpleLinearRegression.RegressionColumn, string>>(new PrintfFormat<FSharpFunc<SimpleLinearRegression.RegressionColumn, string>, Unit, string, string, string>("%+A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SimpleLinearRegression.RegressionColumn, string>>(new PrintfFormat<FSharpFunc<SimpleLinearRegression.RegressionColumn, string>, Unit, string, string, SimpleLinearRegression.RegressionColumn>("%+A")).Invoke(this);
      }
    }
    /// <summary>
    /// An immutable-looking record of an X and Y decimal pair plus an int I. Equality, hashing and
    /// ordering all use all three fields.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DefinedDataPoint : IEquatable<SimpleLinearRegression.DefinedDataPoint>, IStructuralEquatable, IComparable<SimpleLinearRegression.DefinedDataPoint>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal decimal _x;
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal decimal _y;
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _i;
      
      /// <summary>
      /// The arguments map to the fields in record order: x is field 0, y is field 1 and i is field
      /// 2.
      /// </summary>
      public DefinedDataPoint(decimal x, decimal y, int i)
      {
        this._x = x;
        this._y = y;
        this._i = i;
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int I
      {
        get
        {
          return this._i;
        }
      }
      
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public decimal X
      {
        get
        {
          return this._x;
        }
      }
      
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public decimal Y
      {
        get
        {
          return this._y;
        }
      }
            
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DefinedDataPoint, string>>(new PrintfFormat<FSharpFunc<DefinedDataPoint, string>, Unit, string, string, DefinedDataPoint>("%+A")).Invoke(this);
      }
           
      /// <summary>
      /// Orders points lexicographically: by X, then by Y, then by I.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast runs before any check, so an object of another type throws
        // InvalidCastException. A null passes the cast and is handled below.
        DefinedDataPoint point = (DefinedDataPoint) obj;
        if (this != null)
        {
          if ((DefinedDataPoint) obj != null)
          {
            int num = decimal.Compare(this._x, point._x);
            if (num < 0)
            {
              return num;
            }
            else if (num > 0)
            {
              return num;
            }
            else
            {
              int num2 = decimal.Compare(this._y, point._y);
              if (num2 < 0)
              {
                return num2;
              }
              else if (num2 > 0)
              {
                return num2;
              }
              else
              {
                // This line is reached only when X and Y tie. For example, (2, 2, 4) against (2,
                // 2, 7) gives -1.
                int num3 = this._i;
                int num4 = point._i;
                if (num3 < num4)
                {
                  return -1;
                }
                else if (num3 > num4)
                {
                  return 1;
                }
                else
                {
                  return 0;
                }
              }
            }
          }
          else
          {
            // A non-null point sorts after null.
            return 1;
          }
        }
        else if ((DefinedDataPoint) obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
      
      /// <summary>
      /// Casts before comparing, so a non-DefinedDataPoint argument throws instead of returning a
      /// value.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((DefinedDataPoint)obj);
      }

      public int CompareTo(DefinedDataPoint obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int num = decimal.Compare(this._x, obj._x);
            if (num < 0)
            {
              return num;
            }
            else if (num > 0)
            {
              return num;
            }
            else
            {
              int num2 = decimal.Compare(this._y, obj._y);
              if (num2 < 0)
              {
                return num2;
              }
              else if (num2 > 0)
              {
                return num2;
              }
              else
              {
                int num3 = this._i;
                int num4 = obj._i;
                if (num3 < num4)
                {
                  return -1;
                }
                else if (num3 > num4)
                {
                  return 1;
                }
                else
                {
                  return 0;
                }
              }
            }
          }
          else
          {
            return 1;
          }
        }
        else if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
             
      /// <summary>
      /// Folds the fields in the order I, Y, X. Each step adds the fixed constant, the next field's
      /// hash and (num &lt;&lt; 6) + (num &gt;&gt; 2) of the running value. The int arithmetic
      /// relies on wrapping when it overflows.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          // With num starting at 0, the shift terms vanish. For example, I = 3 gives num =
          // -1640531527 + 3 = -1640531524 before Y is mixed in.
          num = -1640531527 + (this._i + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._y) + ((num << 6) + (num >> 2)));
          return (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._x) + ((num << 6) + (num >> 2))));
        }
        return 0;
      }
      
      /// <summary>
      /// Uses F# generic equality hashing, so equal records hash alike across separate instances.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// Decimals are compared with ==, which tests numeric value, so 1.0 and 1.00 count as equal.
      /// Any object that is not a DefinedDataPoint is unequal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          DefinedDataPoint obj2 = obj as DefinedDataPoint;
          if (obj2 != null)
          {
            if (this._x == obj2._x)
            {
              if (this._y == obj2._y)
              {
                return (this._i == obj2._i);
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return (obj == null);
      }
      
      /// <summary>
      /// Null or any other type gives false; otherwise the check is the same three-field comparison
      /// as the typed Equals.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        DefinedDataPoint obj2 = obj as DefinedDataPoint;
        if (obj2 != null)
        {
          return this.Equals(obj2);
        }
        return false;
      }
      
      public bool Equals(DefinedDataPoint obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (this._x == obj._x)
            {
              if (this._y == obj._y)
              {
                return (this._i == obj._i);
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return (obj == null);
      }
    }
  }
}
