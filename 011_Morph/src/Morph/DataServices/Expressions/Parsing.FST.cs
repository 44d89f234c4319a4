/*
 * Defines two immutable record types with structural equality, ordering and hashing.
 * FormulaFieldInfo holds a field's name, index and optional constant cell value. FormulaLocation
 * holds a start and end position. Fields are ordered by ordinal name, then index, then constant
 * value. Locations are ordered by start, then end. Hashes mix the same fields in reverse order.
 * FormulaLocationModule exposes a default empty location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.DataServices.Expressions
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class FormulaFieldInfo : IEquatable<FormulaFieldInfo>, IStructuralEquatable, IComparable<FormulaFieldInfo>, IComparable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string fieldName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int fieldIndex;

    /// <summary>
    /// An F# option. None is null at runtime, and F# comparison and equality handle that case.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<Morph.FSContracts.Cell> constantValue;

    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FormulaFieldInfo))]
    public FormulaFieldInfo(string name, int fieldIndex, FSharpOption<Morph.FSContracts.Cell> constantValue)
    {
      this.fieldName = name;
      this.fieldIndex = fieldIndex;
      this.constantValue = constantValue;
    }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public string Name => this.fieldName;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int FieldIndex => this.fieldIndex;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public FSharpOption<Morph.FSContracts.Cell> ConstantValue => this.constantValue;

    public override string ToString()
    {
      // Uses the same format key as FormulaMetaInfo and FormulaLocation.
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FormulaFieldInfo, string>, Unit, string, string, FormulaFieldInfo>(FormatStringSource.GetString(-1288353767))).Invoke(this);
    }

    public int CompareTo(FormulaFieldInfo obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // Ordinal comparison uses UTF-16 code units, not culture rules. For example, "B" sorts
          // before "a" because 0x42 is less than 0x61.
          var num = string.CompareOrdinal(this.fieldName, obj.fieldName);
          if (num != 0)
          {
            return num;
          }
          var index = this.fieldIndex;
          var index2 = obj.fieldIndex;
          // An explicit three-way test is used instead of subtraction, so extreme indexes such as
          // int.MinValue cannot overflow the result.
          var num3 = index > index2 ? 1 : (index < index2 ? -1 : 0);
          if (num3 != 0)
          {
            return num3;
          }
          // The last tie-breaker is the constant value, using F# generic comparison. Under it None
          // sorts before any Some value.
          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, this.ConstantValue, obj.ConstantValue);
        }
        // A non-null instance sorts after a null argument.
        return 1;
      }
      else
      {
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }
    }

    public int CompareTo(object obj)
    {
      return this.CompareTo((FormulaFieldInfo)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // Same order as the typed overload, except the caller's comparer is used for the constant
      // value. A non-FormulaFieldInfo argument throws InvalidCastException.
      FormulaFieldInfo formulaFieldInfo = (FormulaFieldInfo)obj;
      if (this != null)
      {
        if ((FormulaFieldInfo)obj != null)
        {
          var num = string.CompareOrdinal(this.fieldName, formulaFieldInfo.fieldName);
          if (num != 0)
          {
            return num;
          }
          var index = this.fieldIndex;
          var index2 = formulaFieldInfo.fieldIndex;
          var num3 = index > index2 ? 1 : (index < index2 ? -1 : 0);
          if (num3 != 0)
          {
            return num3;
          }
          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, this.ConstantValue, formulaFieldInfo.ConstantValue);
        }
        return 1;
      }
      else
      {
        if ((FormulaFieldInfo)obj != null)
        {
          return -1;
        }
        return 0;
      }
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        // Starting from num 0, each step adds a field's hash to num shifted left by 6 plus num
        // shifted right by 2, then adds the fixed constant. Arithmetic wraps silently in C#'s
        // default unchecked context. The first step therefore yields the constant plus the
        // ConstantValue hash.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Morph.FSContracts.Cell>>(comp, this.ConstantValue) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.fieldIndex + ((num << 6) + (num >> 2)));
        // A null name contributes 0, so a null name hashes without throwing.
        num = -1640531527 + ((this.fieldName == null ? 0 : this.fieldName.GetHashCode()) + ((num << 6) + (num >> 2)));
        return num;
      }
      else
      {
        return 0;
      }
    }

    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(FormulaFieldInfo obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // string.Equals compares ordinally, matching the ordinal order used by CompareTo.
          if (string.Equals(this.fieldName, obj.fieldName))
          {
            if (this.fieldIndex == obj.fieldIndex)
            {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.ConstantValue, obj.ConstantValue);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return !(obj != null);
      }
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      // Null or a different type returns false instead of throwing.
      FormulaFieldInfo formulaFieldInfo = obj as FormulaFieldInfo;
      if (formulaFieldInfo != null)
      {
        FormulaFieldInfo other = formulaFieldInfo;
        return this.Equals(other, comp);
      }
      else
      {
        return false;
      }
    }

    public bool Equals(FormulaFieldInfo obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          if (string.Equals(this.fieldName, obj.fieldName))
          {
            if (this.fieldIndex == obj.fieldIndex)
            {
              // Uses F#'s ER equality, which treats a floating-point NaN as equal to itself. The
              // comparer-based overload follows whatever the supplied comparer does.
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.ConstantValue, obj.ConstantValue);
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return !(obj != null);
      }
    }

    public sealed override bool Equals(object obj)
    {
      FormulaFieldInfo formulaFieldInfo = obj as FormulaFieldInfo;
      if (formulaFieldInfo != null)
      {
        FormulaFieldInfo other = formulaFieldInfo;
        return this.Equals(other);
      }
      else
      {
        return false;
      }
    }
  }

  /// <summary>
  /// The record is a pair of integer positions with no check that start is at most end.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class FormulaLocation : IEquatable<FormulaLocation>, IStructuralEquatable, IComparable<FormulaLocation>, IComparable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int startPosition;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int endPosition;

    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FormulaLocation))]
    public FormulaLocation(int startPosition, int endPosition)
    {
      this.startPosition = startPosition;
      this.endPosition = endPosition;
    }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int StartPosition => this.startPosition;
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int EndPosition => this.endPosition;

    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FormulaLocation, string>, Unit, string, string, FormulaLocation>(FormatStringSource.GetString(-1288353767))).Invoke(this);
    }

    public int CompareTo(FormulaLocation obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int num;
          var num2 = this.startPosition;
          var num3 = obj.startPosition;
          // Start decides first. For example, (2,9) sorts before (3,4) even though 9 > 4.
          num = num2 > num3 ? 1 : (num2 < num3 ? -1 : 0);
          if (num != 0)
          {
            return num;
          }
          num2 = this.endPosition;
          num3 = obj.endPosition;
          // End breaks ties only. For example, (2,5) sorts before (2,9).
          return num2 > num3 ? 1 : (num2 < num3 ? -1 : 0);
        }
        return 1;
      }
      else
      {
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }
    }

    public int CompareTo(object obj)
    {
      return this.CompareTo((FormulaLocation)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // Same order as the typed overload. The comparer goes unused because both fields are plain
      // ints.
      FormulaLocation formulaLocation = (FormulaLocation)obj;
      if (this != null)
      {
        if ((FormulaLocation)obj != null)
        {
          var num2 = this.startPosition;
          var num3 = formulaLocation.startPosition;
          var num = num2 > num3 ? 1 : (num2 < num3 ? -1 : 0);
          if (num != 0)
          {
            return num;
          }
          num2 = this.endPosition;
          num3 = formulaLocation.endPosition;
          return num2 > num3 ? 1 : (num2 < num3 ? -1 : 0);
        }
        return 1;
      }
      else
      {
        if ((FormulaLocation)obj != null)
        {
          return -1;
        }
        return 0;
      }
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        // The end position is mixed first and the start second. Because the shifts spread earlier
        // values, swapped pairs such as (1,2) and (2,1) usually hash differently.
        num = -1640531527 + (this.endPosition + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.startPosition + ((num << 6) + (num >> 2)));
        return num;
      }
      else
      {
        return 0;
      }
    }

    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(FormulaLocation obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          if (this.startPosition == obj.startPosition)
          {
            // Both positions must match. The comparer is not consulted.
            return this.endPosition == obj.endPosition;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return !(obj != null);
      }
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      FormulaLocation formulaLocation = obj as FormulaLocation;
      if (formulaLocation != null)
      {
        FormulaLocation other = formulaLocation;
        return this.Equals(other, comp);
      }
      else
      {
        return false;
      }
    }

    public bool Equals(FormulaLocation obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          if (this.startPosition == obj.startPosition)
          {
            return this.endPosition == obj.endPosition;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return !(obj != null);
      }
    }

    public sealed override bool Equals(object obj)
    {
      FormulaLocation formulaLocation = obj as FormulaLocation;
      if (formulaLocation != null)
      {
        FormulaLocation other = formulaLocation;
        return this.Equals(other);
      }
      else
      {
        return false;
      }
    }
  }
}

namespace Morph.DataServices.Expressions
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class FormulaLocationModule
  {
    [CompilationMapping(SourceConstructFlags.Value)]
    public static FormulaLocation empty => FormulaLocationDefaults.DefaultFormulaLocation;
  }
}
