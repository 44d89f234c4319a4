/*
 * Defines LicenseError, a closed set of five license-failure cases told apart by an integer Tag.
 * Tag 0 is the shared LicenseNotSpecified value. Tags 1 to 4 are nested subclasses, and each keeps
 * its payload in readonly fields. Every case constructor is internal, so callers build values
 * through the static New… factories or the LicenseNotSpecified property. They branch on Tag or the
 * Is… properties before reading Item fields. Equality and hashing first match tags and then
 * compare or mix that case's payload, so two values are equal only when the tag and every payload
 * field agree.
 */
namespace Morph.Engine.Licensing.Types {
  using System;
  using System.Collections;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Microsoft.FSharp.Core;

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public class LicenseError : IEquatable<LicenseError>, IStructuralEquatable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int TagValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly LicenseError NotSpecifiedInstance = new LicenseError(0);

    [DebuggerNonUserCode]
    internal LicenseError(int tag) {
      this.TagValue = tag;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static LicenseError LicenseNotSpecified {
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      get {
        return NotSpecifiedInstance;
      }
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static LicenseError NewLicenseInternalError(Exception item) {
      return new LicenseError.LicenseInternalError(item);
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    [DebuggerNonUserCode]
    public static LicenseError NewLicenseKeyError(KeyError item1, string item2) {
      return new LicenseError.LicenseKeyError(item1, item2);
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
    [DebuggerNonUserCode]
    public static LicenseError NewLicenseTokenError(TokenError item) {
      return new LicenseError.LicenseTokenError(item);
    }

    [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
    [DebuggerNonUserCode]
    public static LicenseError NewLicenseValidationError(ValidationError item1, CustomerInfo item2, FSharpOption<string> item3) {
      return new LicenseError.LicenseValidationError(item1, item2, item3);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsLicenseNotSpecified {
      [DebuggerNonUserCode]
      get {
        // Reads Tag rather than testing the runtime type, so the result follows whatever number
        // the constructor stored.
        return this.Tag == 0;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsLicenseInternalError {
      [DebuggerNonUserCode]
      get {
        return this.Tag == 1;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsLicenseKeyError {
      [DebuggerNonUserCode]
      get {
        return this.Tag == 2;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsLicenseTokenError {
      [DebuggerNonUserCode]
      get {
        return this.Tag == 3;
      }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsLicenseValidationError {
      [DebuggerNonUserCode]
      get {
        return this.Tag == 4;
      }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [DebuggerNonUserCode]
    public int Tag {
      [DebuggerNonUserCode]
      get {
        return this.TagValue;
      }
    }

    [DebuggerNonUserCode]
    [SpecialName]
    internal object __DebugDisplay() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicenseError, string>>(
        new PrintfFormat<FSharpFunc<LicenseError, string>, Unit, string, string, string>("%+0.8A"))
        .Invoke(this);
    }

    /// <summary>
    /// Prints the case and its payload with F# '%+A' structured formatting.
    /// </summary>
    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LicenseError, string>>(
        new PrintfFormat<FSharpFunc<LicenseError, string>, Unit, string, string, LicenseError>("%+A"))
        .Invoke(this);
    }

    /// <summary>
    /// Uses the generic structural comparer so the hash agrees with Equals(object), which also
    /// compares structurally. Being sealed, it cannot be overridden by a case subclass, which keeps
    /// that pairing intact.
    /// </summary>
    public override sealed int GetHashCode() {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public int GetHashCode(IEqualityComparer comp) {
      if (!(this is LicenseError licenseError))
        return 0;
      int num1 = 0;
      // Every payload case mixes its fields the same way: h starts at the tag, then each field
      // gives h = -1640531527 + (fieldHash + (h << 6) + (h >> 2)). For a token error, tag 3 gives
      // (3 << 6) + (3 >> 2) = 192 + 0, so the result is -1640531527 + the TokenDetail hash + 192.
      switch (licenseError.Tag) {
        case 1:
          LicenseError.LicenseInternalError licenseInternalError = (LicenseError.LicenseInternalError) licenseError;
          num1 = 1;
          return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Exception>(comp, licenseInternalError.InternalException) + ((num1 << 6) + (num1 >> 2)));
        case 2:
          LicenseError.LicenseKeyError licenseKeyError = (LicenseError.LicenseKeyError) licenseError;
          num1 = 2;
          string str = licenseKeyError.KeyMessage;
          // KeyMessage is hashed with string.GetHashCode, not with comp, and a null message hashes
          // to 0.
          int num3 = str != null ? str.GetHashCode() : 0;
          // The message is folded in first and KeyDetail second, so swapping these steps changes
          // the hash of every key error.
          num1 = -1640531527 + (num3 + ((num1 << 6) + (num1 >> 2)));
          return -1640531527 + (licenseKeyError.KeyDetail.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
        case 3:
          LicenseError.LicenseTokenError licenseTokenError = (LicenseError.LicenseTokenError) licenseError;
          num1 = 3;
          return -1640531527 + (licenseTokenError.TokenDetail.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
        case 4:
          LicenseError.LicenseValidationError validationError = (LicenseError.LicenseValidationError) licenseError;
          num1 = 4;
          FSharpOption<string> fsharpOption = validationError.ValidationNote;
          // The fields are folded from last to first: note, then customer, then validation detail.
          // The option note goes through the generic hash like any other value.
          num1 = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, fsharpOption) + ((num1 << 6) + (num1 >> 2)));
          num1 = -1640531527 + (validationError.CustomerDetail.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
          return -1640531527 + (validationError.ValidationDetail.GetHashCode(comp) + ((num1 << 6) + (num1 >> 2)));
        default:
          // Tag 0 has no payload, so its hash is just the tag, 0.
          return this.TagValue;
      }
    }

    /// <summary>
    /// Structural equality that passes comp into every payload comparison. Tags must match before
    /// the switch runs, so values of different cases are never equal and the casts below cannot
    /// fail.
    /// </summary>
    public bool Equals(LicenseError obj, IEqualityComparer comp) {
      if (this is LicenseError licenseError) {
        if (obj is LicenseError licenseError1 && licenseError.TagValue == licenseError1.TagValue) {
          switch (licenseError.Tag) {
            case 1:
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Exception>(comp, ((LicenseError.LicenseInternalError) licenseError).InternalException, ((LicenseError.LicenseInternalError) licenseError1).InternalException);
            case 2:
              LicenseError.LicenseKeyError licenseKeyError1 = (LicenseError.LicenseKeyError) licenseError;
              LicenseError.LicenseKeyError licenseKeyError2 = (LicenseError.LicenseKeyError) licenseError1;
              // KeyDetail is compared before KeyMessage. The static string.Equals is ordinal and
              // treats two null messages as equal.
              return licenseKeyError1.KeyDetail.Equals(licenseKeyError2.KeyDetail, comp) && string.Equals(licenseKeyError1.KeyMessage, licenseKeyError2.KeyMessage);
            case 3:
              return ((LicenseError.LicenseTokenError) licenseError).TokenDetail.Equals(((LicenseError.LicenseTokenError) licenseError1).TokenDetail, comp);
            case 4:
              LicenseError.LicenseValidationError validationError1 = (LicenseError.LicenseValidationError) licenseError;
              LicenseError.LicenseValidationError validationError2 = (LicenseError.LicenseValidationError) licenseError1;
              // All three fields must match. The option note is compared through comp, so None
              // equals only None.
              return validationError1.ValidationDetail.Equals(validationError2.ValidationDetail, comp) && validationError1.CustomerDetail.Equals(validationError2.CustomerDetail, comp) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, validationError1.ValidationNote, validationError2.ValidationNote);
            default:
              // Two LicenseNotSpecified values carry nothing to compare, so matching tags alone
              // make them equal.
              return true;
          }
        }
        else
          return false;
      }
      else
        return obj == null;
    }

    public override sealed bool Equals(object obj) {
      // A null or non-LicenseError argument becomes null through the as cast, and the typed
      // overload then returns false.
      return this.Equals(obj as LicenseError);
    }

    /// <summary>
    /// Has the same shape as the comparer overload but calls each payload's parameterless Equals
    /// and the F# ER equality. This is the method IEquatable and Equals(object) reach.
    /// </summary>
    public bool Equals(LicenseError obj) {
      if (this is LicenseError licenseError) {
        if (obj is LicenseError licenseError1 && licenseError.TagValue == licenseError1.TagValue) {
          switch (licenseError.Tag) {
            case 1:
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Exception>(((LicenseError.LicenseInternalError) licenseError).InternalException, ((LicenseError.LicenseInternalError) licenseError1).InternalException);
            case 2:
              LicenseError.LicenseKeyError licenseKeyError1 = (LicenseError.LicenseKeyError) licenseError;
              LicenseError.LicenseKeyError licenseKeyError2 = (LicenseError.LicenseKeyError) licenseError1;
              return licenseKeyError1.KeyDetail.Equals(licenseKeyError2.KeyDetail) && string.Equals(licenseKeyError1.KeyMessage, licenseKeyError2.KeyMessage);
            case 3:
              return ((LicenseError.LicenseTokenError) licenseError).TokenDetail.Equals(((LicenseError.LicenseTokenError) licenseError1).TokenDetail);
            case 4:
              LicenseError.LicenseValidationError validationError1 = (LicenseError.LicenseValidationError) licenseError;
              LicenseError.LicenseValidationError validationError2 = (LicenseError.LicenseValidationError) licenseError1;
              return validationError1.ValidationDetail.Equals(validationError2.ValidationDetail) && validationError1.CustomerDetail.Equals(validationError2.CustomerDetail) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(validationError1.ValidationNote, validationError2.ValidationNote);
            default:
              return true;
          }
        }
        else
          return false;
      }
      else
        return obj == null;
    }

    public bool Equals(object obj, IEqualityComparer comp) {
      // Entry point for IStructuralEquatable. Anything that is not a LicenseError, including null,
      // is unequal.
      if (obj is LicenseError obj1)
        return this.Equals(obj1, comp);
      else
        return false;
    }

    [SpecialName]
    internal sealed class LicenseKeyErrorProxy {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal LicenseError.LicenseKeyError KeyErrorCase;

      [DebuggerNonUserCode]
      public LicenseKeyErrorProxy(LicenseError.LicenseKeyError errorCase) {
        this.KeyErrorCase = errorCase;
      }
    }

    [SpecialName]
    internal sealed class LicenseInternalErrorProxy {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal LicenseError.LicenseInternalError InternalErrorCase;

      [DebuggerNonUserCode]
      public LicenseInternalErrorProxy(LicenseError.LicenseInternalError errorCase) {
        this.InternalErrorCase = errorCase;
      }
    }

    [SpecialName]
    internal sealed class LicenseTokenErrorProxy {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal LicenseError.LicenseTokenError TokenErrorCase;

      [DebuggerNonUserCode]
      public LicenseTokenErrorProxy(LicenseError.LicenseTokenError errorCase) {
        this.TokenErrorCase = errorCase;
      }
    }

    [SpecialName]
    internal sealed class LicenseValidationErrorProxy {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal LicenseError.LicenseValidationError ValidationErrorCase;

      [DebuggerNonUserCode]
      public LicenseValidationErrorProxy(LicenseError.LicenseValidationError errorCase) {
        this.ValidationErrorCase = errorCase;
      }
    }

    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof(LicenseError.LicenseInternalErrorProxy))]
    [SpecialName]
    public class LicenseInternalError : LicenseError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Exception InternalException;

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public Exception Item {
        [DebuggerNonUserCode]
        get {
          return this.InternalException;
        }
      }

      [DebuggerNonUserCode]
      internal LicenseInternalError(Exception item)
        : base(1) {
        this.InternalException = item;
      }
    }

    [DebuggerTypeProxy(typeof(LicenseError.LicenseKeyErrorProxy))]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [SpecialName]
    public class LicenseKeyError : LicenseError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly KeyError KeyDetail;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string KeyMessage;

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      public KeyError Item1 {
        [DebuggerNonUserCode]
        get {
          return this.KeyDetail;
        }
      }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      public string Item2 {
        [DebuggerNonUserCode]
        get {
          return this.KeyMessage;
        }
      }

      [DebuggerNonUserCode]
      internal LicenseKeyError(KeyError item1, string item2)
        : base(2) {
        this.KeyDetail = item1;
        this.KeyMessage = item2;
      }
    }

    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [SpecialName]
    [DebuggerTypeProxy(typeof(LicenseError.LicenseTokenErrorProxy))]
    [Serializable]
    public class LicenseTokenError : LicenseError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly TokenError TokenDetail;

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
      public TokenError Item {
        [DebuggerNonUserCode]
        get {
          return this.TokenDetail;
        }
      }

      [DebuggerNonUserCode]
      internal LicenseTokenError(TokenError item)
        : base(3) {
        this.TokenDetail = item;
      }
    }

    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof(LicenseError.LicenseValidationErrorProxy))]
    [SpecialName]
    [Serializable]
    public class LicenseValidationError : LicenseError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ValidationError ValidationDetail;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly CustomerInfo CustomerDetail;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<string> ValidationNote;

      [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
      [DebuggerNonUserCode]
      public ValidationError Item1 {
        [DebuggerNonUserCode]
        get {
          return this.ValidationDetail;
        }
      }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 4, 1)]
      public CustomerInfo Item2 {
        [DebuggerNonUserCode]
        get {
          return this.CustomerDetail;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 4, 2)]
      [DebuggerNonUserCode]
      public FSharpOption<string> Item3 {
        [DebuggerNonUserCode]
        get {
          return this.ValidationNote;
        }
      }

      [DebuggerNonUserCode]
      internal LicenseValidationError(ValidationError item1, CustomerInfo item2, FSharpOption<string> item3)
        : base(4) {
        this.ValidationDetail = item1;
        this.CustomerDetail = item2;
        this.ValidationNote = item3;
      }
    }
  }
}
