/*
 * Models the outcomes of a license check as a closed set of nine cases, each identified by an
 * integer tag from 0 to 8. Cases with no data (tags 0, 1, 2, 3 and 5) are shared singleton
 * instances returned by static properties. Cases that carry data (tags 4, 6, 7 and 8) are nested
 * subclasses created through the New... factory methods, each passing its fixed tag to the base
 * constructor. Callers test a value with the Is... properties or switch on Tag, then cast to the
 * nested subclass to read Item. Equality and hashing compare tags first and look at the payload
 * only for the data-bearing cases.
 */
using System;

using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types
{
  /// <summary>
  /// Base type of every case; the TagValue field alone decides which case an instance is, and
  /// IEquatable plus IStructuralEquatable give value equality rather than reference equality. The
  /// SumType mapping lets F# code pattern-match on it as a union.
  /// </summary>
  [Serializable]
  [System.Runtime.InteropServices.StructLayout(
    System.Runtime.InteropServices.LayoutKind.Auto,
    CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
  [Microsoft.FSharp.Core.CompilationMapping(
    Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public class ValidationError : 
    System.IEquatable<ValidationError>, 
    System.Collections.IStructuralEquatable
  {
    /// <summary>
    /// Set once by the constructor and never changed; Tag, every Is... property, GetHashCode and
    /// both typed Equals methods read it.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int TagValue;

    /// <summary>
    /// Shared instance for tag 0; every TokenNotStarted value is this one object, so no allocation
    /// happens per use.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ValidationError TokenNotStartedCase = new ValidationError(0);

    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ValidationError TokenExpiredCase = new ValidationError(1);

    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ValidationError AccountMissingCase = new ValidationError(2);

    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ValidationError ExpiredCase = new ValidationError(3);

    /// <summary>
    /// Takes tag 5, not 4, because tag 4 belongs to the data-carrying InvalidVersion case; tags
    /// follow the order of all nine cases, so the singletons are not numbered contiguously.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly ValidationError DemoKeyOverusedCase = new ValidationError(5);

    /// <summary>
    /// Internal, so only this type and its nested case classes create instances. There is no range
    /// check on v; a tag outside 0 to 8 reaches the default branches, where GetHashCode returns the
    /// tag and Equals returns true for matching tags.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    internal ValidationError(int v)
    {
      this.TagValue = v;
    }

    /// <summary>
    /// Returns the shared instance rather than a new object each time.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public static ValidationError TokenNotStarted
    {
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      [System.Diagnostics.DebuggerNonUserCode]
      get { return TokenNotStartedCase; }
    }

    /// <summary>
    /// Checks only the tag, not the runtime type; for values built through this type's own
    /// constructors the two always match.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsTokenNotStarted => this.Tag == 0;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public static ValidationError TokenExpired
    {
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      [System.Diagnostics.DebuggerNonUserCode]
      get { return TokenExpiredCase; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsTokenExpired => this.Tag == 1;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public static ValidationError AccountMissing
    {
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
      [System.Diagnostics.DebuggerNonUserCode]
      get { return AccountMissingCase; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsAccountMissing => this.Tag == 2;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public static ValidationError Expired
    {
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
      [System.Diagnostics.DebuggerNonUserCode]
      get { return ExpiredCase; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsExpired => this.Tag == 3;

    /// <summary>
    /// Allocates a new InvalidVersion on every call and does not check item for null; two calls
    /// with equal versions give distinct objects that still compare equal through Equals.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(
      Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
    [System.Diagnostics.DebuggerNonUserCode]
    public static ValidationError NewInvalidVersion(System.Version item) =>
      new InvalidVersion(item);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsInvalidVersion => this.Tag == 4;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public static ValidationError DemoKeyOverused
    {
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5)]
      [System.Diagnostics.DebuggerNonUserCode]
      get { return DemoKeyOverusedCase; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsDemoKeyOverused => this.Tag == 5;

    /// <summary>
    /// Wraps the exception that stopped the physical memory query. Equality on this case compares
    /// Cause through F# generic equality, which for exception types without their own Equals comes
    /// down to reference identity.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(
      Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6)]
    [System.Diagnostics.DebuggerNonUserCode]
    public static ValidationError NewPhysicalMemoryUnknown(System.Exception item) =>
      new PhysicalMemoryUnknown(item);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsPhysicalMemoryUnknown => this.Tag == 6;

    /// <summary>
    /// Carries a MemoryLimitExceededData payload; ExpiredAndMemoryLimitExceeded below uses the same
    /// payload type under tag 8, and the two never compare equal because tags are compared before
    /// payloads.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(
      Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 7)]
    [System.Diagnostics.DebuggerNonUserCode]
    public static ValidationError NewMemoryLimitExceeded(MemoryLimitExceededData item) =>
      new MemoryLimitExceeded(item);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsMemoryLimitExceeded => this.Tag == 7;

    [Microsoft.FSharp.Core.CompilationMapping(
      Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 8)]
    [System.Diagnostics.DebuggerNonUserCode]
    public static ValidationError NewExpiredAndMemoryLimitExceeded(MemoryLimitExceededData item) =>
      new ExpiredAndMemoryLimitExceeded(item);

    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsExpiredAndMemoryLimitExceeded => this.Tag == 8;

    /// <summary>
    /// Debugger proxy for InvalidVersion, named by its DebuggerTypeProxy attribute; the debugger
    /// constructs it with the value being inspected and shows this object in place of that value.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class InvalidVersionDebugView
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal InvalidVersion Error;

      [System.Diagnostics.DebuggerNonUserCode]
      public InvalidVersionDebugView(InvalidVersion v)
      {
        this.Error = v;
      }
    }

    /// <summary>
    /// Debugger proxy for ExpiredAndMemoryLimitExceeded, following the same pattern as the other
    /// views.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class ExpiredAndLimitDebugView
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal ExpiredAndMemoryLimitExceeded Error;

      [System.Diagnostics.DebuggerNonUserCode]
      public ExpiredAndLimitDebugView(ExpiredAndMemoryLimitExceeded v)
      {
        this.Error = v;
      }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class MemoryLimitDebugView
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal MemoryLimitExceeded Error;

      [System.Diagnostics.DebuggerNonUserCode]
      public MemoryLimitDebugView(MemoryLimitExceeded v)
      {
        this.Error = v;
      }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class PhysicalMemoryDebugView
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal PhysicalMemoryUnknown Error;

      [System.Diagnostics.DebuggerNonUserCode]
      public PhysicalMemoryDebugView(PhysicalMemoryUnknown v)
      {
        this.Error = v;
      }
    }

    /// <summary>
    /// Case 4; holds the Version given to NewInvalidVersion and exposes it read-only as Item.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [System.Diagnostics.DebuggerTypeProxy(typeof(InvalidVersionDebugView))]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class InvalidVersion : ValidationError
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly System.Version Version;

      [System.Diagnostics.DebuggerNonUserCode]
      internal InvalidVersion(System.Version v) :
        base(4)
      {
        this.Version = v;
      }
      /// <summary>
      /// The mapping marks Item as field 0 of case 4, which is how F# pattern matching binds the
      /// payload.
      /// </summary>
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.Field, 4, 0)]
      [System.Diagnostics.DebuggerNonUserCode]
      public System.Version Item => this.Version;
    }

    /// <summary>
    /// Case 6; stores the exception in Cause and returns it unchanged through Item.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [System.Diagnostics.DebuggerTypeProxy(typeof(PhysicalMemoryDebugView))]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class PhysicalMemoryUnknown : ValidationError
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly System.Exception Cause;

      [System.Diagnostics.DebuggerNonUserCode]
      internal PhysicalMemoryUnknown(System.Exception v) :
        base(6)
      {
        this.Cause = v;
      }
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
      [System.Diagnostics.DebuggerNonUserCode]
      public System.Exception Item => this.Cause;
    }

    /// <summary>
    /// Case 7; LimitData is fixed at construction and read by both hashing and equality.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [System.Diagnostics.DebuggerTypeProxy(typeof(MemoryLimitDebugView))]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class MemoryLimitExceeded : ValidationError
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly MemoryLimitExceededData LimitData;

      [System.Diagnostics.DebuggerNonUserCode]
      internal MemoryLimitExceeded(MemoryLimitExceededData v) :
        base(7)
      {
        this.LimitData = v;
      }
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
      [System.Diagnostics.DebuggerNonUserCode]
      public MemoryLimitExceededData Item => this.LimitData;
    }

    /// <summary>
    /// Case 8; same payload shape as case 7 but its own tag and debugger proxy.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [System.Diagnostics.DebuggerTypeProxy(typeof(ExpiredAndLimitDebugView))]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class ExpiredAndMemoryLimitExceeded : ValidationError
    {
      [System.Diagnostics.DebuggerBrowsable(
        System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly MemoryLimitExceededData LimitData;

      [System.Diagnostics.DebuggerNonUserCode]
      internal ExpiredAndMemoryLimitExceeded(MemoryLimitExceededData v) :
        base(8)
      {
        this.LimitData = v;
      }
      [Microsoft.FSharp.Core.CompilationMapping(
        Microsoft.FSharp.Core.SourceConstructFlags.Field, 8, 0)]
      [System.Diagnostics.DebuggerNonUserCode]
      public MemoryLimitExceededData Item => this.LimitData;
    }

    /// <summary>
    /// Public view of TagValue; values produced by the constructors here range from 0 to 8.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(
      System.Diagnostics.DebuggerBrowsableState.Never)]
    [System.Diagnostics.DebuggerNonUserCode]
    public int Tag => this.TagValue;

    /// <summary>
    /// Called by the DebuggerDisplay attributes, where nq drops the surrounding quotes. It formats
    /// this value with F# printf, using a format string fetched from StringLookup by its numeric
    /// key, and returns the result as object.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    [System.Diagnostics.DebuggerNonUserCode]
    internal object __DebugDisplay() =>
      ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ValidationError, string>>(
        new PrintfFormat<FSharpFunc<ValidationError, string>, Unit, string, string, string>(
          StringLookup.LookupString(-1667696528))).Invoke(this);

    /// <summary>
    /// Works like __DebugDisplay but fetches a different format string, so the text shown in the
    /// debugger and the text from ToString can differ.
    /// </summary>
    public override string ToString() =>
      ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ValidationError, string>>(
        new PrintfFormat<FSharpFunc<ValidationError, string>, Unit, string, string, ValidationError>(
          StringLookup.LookupString(-1667707898))).Invoke(this);

    /// <summary>
    /// Singleton cases hash to their tag. Data cases add the payload hash to the constant
    /// -1640531527 plus (tag &lt;&lt; 6) + (tag &gt;&gt; 2); for tag 4 that is 256 + 1 = 257, so
    /// the result is -1640531527 + h + 257. For tags 6, 7 and 8 the added amounts are 385, 449 and
    /// 514. In an unchecked context these sums wrap instead of throwing.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      switch (this.Tag)
      {
        case 0:
          return 0;
        case 1:
          return 1;
        case 2:
          return 2;
        case 3:
          return 3;
        case 4:
          // The cast holds because only the InvalidVersion constructor passes 4 to the base
          // constructor.
          InvalidVersion invalidVersion = (InvalidVersion)this;
          return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, invalidVersion.Version) + (4 << 6) + (4 >> 2));
        case 5:
          return 5;
        case 6:
          PhysicalMemoryUnknown physicalMemoryUnknown = (PhysicalMemoryUnknown)this;
          return -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, physicalMemoryUnknown.Cause) + (6 << 6) + (6 >> 2));
        case 7:
          MemoryLimitExceeded memoryLimitExceeded = (MemoryLimitExceeded)this;
          // Calls GetHashCode on LimitData directly, so LimitData must be non-null here or the
          // call throws NullReferenceException.
          return -1640531527 + (memoryLimitExceeded.LimitData.GetHashCode(comp) + (7 << 6) + (7 >> 2));
        case 8:
          ExpiredAndMemoryLimitExceeded expiredAndMemoryLimitExceeded = (ExpiredAndMemoryLimitExceeded)this;
          return -1640531527 + (expiredAndMemoryLimitExceeded.LimitData.GetHashCode(comp) + (8 << 6) + (8 >> 2));
        // Not reached for tags 0 to 8; any other tag hashes to itself.
        default:
          return this.TagValue;
      }
    }

    /// <summary>
    /// Delegates to the comparer overload with F#'s generic equality comparer, so plain hashing
    /// follows the same per-case rules.
    /// </summary>
    public sealed override int GetHashCode() =>
      this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Structural equality under a caller-supplied comparer, used by IStructuralEquatable; the
    /// comparer is passed down to each payload comparison.
    /// </summary>
    public bool Equals(ValidationError obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          ValidationError obj2 = obj;
          // Differing tags end the comparison immediately; for example MemoryLimitExceeded(d)
          // against ExpiredAndMemoryLimitExceeded(d) compares tag 7 with tag 8 and yields false
          // even with the same d.
          if (this.TagValue == obj2.TagValue)
          {
            switch (this.Tag)
            {
              // Both casts hold because the tags were just found equal and each data tag belongs
              // to exactly one subclass.
              case 4:
                InvalidVersion invalidVersion = (InvalidVersion)this;
                InvalidVersion invalidVersion2 = (InvalidVersion)obj2;
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, invalidVersion.Version, invalidVersion2.Version);
              case 6:
                PhysicalMemoryUnknown physicalMemoryUnknown = (PhysicalMemoryUnknown)this;
                PhysicalMemoryUnknown physicalMemoryUnknown2 = (PhysicalMemoryUnknown)obj2;
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, physicalMemoryUnknown.Cause, physicalMemoryUnknown2.Cause);
              case 7:
                MemoryLimitExceeded memoryLimitExceeded = (MemoryLimitExceeded)this;
                MemoryLimitExceeded memoryLimitExceeded2 = (MemoryLimitExceeded)obj2;
                MemoryLimitExceededData memoryLimitExceededData = memoryLimitExceeded.LimitData;
                MemoryLimitExceededData memoryLimitExceededData2 = memoryLimitExceeded2.LimitData;
                // Delegates to the payload's own comparer-aware Equals, keeping the same comparer
                // throughout the comparison.
                return memoryLimitExceededData.Equals(memoryLimitExceededData2, comp);
              case 8:
                ExpiredAndMemoryLimitExceeded expiredAndMemoryLimitExceeded = (ExpiredAndMemoryLimitExceeded)this;
                ExpiredAndMemoryLimitExceeded expiredAndMemoryLimitExceeded2 = (ExpiredAndMemoryLimitExceeded)obj2;
                MemoryLimitExceededData memoryLimitExceededData3 = expiredAndMemoryLimitExceeded.LimitData;
                MemoryLimitExceededData memoryLimitExceededData4 = expiredAndMemoryLimitExceeded2.LimitData;
                return memoryLimitExceededData3.Equals(memoryLimitExceededData4, comp);
              // For singleton cases, equal tags are enough, since these cases carry no data.
              default:
                return true;
            }
          }
          return false;
        }
        return false;
      }
      // Reached only if this were null; the result is then true only when obj is also null.
      return obj == null;
    }

    /// <summary>
    /// A null obj or an object of another type gives false; otherwise it defers to the typed
    /// comparer overload.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      ValidationError validationError = obj as ValidationError;
      if (validationError != null)
      {
        ValidationError obj2 = validationError;
        return this.Equals(obj2, comp);
      }
      return false;
    }

    /// <summary>
    /// Same order of checks as the comparer overload, but payloads are compared with F#'s default
    /// equivalence-relation equality instead of a supplied comparer.
    /// </summary>
    public bool Equals(ValidationError obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          ValidationError obj2 = obj;
          if (this.TagValue == obj2.TagValue)
          {
            switch (this.Tag)
            {
              case 4:
                InvalidVersion invalidVersion = (InvalidVersion)this;
                InvalidVersion invalidVersion2 = (InvalidVersion)obj2;
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(invalidVersion.Version, invalidVersion2.Version);
              case 6:
                PhysicalMemoryUnknown physicalMemoryUnknown = (PhysicalMemoryUnknown)this;
                PhysicalMemoryUnknown physicalMemoryUnknown2 = (PhysicalMemoryUnknown)obj2;
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(physicalMemoryUnknown.Cause, physicalMemoryUnknown2.Cause);
              case 7:
                MemoryLimitExceeded memoryLimitExceeded = (MemoryLimitExceeded)this;
                MemoryLimitExceeded memoryLimitExceeded2 = (MemoryLimitExceeded)obj2;
                // Uses the payload's single-argument Equals, so no comparer is passed down for
                // case 7 or case 8.
                return memoryLimitExceeded.LimitData.Equals(memoryLimitExceeded2.LimitData);
              case 8:
                ExpiredAndMemoryLimitExceeded expiredAndMemoryLimitExceeded = (ExpiredAndMemoryLimitExceeded)this;
                ExpiredAndMemoryLimitExceeded expiredAndMemoryLimitExceeded2 = (ExpiredAndMemoryLimitExceeded)obj2;
                return expiredAndMemoryLimitExceeded.LimitData.Equals(expiredAndMemoryLimitExceeded2.LimitData);
              default:
                return true;
            }
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// Sealed override, so subclasses cannot change it. Null or a non-ValidationError object gives
    /// false; anything else goes to Equals(ValidationError), which keeps it consistent with the
    /// sealed GetHashCode.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      ValidationError validationError = obj as ValidationError;
      return validationError != null && this.Equals(validationError);
    }
  }
}
