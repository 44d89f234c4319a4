/*
 * An immutable record of one line of a field profile: a cell value, its count, whether it is
 * selected, and the total count. Equality and hashing are structural over all four fields.
 * Ordering is handed to ProfileFunctions in the FieldProfiling namespace. The object and comparer
 * overloads forward to the typed members or to the same helpers.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Morph.FSContracts;
using al = Microsoft.FSharp.Core.Operators;
using bc = Microsoft.FSharp.Core.PrintfModule;
using dd = Microsoft.FSharp.Core.ExtraTopLevelOperators;
namespace Morph.DataServices.Profiling
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class ProfileLine : 
    IEquatable<ProfileLine>, 
    IStructuralEquatable, 
    IComparable<ProfileLine>, 
    IComparable, 
    IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal Cell value;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int count;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal bool isSelected;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int totalCount;
    /// <summary>
    /// DynamicDependency keeps the fields and properties from being trimmed; the %A formatting in
    /// ToString reads them by reflection.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ProfileLine))]
    public ProfileLine(Cell value, int count, bool isSelected, int totalCount) : base()
    {
      this.value = value;
      this.count = count;
      this.isSelected = isSelected;
      this.totalCount = totalCount;
    }
    
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public Cell Value
    {
      [DebuggerNonUserCode]
      get
      {
        return value;
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int Count
    {
      [DebuggerNonUserCode]
      get
      {
        return count;
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public bool IsSelected
    {
      [DebuggerNonUserCode]
      get
      {
        return isSelected;
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public int TotalCount
    {
      [DebuggerNonUserCode]
      get
      {
        return totalCount;
      }
    }

    /// <summary>
    /// %A prints the record in F# structured form, listing each field by name.
    /// </summary>
    public override string ToString() => 
        dd.PrintFormatToString<FSharpFunc<ProfileLine, string>>(
        new PrintfFormat<FSharpFunc<ProfileLine, string>, Unit, string, string, ProfileLine>("%A"))
        .Invoke(this);
    
    public int CompareTo(ProfileLine obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          return FieldProfiling.ProfileFunctions.CompareProfileLines(this, obj, null);
        }
        // A non-null line sorts after null.
        return 1;
      }
      if (obj != null)
      {
        return -1;
      }
      return 0;
    }
    
    /// <summary>
    /// Casting throws InvalidCastException for an object of another type; null casts to null and
    /// then compares as smaller than this line.
    /// </summary>
    public int CompareTo(object obj) => 
        CompareTo((ProfileLine)obj);
    
    public int CompareTo(object obj, IComparer comp)
    {
      ProfileLine obj2 = (ProfileLine)obj;
      if (this != null)
      {
        // Both the untyped and the cast argument are passed on, together with comp.
        return FieldProfiling.ProfileFunctions.CompareProfileLinesWith(comp, this, obj, obj2, null);
      }
      if ((ProfileLine)obj != null)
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
        // Fields are folded from last to first. Each step adds the constant -1640531527 plus the
        // previous hash shifted left by 6 and right by 2. Starting from 0, a totalCount of 5 gives
        // -1640531522 after the first step.
        num = -1640531527 + (totalCount + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((isSelected ? 1 : 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (count + ((num << 6) + (num >> 2)));
        // The cell's hash uses comp, so it agrees with Equals(object, comp) when the same comparer
        // is given.
        return -1640531527 + (value.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      }
      return 0;
    }
    
    public sealed override int GetHashCode()
    {
      // Uses F#'s generic equality comparer, which keeps this hash in line with structural
      // equality.
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    
    public bool Equals(ProfileLine obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          Cell value = this.value;
          Cell value2 = obj.value;
          // Fields are compared in the order value, count, isSelected, totalCount, stopping at the
          // first difference; only the cell comparison uses comp.
          if (value.Equals(value2, comp))
          {
            if (count == obj.count)
            {
              if (isSelected == obj.isSelected)
              {
                return totalCount == obj.totalCount;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return !(obj != null);
    }
    
    public bool Equals(object obj, IEqualityComparer comp)
    {
      ProfileLine _this = this;
      ProfileLine profileLine = obj as ProfileLine;
      // Returns false for null or for any object that is not a ProfileLine.
      if (profileLine != null)
      {
        return _this.Equals(profileLine, comp);
      }
      return false;
    }
    
    public bool Equals(ProfileLine obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // Unlike the comparer overload, this one compares the cells with their own Equals.
          if (value.Equals(obj.value))
          {
            if (count == obj.count)
            {
              if (isSelected == obj.isSelected)
              {
                return totalCount == obj.totalCount;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return !(obj != null);
    }
    
    public sealed override bool Equals(object obj)
    {
      ProfileLine profileLine = obj as ProfileLine;
      if (profileLine != null)
      {
        return Equals(profileLine);
      }
      return false;
    }
  }
}
