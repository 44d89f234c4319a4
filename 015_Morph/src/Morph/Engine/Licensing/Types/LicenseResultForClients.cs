/*
 * Represents the outcome of a license check as a closed three-way union built on F# core types: a
 * License carrying a LicenseInfo, a FallbackFreeLicense carrying a LicenseError, or an Error
 * carrying a LicenseError. Callers build values through the New* factories or the
 * NotSpecifiedError and FreeLicense shortcuts, then branch on the Is* properties or Tag and read
 * the payload through each case's Item. Equality and hashing first compare which case a value is
 * and then defer to the payload's own Equals and GetHashCode, so two results match only when both
 * case and payload match. ToString and the debugger text both go through F# printf formatting,
 * using format strings fetched by key.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types
{
  /// <summary>
  /// Abstract root of the union. Every concrete value is one of the three nested case classes, and
  /// the rest of the file tells them apart with type tests.
  /// </summary>
  [global::System.Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public abstract class LicenseResultForClients : global::System.IEquatable<global::Morph.Engine.Licensing.Types.LicenseResultForClients>, global::System.Collections.IStructuralEquatable
  {
    /// <summary>
    /// The internal constructor keeps other assemblies from deriving new cases, so the three-way
    /// checks in Tag, Equals and GetHashCode cover every subclass that can exist.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal LicenseResultForClients()
    {
    }

    /// <summary>
    /// Factory for case 0. It stores the LicenseInfo as given, with no null check.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    public static global::Morph.Engine.Licensing.Types.LicenseResultForClients NewLicense(global::Morph.Engine.Licensing.Types.LicenseInfo item)
    {
      return new global::Morph.Engine.Licensing.Types.LicenseResultForClients.License(item);
    }

    /// <summary>
    /// A type test on the nested License class. It is hidden from the debugger because the case
    /// proxy shows the value instead.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool IsLicense
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.License;
      }
    }

    /// <summary>
    /// Factory for case 1. The LicenseError is kept as the Reason of a FallbackFreeLicense rather
    /// than being turned into an Error, so callers can see that this result is a fallback and not a
    /// hard failure.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    public static global::Morph.Engine.Licensing.Types.LicenseResultForClients NewFallbackFreeLicense(global::Morph.Engine.Licensing.Types.LicenseError item)
    {
      return new global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense(item);
    }

    /// <summary>
    /// True only for the FallbackFreeLicense case. It checks the runtime type and never looks at
    /// the Reason.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool IsFallbackFreeLicense
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense;
      }
    }

    /// <summary>
    /// Factory for case 2, the plain failure outcome that holds a LicenseError.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
    public static global::Morph.Engine.Licensing.Types.LicenseResultForClients NewError(global::Morph.Engine.Licensing.Types.LicenseError item)
    {
      return new global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error(item);
    }

    /// <summary>
    /// True only for the Error case, found by a runtime type test just like the other Is*
    /// properties.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool IsError
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error;
      }
    }

    /// <summary>
    /// Numeric case index that matches the UnionCase numbers on the factories: Error gives 2,
    /// FallbackFreeLicense gives 1, and anything else gives 0. The fallthrough to 0 is correct only
    /// because License is the sole remaining subclass.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public int Tag
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error ? 2 : 
        this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense ? 1 : 0;
      }
    }

    /// <summary>
    /// Supplies the DebuggerDisplay text for the base class and for every case. A format string is
    /// looked up by a numeric key, parsed as an F# printf format taking one
    /// LicenseResultForClients, and then applied to this value.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultForClients, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultForClients, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>(global::StringLookup.LookupString(-1667696528))).Invoke(this);
    }

    /// <summary>
    /// Works the same way as __DebugDisplay but uses a different lookup key. If the format text
    /// changes, the output of both methods changes with it.
    /// </summary>
    public override string ToString()
    {
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultForClients, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Engine.Licensing.Types.LicenseResultForClients, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Morph.Engine.Licensing.Types.LicenseResultForClients>(global::StringLookup.LookupString(-1667707898))).Invoke(this);
    }

    /// <summary>
    /// Structural hash that mixes the case number into the payload hash using a fixed offset and
    /// shifts. The payload hash comes from the supplied comparer through the payload's own
    /// GetHashCode(comp). Arithmetic runs unchecked, so large payload hashes wrap around instead of
    /// throwing.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        int num;
        // For FallbackFreeLicense, num is 1, so the mix term is (1<<6)+(1>>2) = 64+0 = 64. The
        // result is -1640531527 + (payload hash + 64).
        if (this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense)
        {
          num = 1;
          return -1640531527 + (((global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense)this).Reason.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        // For Error, num is 2, so the mix term is (2<<6)+(2>>2) = 128+0 = 128. An Error and a
        // FallbackFreeLicense that hold the same Reason therefore hash differently.
        if (this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error)
        {
          num = 2;
          return -1640531527 + (((global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error)this).Reason.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        // For License, num is 0, so the mix term is 0 and the result is just -1640531527 plus the
        // hash of Info. The cast assumes that only License is left at this point.
        num = 0;
        return -1640531527 + (((global::Morph.Engine.Licensing.Types.LicenseResultForClients.License)this).Info.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      }
      return 0;
    }

    /// <summary>
    /// Sealed so no case can override it. It uses F#'s generic equality comparer, which keeps it
    /// consistent with Equals(object) as long as the payloads' plain and comparer-based equality
    /// agree.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Comparer-aware equality, called through IStructuralEquatable. A null obj gives false.
    /// </summary>
    public bool Equals(global::Morph.Engine.Licensing.Types.LicenseResultForClients obj, global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // Works out the case number of this the same way Tag does. Computing it inline keeps the
          // comparison independent of any override of Tag.
          int num = this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error ? 2 : 
            this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense ? 1 : 0;
          // Compares case numbers first. Once they match, casting obj to the same case class as
          // this cannot fail.
          if (num == (obj is global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error ? 2 : (obj is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense ? 1 : 0)))
          {
            // With the cases known to match, compares only the payloads and passes comp through.
            // Example: two Error values that both hold LicenseNotSpecified are equal, but an Error
            // and a FallbackFreeLicense holding it are not, because they fail the case check.
            global::Morph.Engine.Licensing.Types.LicenseResultForClients licenseResultForClient = (global::Morph.Engine.Licensing.Types.LicenseResultForClients)this;
            return licenseResultForClient is global::Morph.Engine.Licensing.Types.LicenseResultForClients.License ? ((global::Morph.Engine.Licensing.Types.LicenseResultForClients.License)licenseResultForClient).Info.Equals(((global::Morph.Engine.Licensing.Types.LicenseResultForClients.License)obj).Info, comp) : 
            licenseResultForClient is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense ? ((global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense)licenseResultForClient).Reason.Equals(((global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense)obj).Reason, comp) : ((global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error)licenseResultForClient).Reason.Equals(((global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error)obj).Reason, comp);
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// The object-typed comparer overload. Anything that is not a LicenseResultForClients,
    /// including null, compares unequal.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      global::Morph.Engine.Licensing.Types.LicenseResultForClients licenseResultForClient = obj as global::Morph.Engine.Licensing.Types.LicenseResultForClients;
      if (licenseResultForClient != null)
      {
        return this.Equals(licenseResultForClient, comp);
      }
      return false;
    }

    /// <summary>
    /// Shortcut for an Error result whose reason is LicenseError.LicenseNotSpecified.
    /// </summary>
    public static global::Morph.Engine.Licensing.Types.LicenseResultForClients NotSpecifiedError()
    {
      return global::Morph.Engine.Licensing.Types.LicenseResultForClients.NewError(global::Morph.Engine.Licensing.Types.LicenseError.LicenseNotSpecified);
    }

    /// <summary>
    /// Shortcut for a successful License case that wraps the value returned by
    /// LicenseInfo.FreeLicense(). It is not a FallbackFreeLicense, so IsLicense is true and Tag is
    /// 0 for it.
    /// </summary>
    public static global::Morph.Engine.Licensing.Types.LicenseResultForClients FreeLicense()
    {
      return global::Morph.Engine.Licensing.Types.LicenseResultForClients.NewLicense(global::Morph.Engine.Licensing.Types.LicenseInfo.FreeLicense());
    }

    /// <summary>
    /// IEquatable equality, using the same case-then-payload logic as the comparer overload but
    /// calling the payloads' plain Equals.
    /// </summary>
    public bool Equals(global::Morph.Engine.Licensing.Types.LicenseResultForClients obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int num = this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error ? 2 :
            this is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense ? 1 : 0;
          if (num == (obj is global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error ? 2 : (obj is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense ? 1 : 0)))
          {
            // The payload comparison leaves out the comparer, so the payload's default equality
            // decides the result.
            global::Morph.Engine.Licensing.Types.LicenseResultForClients licenseResultForClient = (global::Morph.Engine.Licensing.Types.LicenseResultForClients)this;
            return licenseResultForClient is global::Morph.Engine.Licensing.Types.LicenseResultForClients.License ? ((global::Morph.Engine.Licensing.Types.LicenseResultForClients.License)licenseResultForClient).Info.Equals(((global::Morph.Engine.Licensing.Types.LicenseResultForClients.License)obj).Info) : 
            licenseResultForClient is global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense ? ((global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense)licenseResultForClient).Reason.Equals(((global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense)obj).Reason) : ((global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error)licenseResultForClient).Reason.Equals(((global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error)obj).Reason);
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// Sealed so that every case shares one definition of equality. It routes to the typed Equals
    /// when obj is a LicenseResultForClients and returns false otherwise.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      global::Morph.Engine.Licensing.Types.LicenseResultForClients licenseResultForClient = obj as global::Morph.Engine.Licensing.Types.LicenseResultForClients;
      if (licenseResultForClient != null)
      {
        return this.Equals(licenseResultForClient);
      }
      return false;
    }

    /// <summary>
    /// Debugger view object for FallbackFreeLicense, attached by the DebuggerTypeProxy on that
    /// case. It only holds the instance, and that instance is hidden from display.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class FallbackFreeLicenseProxy
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense Source;

      [global::System.Diagnostics.DebuggerNonUserCode]
      public FallbackFreeLicenseProxy(global::Morph.Engine.Licensing.Types.LicenseResultForClients.FallbackFreeLicense v)
      {
        this.Source = v;
      }
    }

    /// <summary>
    /// Debugger view object for Error. Like the other proxies, it keeps the viewed instance in a
    /// hidden Source field.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class ErrorProxy
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error Source;

      [global::System.Diagnostics.DebuggerNonUserCode]
      public ErrorProxy(global::Morph.Engine.Licensing.Types.LicenseResultForClients.Error v)
      {
        this.Source = v;
      }
    }

    /// <summary>
    /// Debugger view object for License. It has the same shape as the other two proxies.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class LicenseProxy
    {
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal global::Morph.Engine.Licensing.Types.LicenseResultForClients.License Source;

      [global::System.Diagnostics.DebuggerNonUserCode]
      public LicenseProxy(global::Morph.Engine.Licensing.Types.LicenseResultForClients.License v)
      {
        this.Source = v;
      }
    }

    /// <summary>
    /// Case 1 of the union: a free-license fallback that also records the LicenseError that led to
    /// it.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxy(typeof(LicenseResultForClients.FallbackFreeLicenseProxy))]
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class FallbackFreeLicense : global::Morph.Engine.Licensing.Types.LicenseResultForClients
    {
      /// <summary>
      /// The payload, fixed at construction. Equals and GetHashCode read this field directly
      /// instead of going through Item.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Morph.Engine.Licensing.Types.LicenseError Reason;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FallbackFreeLicense(global::Morph.Engine.Licensing.Types.LicenseError v)
      {
        this.Reason = v;
      }

      /// <summary>
      /// Public read-only access to the LicenseError payload. The Field mapping marks it as field 0
      /// of case 1.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
      public global::Morph.Engine.Licensing.Types.LicenseError Item
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.Reason;
        }
      }
    }

    /// <summary>
    /// Case 0 of the union: a successful result carrying a LicenseInfo.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxy(typeof(LicenseResultForClients.LicenseProxy))]
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class License : global::Morph.Engine.Licensing.Types.LicenseResultForClients
    {
      /// <summary>
      /// The LicenseInfo payload. It is readonly, but whether the object it points to can change
      /// depends on LicenseInfo.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Morph.Engine.Licensing.Types.LicenseInfo Info;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal License(global::Morph.Engine.Licensing.Types.LicenseInfo v)
      {
        this.Info = v;
      }

      /// <summary>
      /// Public getter for the LicenseInfo. The Field mapping marks it as field 0 of case 0.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
      public global::Morph.Engine.Licensing.Types.LicenseInfo Item
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.Info;
        }
      }
    }

    /// <summary>
    /// Case 2 of the union: a failed check carrying its LicenseError.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::System.Diagnostics.DebuggerTypeProxy(typeof(LicenseResultForClients.ErrorProxy))]
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class Error : global::Morph.Engine.Licensing.Types.LicenseResultForClients
    {
      /// <summary>
      /// Holds the same payload type as FallbackFreeLicense. Only the runtime class tells the two
      /// cases apart.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly global::Morph.Engine.Licensing.Types.LicenseError Reason;

      [global::System.Diagnostics.DebuggerNonUserCode]
      internal Error(global::Morph.Engine.Licensing.Types.LicenseError v)
      {
        this.Reason = v;
      }

      /// <summary>
      /// Public getter for the Error payload. The Field mapping marks it as field 0 of case 2.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
      public global::Morph.Engine.Licensing.Types.LicenseError Item
      {
        [global::System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return this.Reason;
        }
      }
    }
  }
}
