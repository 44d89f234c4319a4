/*
 * Holds one database row describing a dynamic license assignment as an F# record with settable
 * properties: an id, last-update time, row version, user and pack names, optional token and
 * activity timestamps, optional app details, a token duration in seconds, optional tags and an
 * optional quarantine time. The row can be built with the full constructor or filled property by
 * property after the empty constructor. Equality, hashing and ordering all begin with the leading
 * fields (id, last update, row version and, in most overloads, user name) and hand the remaining
 * decision to RowOperations helpers with the partial result. ToString uses F# structured printing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using AuthorizationStateMachines;

namespace Morph.Server.FSLogic.DbAccess
{
  namespace ConfigurationsDb
  {
    /// <summary>
    /// CLIMutable adds the parameterless constructor and property setters, so code that builds
    /// objects by setting properties, such as data mappers or serializers, can fill a row without
    /// the positional constructor.
    /// </summary>
    [Serializable]
    [CLIMutable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DynamicLicenseAssignmentRow : IEquatable<DynamicLicenseAssignmentRow>, IStructuralEquatable, IComparable<DynamicLicenseAssignmentRow>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Each property reads and writes one of these backing fields directly; nothing is validated
      /// or normalised on the way in.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string idValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal DateTime lastUpdatedValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string rowVersionValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string userNameValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string packNameValue;

      /// <summary>
      /// Optional columns use FSharpOption; an absent value is None, which at run time is a null
      /// reference rather than an empty option object.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<DateTime> lastTokenIssueTimeValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<DateTime> lastUserActivityValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<string> appVersionValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<string> appNameValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<DateTime> lastIssuedTokenExpirationTimeValue;

      /// <summary>
      /// Stored as a plain count of seconds; nothing here converts it to a TimeSpan or checks it
      /// against the token timestamps.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal long tokenDurationSecondsValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<string> tagsValue;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal FSharpOption<DateTime> quarantinedOnValue;

      /// <summary>
      /// The index in each CompilationMapping attribute (0 to 12) gives the field's position in the
      /// record and matches the parameter order of the full constructor.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string Id
      {
        [DebuggerNonUserCode]
        get
        {
          return idValue;
        }
        [DebuggerNonUserCode]
        set
        {
          idValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public DateTime LastUpdated
      {
        [DebuggerNonUserCode]
        get
        {
          return lastUpdatedValue;
        }
        [DebuggerNonUserCode]
        set
        {
          lastUpdatedValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string RowVersion
      {
        [DebuggerNonUserCode]
        get
        {
          return rowVersionValue;
        }
        [DebuggerNonUserCode]
        set
        {
          rowVersionValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public string UserName
      {
        [DebuggerNonUserCode]
        get
        {
          return userNameValue;
        }
        [DebuggerNonUserCode]
        set
        {
          userNameValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public string PackName
      {
        [DebuggerNonUserCode]
        get
        {
          return packNameValue;
        }
        [DebuggerNonUserCode]
        set
        {
          packNameValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public FSharpOption<DateTime> LastTokenIssueTime
      {
        [DebuggerNonUserCode]
        get
        {
          return lastTokenIssueTimeValue;
        }
        [DebuggerNonUserCode]
        set
        {
          lastTokenIssueTimeValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public FSharpOption<DateTime> LastUserActivity
      {
        [DebuggerNonUserCode]
        get
        {
          return lastUserActivityValue;
        }
        [DebuggerNonUserCode]
        set
        {
          lastUserActivityValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public FSharpOption<string> AppVersion
      {
        [DebuggerNonUserCode]
        get
        {
          return appVersionValue;
        }
        [DebuggerNonUserCode]
        set
        {
          appVersionValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 8)]
      public FSharpOption<string> AppName
      {
        [DebuggerNonUserCode]
        get
        {
          return appNameValue;
        }
        [DebuggerNonUserCode]
        set
        {
          appNameValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 9)]
      public FSharpOption<DateTime> LastIssuedTokenExpirationTime
      {
        [DebuggerNonUserCode]
        get
        {
          return lastIssuedTokenExpirationTimeValue;
        }
        [DebuggerNonUserCode]
        set
        {
          lastIssuedTokenExpirationTimeValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 10)]
      public long TokenDurationSeconds
      {
        [DebuggerNonUserCode]
        get
        {
          return tokenDurationSecondsValue;
        }
        [DebuggerNonUserCode]
        set
        {
          tokenDurationSecondsValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 11)]
      public FSharpOption<string> Tags
      {
        [DebuggerNonUserCode]
        get
        {
          return tagsValue;
        }
        [DebuggerNonUserCode]
        set
        {
          tagsValue = value;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 12)]
      public FSharpOption<DateTime> QuarantinedOn
      {
        [DebuggerNonUserCode]
        get
        {
          return quarantinedOnValue;
        }
        [DebuggerNonUserCode]
        set
        {
          quarantinedOnValue = value;
        }
      }

      /// <summary>
      /// DynamicDependency keeps every public and non-public field and property of this type when
      /// the app is trimmed, so members reached only through reflection are not removed.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DynamicLicenseAssignmentRow))]
      public DynamicLicenseAssignmentRow(string id, DateTime lastUpdated, string rowVersion, string userName, string packName, FSharpOption<DateTime> lastTokenIssueTime, FSharpOption<DateTime> lastUserActivity, FSharpOption<string> appVersion, FSharpOption<string> appName, FSharpOption<DateTime> lastIssuedTokenExpirationTime, long tokenDurationSeconds, FSharpOption<string> tags, FSharpOption<DateTime> quarantinedOn)
      {
        // Arguments are stored as given; null strings and None options are accepted.
        idValue = id;
        lastUpdatedValue = lastUpdated;
        rowVersionValue = rowVersion;
        userNameValue = userName;
        packNameValue = packName;
        lastTokenIssueTimeValue = lastTokenIssueTime;
        lastUserActivityValue = lastUserActivity;
        appVersionValue = appVersion;
        appNameValue = appName;
        lastIssuedTokenExpirationTimeValue = lastIssuedTokenExpirationTime;
        tokenDurationSecondsValue = tokenDurationSeconds;
        tagsValue = tags;
        quarantinedOnValue = quarantinedOn;
      }

      /// <summary>
      /// Leaves reference fields null, DateTime fields at DateTime.MinValue and
      /// TokenDurationSeconds at 0 until the setters run.
      /// </summary>
      public DynamicLicenseAssignmentRow()
      {
      }

      public override string ToString()
      {
        // "%+A" prints the record in F# structured form, listing each field with its name.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DynamicLicenseAssignmentRow, string>>(new PrintfFormat<FSharpFunc<DynamicLicenseAssignmentRow, string>, Unit, string, string, DynamicLicenseAssignmentRow>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Orders by Id, then LastUpdated, then RowVersion, then UserName, stopping at the first
      /// field that differs.
      /// </summary>
      public int CompareTo(DynamicLicenseAssignmentRow obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int num;
            IComparer genericComparer = LanguagePrimitives.GenericComparer;
            // CompareOrdinal compares UTF-16 code units, so "Z" sorts before "a", and a null id
            // sorts before any non-null id.
            num = string.CompareOrdinal(idValue, obj.idValue);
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
              genericComparer = LanguagePrimitives.GenericComparer;
              // DateTime.Compare looks only at ticks, so two times with equal ticks but different
              // Kind count as equal here.
              int num2 = DateTime.Compare(lastUpdatedValue, obj.lastUpdatedValue);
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
                genericComparer = LanguagePrimitives.GenericComparer;
                int num3 = string.CompareOrdinal(rowVersionValue, obj.rowVersionValue);
                if (num3 < 0)
                {
                  return num3;
                }
                else if (num3 > 0)
                {
                  return num3;
                }
                else
                {
                  genericComparer = LanguagePrimitives.GenericComparer;
                  // A negative user-name result returns at once; zero and positive results both go
                  // on to RowOperations.hsz, which receives that result as an argument.
                  int num4 = string.CompareOrdinal(userNameValue, obj.userNameValue);
                  if (num4 < 0)
                  {
                    return num4;
                  }
                  int result = RowOperations.hsz(this, obj, num4, null);
                  return result;
                }
              }
            }
          }
          else
          {
            // A non-null row sorts after a null argument.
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

      public int CompareTo(object obj)
      {
        // The cast throws InvalidCastException for an object of another type; a null argument
        // casts to null and yields 1.
        return CompareTo((DynamicLicenseAssignmentRow)obj);
      }

      public int CompareTo(object obj, IComparer comp)
      {
        // Walks the same four fields in the same order as the overload above; the comparer is not
        // applied to them and is only passed on to RowOperations.htb.
        DynamicLicenseAssignmentRow row = (DynamicLicenseAssignmentRow)obj;
        if (this != null)
        {
          if ((object)row != null)
          {
            int num = string.CompareOrdinal(idValue, row.idValue);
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
              int num2 = DateTime.Compare(lastUpdatedValue, row.lastUpdatedValue);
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
                int num3 = string.CompareOrdinal(rowVersionValue, row.rowVersionValue);
                if (num3 < 0)
                {
                  return num3;
                }
                else if (num3 > 0)
                {
                  return num3;
                }
                else
                {
                  int num4 = string.CompareOrdinal(userNameValue, row.userNameValue);
                  if (num4 < 0)
                  {
                    return num4;
                  }
                  // htb gets the comparer, both rows and the user-name result, which here is zero
                  // or positive.
                  int result = RowOperations.htb(comp, this, row, num4, null);
                  return result;
                }
              }
            }
          }
          else
          {
            return 1;
          }
        }
        else if ((object)row != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Delegates the whole hash to RowOperations.htc with the supplied comparer.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int result = RowOperations.htc(comp, this, null);
          return result;
        }
        else
        {
          return 0;
        }
      }

      public sealed override int GetHashCode()
      {
        // Uses F#'s generic equality comparer, so callers that rely on default hashing get the
        // same value as GetHashCode(comp) with that comparer.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Checks Id, LastUpdated, RowVersion and UserName in turn and returns false at the first
      /// mismatch; only when all four match does RowOperations.htd decide the result, with the
      /// comparer passed along.
      /// </summary>
      public bool Equals(DynamicLicenseAssignmentRow obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // Static string.Equals is ordinal and case-sensitive, and two null ids count as equal.
            if (string.Equals(idValue, obj.idValue))
            {
              if (DateTime.Equals(lastUpdatedValue, obj.lastUpdatedValue))
              {
                if (string.Equals(rowVersionValue, obj.rowVersionValue))
                {
                  if (string.Equals(userNameValue, obj.userNameValue))
                  {
                    bool result = RowOperations.htd(this, obj, comp, null);
                    return result;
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
          // Reached only when this is null: equal only if the argument is null as well.
          return (object)obj == null;
        }
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        // An argument of any other type, or null, gives false rather than throwing.
        DynamicLicenseAssignmentRow row = obj as DynamicLicenseAssignmentRow;
        if ((object)row != null)
        {
          return Equals(row, comp);
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Checks Id, LastUpdated and RowVersion here, then hands both rows to RowOperations.hte for
      /// the final result.
      /// </summary>
      public bool Equals(DynamicLicenseAssignmentRow obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (string.Equals(idValue, obj.idValue))
            {
              if (DateTime.Equals(lastUpdatedValue, obj.lastUpdatedValue))
              {
                if (string.Equals(rowVersionValue, obj.rowVersionValue))
                {
                  bool result = RowOperations.hte(this, obj, null);
                  return result;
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
            return false;
          }
        }
        else
        {
          return (object)obj == null;
        }
      }

      /// <summary>
      /// Uses "as", so a non-row or null argument returns false and never throws.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        DynamicLicenseAssignmentRow row = obj as DynamicLicenseAssignmentRow;
        if ((object)row != null)
        {
          return Equals(row);
        }
        else
        {
          return false;
        }
      }
    }
  }
}
