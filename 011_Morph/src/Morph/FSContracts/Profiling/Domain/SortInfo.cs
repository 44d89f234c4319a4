/*
 * Holds a sort key made of a field index and a sort order, with F#-style structural equality,
 * hashing and ordering over both. Ordering compares field index first and uses the sort order only
 * to break ties, and a null instance sorts before any non-null one. Equality compares the same two
 * fields, and the hash code combines them, so values that compare equal on both fields can be used
 * as dictionary keys.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Morph.FSContracts.Profiling.Domain
{
  [Serializable]
  public sealed class SortInfo : IEquatable<SortInfo>, IStructuralEquatable, System.IComparable<SortInfo>, System.IComparable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int fieldIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal SortOrder sortOrder;
    public SortInfo(int fieldIndex, SortOrder sortOrder)
    {
      this.fieldIndex = fieldIndex;
      this.sortOrder = sortOrder;
    }
    public int FieldIndex
    {
      [DebuggerNonUserCode]
      get
      {
        return fieldIndex;
      }
    }
    public SortOrder SortOrder
    {
      [DebuggerNonUserCode]
      get
      {
        return sortOrder;
      }
    }
    public override string ToString()
    {
      // Formats the instance with F#'s "%A" structured printing.
      return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SortInfo, string>, Unit, string, string, SortInfo>("%A")).Invoke(this);
    }
    public int CompareTo(SortInfo obj)
    {
      SortInfo obj1 = this;
      if (obj1 != null)
      {
        if (obj != null)
        {
          var comparer = LanguagePrimitives.GenericComparer;
          // Field index decides the order; e.g. (1, x) sorts before (2, y) whatever the sort
          // orders are.
          var _cmp = (Comparer<int>.Default.Compare(fieldIndex, obj.fieldIndex));
          if (_cmp == 0)
          {
            comparer = LanguagePrimitives.GenericComparer;
            // On equal field indices the sort order breaks the tie, compared with F#'s generic
            // comparer.
            return sortOrder.CompareTo(obj.sortOrder, comparer);
          }
          else
          {
            return _cmp < 0 ? _cmp : _cmp;
          }
        }
        else
        {
          return 1;
        }
      }
      else
      {
        return obj != null ? -1 : 0;
      }
    }
    public int CompareTo(object obj)
    {
      // The cast throws for an argument that is not a SortInfo, while null is passed on and sorts
      // below this instance.
      return CompareTo((SortInfo)obj);
    }
    /// <summary>
    /// Same ordering as the typed overload, but the supplied comparer is handed to the sort-order
    /// comparison.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      SortInfo objTemp = (SortInfo)(obj);
      SortInfo objTemp1 = this;
      if (objTemp1 != null)
      {
        if ((SortInfo)obj != null)
        {
          var _cmp = Comparer<int>.Default.Compare(fieldIndex, objTemp.fieldIndex);
          if (_cmp == 0)
          {
            object arg00 = sortOrder;
            object obj00 = objTemp.sortOrder;
            return ((SortOrder)arg00).CompareTo((SortOrder)obj00, comp);
          }
          else
          {
            return _cmp < 0 ? _cmp : _cmp;
          }
        }
        else
        {
          return 1;
        }
      }
      else
      {
        return (SortInfo)obj != null ? -1 : 0;
      }
    }
    public int GetHashCode(IEqualityComparer comp)
    {
      SortInfo obj = this;
      if (obj != null)
      {
        int hash = 0;
        // Mixes the sort-order hash first, then the field index, each step adding the constant
        // -1640531527 to the running hash shifted left 6 and right 2.
        hash = -1640531527 + (sortOrder.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (fieldIndex + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      else
      {
        return 0;
      }
    }
    public sealed override int GetHashCode()
    {
      // Uses F#'s generic equality comparer so the plain hash agrees with the structural overload.
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    public bool Equals(SortInfo obj, IEqualityComparer comp)
    {
      SortInfo objTemp1 = this;
      if (objTemp1 != null)
      {
        if (obj != null)
        {
          if (fieldIndex == obj.fieldIndex)
          {
            SortOrder origObj = sortOrder;
            SortOrder obj00 = obj.sortOrder;
            return origObj.Equals(obj00, comp);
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
      var objTemp = this;
      // An argument that is not a SortInfo becomes null here, so the result is false.
      return objTemp.Equals(obj as SortInfo, comp);
    }
    public bool Equals(SortInfo obj)
    {
      SortInfo obj1 = this;
      if (obj1 != null)
      {
        if (obj != null)
        {
          if (fieldIndex == obj.fieldIndex)
          {
            return sortOrder.Equals(obj.sortOrder);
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
        // Two null references count as equal, while null against a non-null instance does not.
        return !(obj != null);
      }
    }
    public sealed override bool Equals(object obj)
    {
      return Equals(obj as SortInfo);
    }
  }
}
