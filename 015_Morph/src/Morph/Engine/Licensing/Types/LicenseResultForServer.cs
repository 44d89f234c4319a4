/*
 * Represents the server-side result of a license check as a two-case union: License carries
 * LicenseDetails with ServerFeatures, and Error carries a LicenseError. Callers get instances only
 * through NewLicense, NewError or NotSpecifiedError, because the base and case constructors are
 * internal. Callers branch on IsLicense, IsError or Tag, then cast to the case type to read Item1
 * and Item2, or Item. Equality and hashing compare by value: two results match only when they are
 * the same case and every field they carry matches.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types;

[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class LicenseResultForServer : IEquatable<LicenseResultForServer>, IStructuralEquatable
{
  [Serializable]
  [SpecialName]
  [DebuggerTypeProxy(typeof(LicenseDebugView))]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public class License : LicenseResultForServer
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly LicenseDetails LicenseInfo;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly ServerFeatures FeatureSet;

    [DebuggerNonUserCode]
    internal License(LicenseDetails v, ServerFeatures ad)
    {
      LicenseInfo = v;
      FeatureSet = ad;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
    [DebuggerNonUserCode]
    public LicenseDetails Item1
    {
      [DebuggerNonUserCode]
      get
      {
        return LicenseInfo;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
    [DebuggerNonUserCode]
    public ServerFeatures Item2
    {
      [DebuggerNonUserCode]
      get
      {
        return FeatureSet;
      }
    }
  }

  [Serializable]
  [SpecialName]
  [DebuggerTypeProxy(typeof(ErrorDebugView))]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public class Error : LicenseResultForServer
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly LicenseError ErrorKind;

    [DebuggerNonUserCode]
    internal Error(LicenseError v)
    {
      ErrorKind = v;
    }

    [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
    [DebuggerNonUserCode]
    public LicenseError Item
    {
      [DebuggerNonUserCode]
      get
      {
        return ErrorKind;
      }
    }
  }

  [SpecialName]
  internal sealed class LicenseDebugView
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal License Target;

    [DebuggerNonUserCode]
    public LicenseDebugView(License v)
    {
      Target = v;
    }
  }

  [SpecialName]
  internal sealed class ErrorDebugView
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal Error Target;

    [DebuggerNonUserCode]
    public ErrorDebugView(Error v)
    {
      Target = v;
    }
  }

  [DebuggerNonUserCode]
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsLicense
  {
    [DebuggerNonUserCode]
    get
    {
      return this is License;
    }
  }

  [DebuggerNonUserCode]
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public bool IsError
  {
    [DebuggerNonUserCode]
    get
    {
      return this is Error;
    }
  }

  [DebuggerNonUserCode]
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  public int Tag
  {
    [DebuggerNonUserCode]
    get
    {
      // Tag numbers follow the case order: Error gives 1, and anything else, including License,
      // gives 0.
      return this switch
      {
        Error _ => 1, 
        _ => 0, 
      };
    }
  }

  [SpecialName]
  [DebuggerNonUserCode]
  internal object __DebugDisplay()
  {
    // The format text comes from StringLookup and is applied to this instance to produce the
    // debugger's display string.
    PrintfFormat<FSharpFunc<LicenseResultForServer, string>, Unit, string, string, string> @object = new PrintfFormat<FSharpFunc<LicenseResultForServer, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528));
    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicenseResultForServer, string>>(@object).Invoke(this);
  }

  public override string ToString()
  {
    PrintfFormat<FSharpFunc<LicenseResultForServer, string>, Unit, string, string, LicenseResultForServer> format = new PrintfFormat<FSharpFunc<LicenseResultForServer, string>, Unit, string, string, LicenseResultForServer>(StringLookup.LookupString(-1667707898));
    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicenseResultForServer, string>>(format).Invoke(this);
  }

  public int GetHashCode(IEqualityComparer comp)
  {
    if (this != null)
    {
      int num = 0;
      // Each case starts from its own seed and folds each field in with the same step. Error
      // starts from 1, so its hash is -1640531527 + (ErrorKind's hash + 64 + 0). License starts
      // from 0.
      if (IsLicense)
      {
        License license = (License)(object)this;
        num = 0;
        // With num at 0 both shift terms add nothing, so this step is just the constant plus
        // FeatureSet's hash. The next step shifts that result and adds LicenseInfo's hash.
        num = -1640531527 + (license.FeatureSet.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (license.LicenseInfo.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        return num;
      }
      Error error = (Error)(object)this;
      num = 1;
      num = -1640531527 + (error.ErrorKind.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      return num;
    }
    return 0;
  }

  public override sealed int GetHashCode()
  {
    // Passes F#'s generic equality comparer, so the result equals GetHashCode(comp) called with
    // that comparer.
    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
  }

  public bool Equals(LicenseResultForServer obj, IEqualityComparer comp)
  {
    if (this == null)
    {
      return obj == null;
    }
    if (obj != null)
    {
      // A License and an Error are never equal, so obj is cast below only when both values are the
      // same case.
      if (IsLicense == obj.IsLicense)
      {
        if (this is License)
        {
          License license = (License)(object)this;
          License license2 = (License)(object)obj;
          LicenseDetails item = license.LicenseInfo;
          LicenseDetails item2 = license2.LicenseInfo;
          // LicenseInfo is compared first, and FeatureSet is compared only when LicenseInfo
          // matches.
          if (item.Equals(item2, comp))
          {
            ServerFeatures item3 = license.FeatureSet;
            ServerFeatures item4 = license2.FeatureSet;
            return item3.Equals(item4, comp);
          }
          return false;
        }
        Error error = (Error)(object)this;
        Error error2 = (Error)(object)obj;
        LicenseError item5 = error.ErrorKind;
        LicenseError item6 = error2.ErrorKind;
        return item5.Equals(item6, comp);
      }
      return false;
    }
    return false;
  }

  public bool Equals(object obj, IEqualityComparer comp)
  {
    // Any object that is not a LicenseResultForServer, null included, is unequal.
    if (!(obj is LicenseResultForServer obj2))
    {
      return false;
    }
    return Equals(obj2, comp);
  }

  /// <summary>
  /// Shorthand for an Error carrying LicenseNotSpecified. Each call allocates a new instance, but
  /// all of them are equal by value.
  /// </summary>
  public static LicenseResultForServer NotSpecifiedError()
  {
    return NewError(LicenseError.LicenseNotSpecified);
  }

  /// <summary>
  /// Follows the same steps as the comparer overload but uses each field's own Equals.
  /// </summary>
  public bool Equals(LicenseResultForServer obj)
  {
    if (this == null)
    {
      return obj == null;
    }
    if (obj != null)
    {
      if (IsLicense == obj.IsLicense)
      {
        if (this is License)
        {
          License license = (License)(object)this;
          License license2 = (License)(object)obj;
          if (license.LicenseInfo.Equals(license2.LicenseInfo))
          {
            return license.FeatureSet.Equals(license2.FeatureSet);
          }
          return false;
        }
        Error error = (Error)(object)this;
        Error error2 = (Error)(object)obj;
        return error.ErrorKind.Equals(error2.ErrorKind);
      }
      return false;
    }
    return false;
  }

  public override sealed bool Equals(object obj)
  {
    if (!(obj is LicenseResultForServer obj2))
    {
      return false;
    }
    return Equals(obj2);
  }

  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
  public static LicenseResultForServer NewLicense(LicenseDetails item1, ServerFeatures item2)
  {
    return new License(item1, item2);
  }

  [DebuggerNonUserCode]
  [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
  public static LicenseResultForServer NewError(LicenseError item)
  {
    return new Error(item);
  }

  [DebuggerNonUserCode]
  internal LicenseResultForServer()
  {
  }
}
