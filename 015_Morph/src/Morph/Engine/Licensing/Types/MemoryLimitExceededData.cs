/*
 * Pairs a decimal PhysicalMemory with an int MemoryLimit in an immutable record that supports
 * value equality, ordering and hashing. Ordering compares PhysicalMemory first and uses
 * MemoryLimit only to break a tie. Equality requires both fields to match, and hashing folds both
 * fields in with the same mixing step the license result type uses.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types;

[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class MemoryLimitExceededData : IEquatable<MemoryLimitExceededData>, IStructuralEquatable, IComparable<MemoryLimitExceededData>, IComparable, IStructuralComparable
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal decimal PhysicalMemoryValue;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal int MemoryLimitValue;

  [CompilationMapping(SourceConstructFlags.Field, 0)]
  public decimal PhysicalMemory
  {
    [DebuggerNonUserCode]
    get
    {
      return PhysicalMemoryValue;
    }
  }

  [CompilationMapping(SourceConstructFlags.Field, 1)]
  public int MemoryLimit
  {
    [DebuggerNonUserCode]
    get
    {
      return MemoryLimitValue;
    }
  }

  public override string ToString()
  {
    PrintfFormat<FSharpFunc<MemoryLimitExceededData, string>, Unit, string, string, MemoryLimitExceededData> format = new PrintfFormat<FSharpFunc<MemoryLimitExceededData, string>, Unit, string, string, MemoryLimitExceededData>(StringLookup.LookupString(-1667707898));
    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MemoryLimitExceededData, string>>(format).Invoke(this);
  }

  /// <summary>
  /// Null sorts before any instance. (16, 1) against (8, 99) returns a positive value from the
  /// decimal step alone, while (8, 4) against (8, 6) ties there and returns -1 from the limits.
  /// </summary>
  public int CompareTo(MemoryLimitExceededData obj)
  {
    if (this != null)
    {
      if (obj != null)
      {
        int num = decimal.Compare(PhysicalMemoryValue, obj.PhysicalMemoryValue);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        int num2 = MemoryLimitValue;
        int num3 = obj.MemoryLimitValue;
        return (num2 > num3) ? 1 : ((num2 < num3) ? (-1) : 0);
      }
      return 1;
    }
    if (obj != null)
    {
      return -1;
    }
    return 0;
  }

  public int CompareTo(object obj)
  {
    // Casts without a type check. A null argument becomes a null record and compares as 1, while
    // an object of another type throws InvalidCastException.
    return CompareTo((MemoryLimitExceededData)obj);
  }

  /// <summary>
  /// The comparer is never consulted, so the result always equals
  /// CompareTo(MemoryLimitExceededData).
  /// </summary>
  public int CompareTo(object obj, IComparer comp)
  {
    MemoryLimitExceededData memoryLimitExceededData = (MemoryLimitExceededData)obj;
    if (this != null)
    {
      if ((MemoryLimitExceededData)obj != null)
      {
        int num = decimal.Compare(PhysicalMemoryValue, memoryLimitExceededData.PhysicalMemoryValue);
        if (num < 0)
        {
          return num;
        }
        if (num > 0)
        {
          return num;
        }
        int num2 = MemoryLimitValue;
        int num3 = memoryLimitExceededData.MemoryLimitValue;
        return (num2 > num3) ? 1 : ((num2 < num3) ? (-1) : 0);
      }
      return 1;
    }
    if ((MemoryLimitExceededData)obj != null)
    {
      return -1;
    }
    return 0;
  }

  public int GetHashCode(IEqualityComparer comp)
  {
    if (this != null)
    {
      int num = 0;
      // MemoryLimit is folded in first. Starting from 0 the shifts add nothing, so a MemoryLimit
      // of 5 gives -1640531527 + 5. PhysicalMemory's hash, computed with comp, is then mixed into
      // that value.
      num = -1640531527 + (MemoryLimitValue + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, PhysicalMemoryValue) + ((num << 6) + (num >> 2)));
      return num;
    }
    return 0;
  }

  public override sealed int GetHashCode()
  {
    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
  }

  /// <summary>
  /// comp is ignored. Decimal == compares numeric value, so 1.0m and 1.00m count as equal.
  /// </summary>
  public bool Equals(MemoryLimitExceededData obj, IEqualityComparer comp)
  {
    if (this == null)
    {
      return obj == null;
    }
    if (obj != null)
    {
      if (PhysicalMemoryValue == obj.PhysicalMemoryValue)
      {
        return MemoryLimitValue == obj.MemoryLimitValue;
      }
      return false;
    }
    return false;
  }

  public bool Equals(object obj, IEqualityComparer comp)
  {
    // Any object that is not a MemoryLimitExceededData, null included, is unequal.
    if (!(obj is MemoryLimitExceededData obj2))
    {
      return false;
    }
    return Equals(obj2, comp);
  }

  public bool Equals(MemoryLimitExceededData obj)
  {
    if (this == null)
    {
      return obj == null;
    }
    if (obj != null)
    {
      if (PhysicalMemoryValue == obj.PhysicalMemoryValue)
      {
        return MemoryLimitValue == obj.MemoryLimitValue;
      }
      return false;
    }
    return false;
  }

  public override sealed bool Equals(object obj)
  {
    if (!(obj is MemoryLimitExceededData obj2))
    {
      return false;
    }
    return Equals(obj2);
  }

  /// <summary>
  /// This constructor is the only place the fields are set, since the properties have no setters.
  /// </summary>
  public MemoryLimitExceededData(decimal physicalMemory, int memoryLimit)
  {
    PhysicalMemoryValue = physicalMemory;
    MemoryLimitValue = memoryLimit;
  }
}
