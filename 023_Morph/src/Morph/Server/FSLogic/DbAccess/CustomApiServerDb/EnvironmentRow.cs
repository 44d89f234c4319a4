/*
 * Holds one row of environment configuration as a mutable F# record: a configuration XML string, a
 * last-updated timestamp and a row version string, each read and written through a property over
 * an internal field. It has both a full constructor and a parameterless one with setters, so code
 * that fills objects property by property can build it. Equality, hashing and ordering are
 * structural over all three fields, so two distinct instances with equal values are equal and hash
 * alike. Changing a property after an instance is used as a dictionary key or set member changes
 * its hash and can make it unfindable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.CustomApiServerDb
{
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  [global::System.Serializable]
  [global::Microsoft.FSharp.Core.CLIMutableAttribute]
  public sealed class EnvironmentRow : IEquatable<EnvironmentRow>, IStructuralEquatable, IComparable<EnvironmentRow>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// May hold null; the comparison, equality and hashing members below all accept a null here.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string configurationXml;

    /// <summary>
    /// Compared and tested for equality through DateTime.Compare and DateTime.Equals, which look
    /// only at ticks, so two values with the same ticks but a different Kind count as equal.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal System.DateTime lastUpdated;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string rowVersion;
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string ConfigurationXml
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.configurationXml;
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      set
      {
        this.configurationXml = value;
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public System.DateTime LastUpdated
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.lastUpdated;
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      set
      {
        this.lastUpdated = value;
      }
    }
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public string RowVersion
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.rowVersion;
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      set
      {
        this.rowVersion = value;
      }
    }


    [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(

  global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
  | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(EnvironmentRow))]
    public EnvironmentRow(string configurationXml, System.DateTime lastUpdated, string rowVersion)
    {
      this.configurationXml = configurationXml;
      this.lastUpdated = lastUpdated;
      this.rowVersion = rowVersion;
    }

    /// <summary>
    /// Leaves both strings null and LastUpdated at DateTime.MinValue until the setters run; the
    /// null-tolerant members below accept that state.
    /// </summary>
    public EnvironmentRow()
    {
    }

    #region Object Methods

    /// <summary>
    /// Formats with the F# %+A pattern, which prints the record with its field names and values.
    /// </summary>
    public override string ToString()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EnvironmentRow, string>>(
        new PrintfFormat<FSharpFunc<EnvironmentRow, string>, Unit, string, string, EnvironmentRow>("%+A")
      ).Invoke(this);
    }

    /// <summary>
    /// Orders by ConfigurationXml, then LastUpdated, then RowVersion, moving to the next field only
    /// on a tie. Strings compare ordinally by character code, so "B" (66) sorts before "a" (97). A
    /// null argument sorts below any instance, giving 1.
    /// </summary>
    public int CompareTo(EnvironmentRow obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          var compare = 0;
          IComparer comp = LanguagePrimitives.GenericComparer;
          // String.CompareOrdinal puts null below any string and treats two nulls as equal.
          compare = global::System.String.CompareOrdinal(this.configurationXml, obj.configurationXml);
          var compare0 = compare;
          if (compare0 < 0)
          {
            return compare0;
          }
          else
          {
            if (compare0 > 0)
            {
              return compare0;
            }
          }
          comp = LanguagePrimitives.GenericComparer;
          compare = global::System.DateTime.Compare(this.lastUpdated, obj.lastUpdated);
          var compare1 = compare;
          if (compare1 < 0)
          {
            return compare1;
          }
          else
          {
            if (compare1 > 0)
            {
              return compare1;
            }
          }
          comp = LanguagePrimitives.GenericComparer;
          compare = global::System.String.CompareOrdinal(this.rowVersion, obj.rowVersion);
          return compare;
        }
        return 1;
      }
      if (obj != null)
      {
        return -1;
      }
      return 0;
    }
    /// <summary>
    /// The cast throws InvalidCastException when obj is not an EnvironmentRow; a null obj passes
    /// the cast and yields 1.
    /// </summary>
    public int CompareTo(object obj)
    {
      return CompareTo((EnvironmentRow)obj);
    }

    /// <summary>
    /// Uses the same field order and rules as CompareTo(EnvironmentRow); the comparer argument is
    /// not used, so a custom comparer cannot change the ordering.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      var that = (EnvironmentRow)obj;
      if (this != null)
      {
        if ((EnvironmentRow)obj != null)
        {
          int compare;
          compare = global::System.String.CompareOrdinal(this.configurationXml, that.configurationXml);
          var compare0 = compare;
          if (compare0 < 0)
          {
            return compare0;
          }
          else
          {
            if (compare0 > 0)
            {
              return compare0;
            }
          }
          compare = global::System.DateTime.Compare(this.lastUpdated, that.lastUpdated);
          var compare1 = compare;
          if (compare1 < 0)
          {
            return compare1;
          }
          else
          {
            if (compare1 > 0)
            {
              return compare1;
            }
          }
          compare = global::System.String.CompareOrdinal(this.rowVersion, that.rowVersion);
          return compare;
        }
        return 1;
      }
      if ((EnvironmentRow)obj != null)
      {
        return -1;
      }
      return 0;
    }


    /// <summary>
    /// Folds the fields in reverse order (RowVersion, LastUpdated, ConfigurationXml) into one
    /// running value. Each step adds the field hash to the running value shifted left 6 plus
    /// shifted right 2, then adds a fixed constant. A null string contributes 0, so with RowVersion
    /// null the first step gives -1640531527 + (0 + 0 + 0) = -1640531527.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        var hashes = new int[3];
        var hashes0 = hashes;
        hashes0[0] = 0;
        hashes0[0] = -1640531527 + ((this.rowVersion == null ? 0 : this.rowVersion.GetHashCode()) + ((hashes0[0] << 6) + (hashes0[0] >> 2)));
        // Only the timestamp is hashed through the supplied comparer; both strings use their own
        // GetHashCode, which agrees with the ordinal string equality in Equals.
        hashes0[0] = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.DateTime>(comp, this.lastUpdated) + ((hashes0[0] << 6) + (hashes0[0] >> 2)));
        hashes0[0] = -1640531527 + ((this.configurationXml == null ? 0 : this.configurationXml.GetHashCode()) + ((hashes0[0] << 6) + (hashes0[0] >> 2)));
        return hashes0[0];
      }
      return 0;
    }
    /// <summary>
    /// Passes the F# generic equality comparer, so equal field values always produce the same hash.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// True only when all three fields are equal, with strings compared ordinally and timestamps by
    /// ticks; the comparer argument is not consulted. A null argument yields false.
    /// </summary>
    public bool Equals(EnvironmentRow obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          return global::System.String.Equals(this.configurationXml, obj.configurationXml) ? global::System.DateTime.Equals(this.lastUpdated, obj.lastUpdated) ? global::System.String.Equals(this.rowVersion, obj.rowVersion) : false : false;
        }
        return false;
      }
      return !(obj != null);
    }


    /// <summary>
    /// A null or non-EnvironmentRow argument gives false instead of throwing.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      var y = this;
      var that = obj as EnvironmentRow;
      if (that != null)
        return y.Equals(that, comp);
      return false;
    }

    public bool Equals(EnvironmentRow obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          return global::System.String.Equals(this.configurationXml, obj.configurationXml) ? global::System.DateTime.Equals(this.lastUpdated, obj.lastUpdated) ? global::System.String.Equals(this.rowVersion, obj.rowVersion) : false : false;
        }
        return false;
      }
      return !(obj != null);
    }
    /// <summary>
    /// Routes to the typed Equals, so a null or any other type returns false.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      var that = obj as EnvironmentRow;
      if (that != null)
        return this.Equals(that);
      return false;
    }
    #endregion
  }
}
