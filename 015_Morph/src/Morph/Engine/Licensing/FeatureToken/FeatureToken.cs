/*
 * An immutable record holding a version number, an optional encoded license token string, a domain
 * name and an account name, with structural equality, hashing and ordering over those four fields
 * in that order. The equality, hash and comparison members all read the same four fields, so they
 * agree: values that compare equal also hash alike under the default comparer. DecodeLicenseToken
 * turns the stored token string into a LicenseToken on demand and yields nothing when the string
 * is absent or fails to decode.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Morph.Engine.Licensing.FeatureToken
{
  /// <summary>
  /// Instances are never mutated after construction, so they can serve as dictionary keys or set
  /// members. Equality and ordering are field-by-field, not by reference.
  /// </summary>
  [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class FeatureToken : IEquatable<FeatureToken>, IStructuralEquatable, IComparable<FeatureToken>, IComparable, IStructuralComparable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int version;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<string> licenseToken;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string domainName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string accountName;

    /// <summary>
    /// Stores the arguments as given with no validation, so domainName and accountName may be null;
    /// the string comparisons and hashing below accept null.
    /// </summary>
    public FeatureToken(int version, FSharpOption<string> licenseToken, string domainName, string accountName)
    {
      this.version = version;
      this.licenseToken = licenseToken;
      this.domainName = domainName;
      this.accountName = accountName;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int Version
    {
      get
      {
        return version;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public FSharpOption<string> LicenseToken
    {
      get
      {
        return licenseToken;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public string DomainName
    {
      get
      {
        return domainName;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public string AccountName
    {
      get
      {
        return accountName;
      }
    }

    public override string ToString()
    {
      PrintfFormat<FSharpFunc<FeatureToken, string>, Unit, string, string> pf = new PrintfFormat<FSharpFunc<FeatureToken, string>, Unit, string, string, FeatureToken>(fp.cja(-1604462969));
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FeatureToken, string>>(pf).Invoke(this);
    }

    public int CompareTo(FeatureToken obj)
    {
      bool flag = this != null;
      int result;
      if (flag)
      {
        bool flag2 = obj != null;
        if (flag2)
        {
          int num = version;
          int num2 = obj.version;
          // Collapses the version difference to -1, 0 or 1 rather than subtracting, which cannot
          // overflow for extreme int values.
          num = ((num < num2) ? -1 : ((num > num2) ? 1 : 0));
          // Fields are compared lexicographically and the first unequal field decides: versions 2
          // and 3 give -1 whatever the other fields hold.
          bool flag5 = num < 0;
          if (flag5)
          {
            result = num;
          }
          else
          {
            bool flag6 = num > 0;
            if (flag6)
            {
              result = num;
            }
            else
            {
              IComparer comparer = LanguagePrimitives.GenericComparer;
              num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comparer, licenseToken, obj.licenseToken);
              bool flag7 = num < 0;
              if (flag7)
              {
                result = num;
              }
              else
              {
                bool flag8 = num > 0;
                if (flag8)
                {
                  result = num;
                }
                else
                {
                  // Ordinal comparison is culture-independent and case-sensitive, and a null
                  // string sorts before any non-null one.
                  num = string.CompareOrdinal(domainName, obj.domainName);
                  bool flag9 = num < 0;
                  if (flag9)
                  {
                    result = num;
                  }
                  else
                  {
                    bool flag10 = num > 0;
                    if (flag10)
                    {
                      result = num;
                    }
                    else
                    {
                      result = string.CompareOrdinal(accountName, obj.accountName);
                    }
                  }
                }
              }
            }
          }
        }
        else
        {
          // Any instance sorts after a null argument.
          result = 1;
        }
      }
      else
      {
        bool flag11 = obj != null;
        if (flag11)
        {
          result = -1;
        }
        else
        {
          result = 0;
        }
      }
      return result;
    }

    public int CompareTo(object obj)
    {
      // A null argument passes the cast and yields 1, but a non-FeatureToken argument makes the
      // cast throw InvalidCastException rather than returning a result.
      return CompareTo((FeatureToken)obj);
    }

    /// <summary>
    /// Same ordering as CompareTo(FeatureToken), except that the supplied comparer, not the default
    /// generic comparer, is used for the option field.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      FeatureToken featureToken = (FeatureToken)obj;
      bool flag = this != null;
      int result;
      if (flag)
      {
        bool flag2 = (FeatureToken)obj != null;
        if (flag2)
        {
          int num = version;
          int num2 = featureToken.version;
          num = ((num < num2) ? -1 : ((num > num2) ? 1 : 0));
          bool flag3 = num < 0;
          if (flag3)
          {
            result = num;
          }
          else
          {
            bool flag4 = num > 0;
            if (flag4)
            {
              result = num;
            }
            else
            {
              // Only the option field uses comp; the strings are still compared ordinally.
              num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, licenseToken, featureToken.licenseToken);
              bool flag5 = num < 0;
              if (flag5)
              {
                result = num;
              }
              else
              {
                bool flag6 = num > 0;
                if (flag6)
                {
                  result = num;
                }
                else
                {
                  num2 = string.CompareOrdinal(domainName, featureToken.domainName);
                  bool flag7 = num2 < 0;
                  if (flag7)
                  {
                    result = num2;
                  }
                  else
                  {
                    bool flag8 = num2 > 0;
                    if (flag8)
                    {
                      result = num2;
                    }
                    else
                    {
                      result = string.CompareOrdinal(accountName, featureToken.accountName);
                    }
                  }
                }
              }
            }
          }
        }
        else
        {
          result = 1;
        }
      }
      else
      {
        bool flag9 = (FeatureToken)obj != null;
        if (flag9)
        {
          result = -1;
        }
        else
        {
          result = 0;
        }
      }
      return result;
    }

    /// <summary>
    /// Mixes the fields into one value in reverse declaration order, accountName first and version
    /// last. Each step adds the field's hash to shifted copies of the running value plus a fixed
    /// constant. Starting from 0, the first step gives the constant plus accountName's hash, and
    /// later steps fold in the rest. Arithmetic is unchecked, so overflow wraps instead of
    /// throwing.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      bool flag = this != null;
      int result;
      if (flag)
      {
        int num = 0;
        // A null string contributes 0 instead of throwing.
        num = -1640531527 + (((accountName != null) ? accountName.GetHashCode() : 0) + (num << 6) + (num >> 2));
        num = -1640531527 + (((domainName != null) ? domainName.GetHashCode() : 0) + (num << 6) + (num >> 2));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, licenseToken) + (num << 6) + (num >> 2));
        num = -1640531527 + (version + (num << 6) + (num >> 2));
        result = num;
      }
      else
      {
        result = 0;
      }
      return result;
    }

    public override int GetHashCode()
    {
      // Uses the same comparer that Equals relies on, keeping equal instances at equal hashes.
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      bool flag = this != null;
      bool result;
      if (flag)
      {
        // A null argument or one of another type gives false rather than throwing.
        FeatureToken featureToken = obj as FeatureToken;
        bool flag2 = featureToken != null;
        if (flag2)
        {
          int num = version;
          int num2 = featureToken.version;
          bool flag3 = num == num2;
          if (flag3)
          {
            // The option field uses the caller's comparer, while the strings below use ordinal,
            // case-sensitive string.Equals, where two nulls count as equal.
            bool flag4 = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, licenseToken, featureToken.licenseToken);
            if (flag4)
            {
              bool flag5 = string.Equals(domainName, featureToken.domainName);
              if (flag5)
              {
                result = string.Equals(accountName, featureToken.accountName);
              }
              else
              {
                result = false;
              }
            }
            else
            {
              result = false;
            }
          }
          else
          {
            result = false;
          }
        }
        else
        {
          result = false;
        }
      }
      else
      {
        result = (obj == null);
      }
      return result;
    }

    /// <summary>
    /// Returns Some only when a token string exists and decoding reports success. A missing token
    /// and a failed decode both give None, and the failure's exception is discarded, so callers
    /// cannot tell these two cases apart.
    /// </summary>
    public FSharpOption<Morph.Engine.Licensing.LicenseToken.LicenseToken> DecodeLicenseToken()
    {
      FSharpOption<string> fsharpOption = licenseToken;
      bool flag = fsharpOption != null;
      FSharpOption<Morph.Engine.Licensing.LicenseToken.LicenseToken> result;
      if (flag)
      {
        FSharpOption<string> fsharpOption2 = fsharpOption;
        string x = fsharpOption2.Value;
        FSharpResult<Morph.Engine.Licensing.LicenseToken.LicenseToken, Exception> fsharpResult = Morph.Engine.Licensing.LicenseToken.LicenseToken.DecodeLicenseToken(x);
        // Tag 0 is the Ok case of the F# result; any other tag is Error.
        bool flag2 = fsharpResult.Tag == 0;
        if (flag2)
        {
          result = FSharpOption<Morph.Engine.Licensing.LicenseToken.LicenseToken>.Some(fsharpResult.ResultValue);
        }
        else
        {
          result = null;
        }
      }
      else
      {
        result = null;
      }
      return result;
    }

    /// <summary>
    /// Checks the cheap int version first and stops at the first mismatching field.
    /// </summary>
    public bool Equals(FeatureToken obj)
    {
      bool flag = this != null;
      bool result;
      if (flag)
      {
        bool flag2 = obj != null;
        if (flag2)
        {
          int num = version;
          int num2 = obj.version;
          bool flag3 = num == num2;
          if (flag3)
          {
            // This uses the default structural equality for the option, so two None values are
            // equal and two Some values are equal when their strings are.
            bool flag4 = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(licenseToken, obj.licenseToken);
            if (flag4)
            {
              bool flag5 = string.Equals(domainName, obj.domainName);
              if (flag5)
              {
                result = string.Equals(accountName, obj.accountName);
              }
              else
              {
                result = false;
              }
            }
            else
            {
              result = false;
            }
          }
          else
          {
            result = false;
          }
        }
        else
        {
          result = false;
        }
      }
      else
      {
        result = (obj == null);
      }
      return result;
    }

    /// <summary>
    /// Gives false for null or for any object that is not a FeatureToken; otherwise defers to the
    /// typed overload.
    /// </summary>
    public override bool Equals(object obj)
    {
      FeatureToken featureToken = obj as FeatureToken;
      bool flag = featureToken != null;
      bool result;
      if (flag)
      {
        result = Equals(featureToken);
      }
      else
      {
        result = false;
      }
      return result;
    }
  }
}
