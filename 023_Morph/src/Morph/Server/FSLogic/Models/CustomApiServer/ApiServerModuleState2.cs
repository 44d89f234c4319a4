/*
 * Models the state of a custom API server module as a closed set of five cases: Loading with an
 * environment, Operating with an operational set, Reloading with a new environment plus an
 * operational set, Disabled, and Fatal with an error. Each case is a nested subclass that passes a
 * fixed integer tag to the base constructor, and the Is* properties, hashing and equality all
 * branch on that tag. Outside this assembly, values come only from the static New* factories or
 * the shared Disabled instance, because every constructor is internal. Equality and hashing are
 * structural: a tag match plus equal payload fields.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
  /// <summary>
  /// Acts as the base of the five case subclasses. Callers tell cases apart through Tag or the Is*
  /// properties, or by type-testing against the nested classes.
  /// </summary>
  [Serializable, CompilationMapping(SourceConstructFlags.SumType)]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), DebuggerDisplay("{__DebugDisplay(),nq}"), RequireQualifiedAccess]
  public class ApiServerModuleState2 : IEquatable<ApiServerModuleState2>, IStructuralEquatable
  {
    /// <summary>
    /// Holds the case number 0 to 4, set once by the constructor. It must agree with the concrete
    /// subclass, because the equality and hash switches cast this instance to the subclass that
    /// matches the tag.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;

    /// <summary>
    /// Disabled carries no data, so a single instance is created when the type is initialised and
    /// handed out by the Disabled property.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly ApiServerModuleState2 _unique_Disabled = new ApiServerModuleState2(3);

    /// <summary>
    /// Only stores the tag. Each subclass passes its own constant, and the singleton is built here
    /// with tag 3.
    /// </summary>
    [DebuggerNonUserCode]
    internal ApiServerModuleState2(int _tag)
    {
      this._tag = _tag;
    }

    /// <summary>
    /// Wraps the environment in a Loading instance with tag 0. The argument is stored as given,
    /// with no null check.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static ApiServerModuleState2 NewLoading(ApiServerEnvironment _currentEnvironment)
    {
      return new ApiServerModuleState2.Loading(_currentEnvironment);
    }

    /// <summary>
    /// Compares the stored tag rather than testing the runtime type, so it relies on subclasses
    /// passing the correct tag.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public bool IsLoading
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 0;
      }
    }

    /// <summary>
    /// Creates an Operating case with tag 1 that holds the given operational set.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static ApiServerModuleState2 NewOperating(ApiServerModuleOperationalSet _op)
    {
      return new ApiServerModuleState2.Operating(_op);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public bool IsOperating
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 1;
      }
    }

    /// <summary>
    /// Creates a Reloading case with tag 2. Both arguments take part in equality and hashing.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    public static ApiServerModuleState2 NewReloading(ApiServerEnvironment _newEnvironment, ApiServerModuleOperationalSet _op)
    {
      return new ApiServerModuleState2.Reloading(_newEnvironment, _op);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public bool IsReloading
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 2;
      }
    }

    /// <summary>
    /// Returns the same shared instance on every call, so reference comparison also works for
    /// Disabled values obtained here.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static ApiServerModuleState2 Disabled
    {
      [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
      get
      {
        return _unique_Disabled;
      }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public bool IsDisabled
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 3;
      }
    }

    /// <summary>
    /// Creates a Fatal case with tag 4. Its equality and hashing defer to
    /// ApiServerModuleFatalError's own methods.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
    public static ApiServerModuleState2 NewFatal(ApiServerModuleFatalError _fatalError)
    {
      return new ApiServerModuleState2.Fatal(_fatalError);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public bool IsFatal
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Tag == 4;
      }
    }

    /// <summary>
    /// Exposes the case number used by every switch in this type: 0 Loading, 1 Operating, 2
    /// Reloading, 3 Disabled, 4 Fatal.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public int Tag
    {
      [DebuggerNonUserCode]
      get
      {
        return this._tag;
      }
    }

    /// <summary>
    /// Feeds the debugger display through the F# structured "%A" printer with a size-limiting
    /// format, so large payloads stay short in watch windows.
    /// </summary>
    [SpecialName, DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ApiServerModuleState2, string>>(new PrintfFormat<FSharpFunc<ApiServerModuleState2, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
    }

    /// <summary>
    /// Formats the case name and its fields with the F# "%+A" structured printer.
    /// </summary>
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ApiServerModuleState2, string>>(new PrintfFormat<FSharpFunc<ApiServerModuleState2, string>, Unit, string, string, ApiServerModuleState2>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Starts from the tag, then folds in each payload hash with the step h = C + fieldHash + (h
    /// &lt;&lt; 6) + (h &gt;&gt; 2), where C is the constant shown. For Loading, h starts at 0, so
    /// the shift term is 0 and the result is C plus the environment hash.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this == null)
        return 0;
      int num = 0;
      switch (this.Tag)
      {
        case 0:
          ApiServerModuleState2.Loading loading = (ApiServerModuleState2.Loading) this;
          num = 0;
          // Because num is 0, the term (num << 6) + (num >> 2) is 0 and only the environment hash
          // and the constant remain.
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiServerEnvironment>(comp, loading._currentEnvironment) + ((num << 6) + (num >> 2));
          return num;
        case 1:
          ApiServerModuleState2.Operating operating = (ApiServerModuleState2.Operating) this;
          num = 1;
          // For tag 1, the term (1 << 6) + (1 >> 2) gives 64 + 0 = 64, which sets Operating apart
          // from Loading when the payload hashes collide.
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiServerModuleOperationalSet>(comp, operating._op) + ((num << 6) + (num >> 2));
          return num;
        case 2:
          ApiServerModuleState2.Reloading reloading = (ApiServerModuleState2.Reloading) this;
          num = 2;
          // Tag 2 contributes 128 + 0. The operational set is folded in first, then the
          // environment, so swapping field values changes the result.
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiServerModuleOperationalSet>(comp, reloading._op) + ((num << 6) + (num >> 2));
          // The second step shifts the previous result: (num << 6) + (num >> 2) on the first
          // step's value, then adds the environment hash and the constant.
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiServerEnvironment>(comp, reloading._newEnvironment) + ((num << 6) + (num >> 2));
          return num;
        case 4:
          ApiServerModuleState2.Fatal fatal = (ApiServerModuleState2.Fatal) this;
          num = 4;
          // Tag 4 contributes 256 + 1 = 257. The fatal error hashes itself with the same comparer,
          // so custom comparers reach into the error's fields.
          num = -1640531527 + fatal._fatalError.GetHashCode(comp) + ((num << 6) + (num >> 2));
          return num;
        // Only Disabled reaches this branch, because tags 0, 1, 2 and 4 each return above. With no
        // payload, its hash is simply its tag, 3.
        default:
          return this._tag;
      }
    }

    /// <summary>
    /// Uses F#'s generic equality comparer, so the hash agrees with the structural Equals overloads
    /// below.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// First requires the same type and the same tag, then compares payload fields pairwise with
    /// the supplied comparer. For Reloading, both fields must match.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      if (this == null)
        return obj == null;
      // A null obj or a different type fails the pattern, and a tag mismatch rejects different
      // cases before any cast, so the casts below cannot fail on tag.
      if (!(obj is ApiServerModuleState2 otherApiServerModuleState2) || this._tag != otherApiServerModuleState2._tag)
        return false;
      switch (this.Tag)
      {
        case 0:
          ApiServerModuleState2.Loading loading1 = (ApiServerModuleState2.Loading) this;
          ApiServerModuleState2.Loading loading2 = (ApiServerModuleState2.Loading) otherApiServerModuleState2;
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ApiServerEnvironment>(comp, loading1._currentEnvironment, loading2._currentEnvironment);
        case 1:
          ApiServerModuleState2.Operating operating1 = (ApiServerModuleState2.Operating) this;
          ApiServerModuleState2.Operating operating2 = (ApiServerModuleState2.Operating) otherApiServerModuleState2;
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ApiServerModuleOperationalSet>(comp, operating1._op, operating2._op);
        case 2:
          ApiServerModuleState2.Reloading reloading1 = (ApiServerModuleState2.Reloading) this;
          ApiServerModuleState2.Reloading reloading2 = (ApiServerModuleState2.Reloading) otherApiServerModuleState2;
          // The && short-circuits: if the environments differ, the operational sets are not
          // compared.
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ApiServerEnvironment>(comp, reloading1._newEnvironment, reloading2._newEnvironment) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ApiServerModuleOperationalSet>(comp, reloading1._op, reloading2._op);
        case 4:
          ApiServerModuleState2.Fatal fatal1 = (ApiServerModuleState2.Fatal) this;
          ApiServerModuleState2.Fatal fatal2 = (ApiServerModuleState2.Fatal) otherApiServerModuleState2;
          ApiServerModuleFatalError fatalError1 = fatal1._fatalError;
          ApiServerModuleFatalError fatalError2 = fatal2._fatalError;
          // Passes the same comparer down to the fatal error, so comparer-specific rules also
          // apply inside it.
          return fatalError1.Equals((object) fatalError2, comp);
        // Only Disabled arrives here, and two Disabled values with matching tags are equal.
        default:
          return true;
      }
    }

    /// <summary>
    /// Mirrors the comparer overload but uses F#'s ER equality for payloads, where a floating-point
    /// NaN counts as equal to itself. This keeps Equals consistent with GetHashCode for use as
    /// dictionary keys.
    /// </summary>
    public bool Equals(ApiServerModuleState2 obj)
    {
      if (this == null)
        return obj == null;
      if (obj == null || this._tag != obj._tag)
        return false;
      switch (this.Tag)
      {
        case 0:
          ApiServerModuleState2.Loading loading1 = (ApiServerModuleState2.Loading) this;
          ApiServerModuleState2.Loading loading2 = (ApiServerModuleState2.Loading) obj;
          // Two Loading states are equal when their current environments are structurally equal,
          // even if they are different instances.
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiServerEnvironment>(loading1._currentEnvironment, loading2._currentEnvironment);
        case 1:
          ApiServerModuleState2.Operating operating1 = (ApiServerModuleState2.Operating) this;
          ApiServerModuleState2.Operating operating2 = (ApiServerModuleState2.Operating) obj;
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiServerModuleOperationalSet>(operating1._op, operating2._op);
        case 2:
          ApiServerModuleState2.Reloading reloading1 = (ApiServerModuleState2.Reloading) this;
          ApiServerModuleState2.Reloading reloading2 = (ApiServerModuleState2.Reloading) obj;
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiServerEnvironment>(reloading1._newEnvironment, reloading2._newEnvironment) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiServerModuleOperationalSet>(reloading1._op, reloading2._op);
        case 4:
          ApiServerModuleState2.Fatal fatal1 = (ApiServerModuleState2.Fatal) this;
          ApiServerModuleState2.Fatal fatal2 = (ApiServerModuleState2.Fatal) obj;
          // Uses the fatal error's typed Equals with no comparer, matching the ER semantics of
          // this overload.
          return fatal1._fatalError.Equals(fatal2._fatalError);
        default:
          return true;
      }
    }

    /// <summary>
    /// Any object that is not an ApiServerModuleState2, null included, returns false. Otherwise the
    /// typed overload decides.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      return obj is ApiServerModuleState2 otherApiServerModuleState2 && this.Equals(otherApiServerModuleState2);
    }

    /// <summary>
    /// The Loading case, tag 0. The debugger shows its fields through LoadingDebugProxy.
    /// </summary>
    [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof (ApiServerModuleState2.LoadingDebugProxy)), SpecialName]
    public class Loading : ApiServerModuleState2
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ApiServerEnvironment _currentEnvironment;

      /// <summary>
      /// Hard-wires tag 0 so the base switches cast to Loading for this instance.
      /// </summary>
      [DebuggerNonUserCode]
      internal Loading(ApiServerEnvironment _currentEnvironment) : base(0)
      {
        this._currentEnvironment = _currentEnvironment;
      }

      [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      public ApiServerEnvironment currentEnvironment
      {
        [DebuggerNonUserCode]
        get
        {
          return this._currentEnvironment;
        }
      }
    }

    /// <summary>
    /// The Operating case, tag 1, which holds one operational set.
    /// </summary>
    [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof (ApiServerModuleState2.OperatingDebugProxy)), SpecialName]
    public class Operating : ApiServerModuleState2
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ApiServerModuleOperationalSet _op;

      [DebuggerNonUserCode]
      internal Operating(ApiServerModuleOperationalSet _op) : base(1)
      {
        this._op = _op;
      }

      [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public ApiServerModuleOperationalSet op
      {
        [DebuggerNonUserCode]
        get
        {
          return this._op;
        }
      }
    }

    /// <summary>
    /// The Reloading case, tag 2, which carries both a new environment and an operational set.
    /// </summary>
    [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof (ApiServerModuleState2.ReloadingDebugProxy)), SpecialName]
    public class Reloading : ApiServerModuleState2
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ApiServerEnvironment _newEnvironment;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ApiServerModuleOperationalSet _op;

      /// <summary>
      /// The field order here, environment then set, matches the field indexes 0 and 1 declared on
      /// the properties below.
      /// </summary>
      [DebuggerNonUserCode]
      internal Reloading(ApiServerEnvironment _newEnvironment, ApiServerModuleOperationalSet _op) : base(2)
      {
        this._newEnvironment = _newEnvironment;
        this._op = _op;
      }

      [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      public ApiServerEnvironment newEnvironment
      {
        [DebuggerNonUserCode]
        get
        {
          return this._newEnvironment;
        }
      }

      [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      public ApiServerModuleOperationalSet op
      {
        [DebuggerNonUserCode]
        get
        {
          return this._op;
        }
      }
    }

    /// <summary>
    /// The Fatal case, tag 4. Its hash and equality delegate to the error object.
    /// </summary>
    [Serializable, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof (ApiServerModuleState2.FatalDebugProxy)), SpecialName]
    public class Fatal : ApiServerModuleState2
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ApiServerModuleFatalError _fatalError;

      [DebuggerNonUserCode]
      internal Fatal(ApiServerModuleFatalError _fatalError) : base(4)
      {
        this._fatalError = _fatalError;
      }

      [CompilationMapping(SourceConstructFlags.Field, 4, 0), DebuggerNonUserCode]
      public ApiServerModuleFatalError fatalError
      {
        [DebuggerNonUserCode]
        get
        {
          return this._fatalError;
        }
      }
    }

    /// <summary>
    /// Stands in for a Loading value in the debugger, so the watch window lists the readable
    /// currentEnvironment property instead of the hidden backing field.
    /// </summary>
    [SpecialName]
    internal class LoadingDebugProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ApiServerModuleState2.Loading _obj;

      [DebuggerNonUserCode]
      public LoadingDebugProxy(ApiServerModuleState2.Loading obj)
      {
        this._obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0, 0), DebuggerNonUserCode]
      public ApiServerEnvironment currentEnvironment
      {
        [DebuggerNonUserCode]
        get
        {
          return this._obj._currentEnvironment;
        }
      }
    }

    [SpecialName]
    internal class OperatingDebugProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ApiServerModuleState2.Operating _obj;

      [DebuggerNonUserCode]
      public OperatingDebugProxy(ApiServerModuleState2.Operating obj)
      {
        this._obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 1, 0), DebuggerNonUserCode]
      public ApiServerModuleOperationalSet op
      {
        [DebuggerNonUserCode]
        get
        {
          return this._obj._op;
        }
      }
    }

    /// <summary>
    /// Shows both Reloading payload fields to the debugger by reading the wrapped object's internal
    /// fields directly.
    /// </summary>
    [SpecialName]
    internal class ReloadingDebugProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ApiServerModuleState2.Reloading _obj;

      [DebuggerNonUserCode]
      public ReloadingDebugProxy(ApiServerModuleState2.Reloading obj)
      {
        this._obj = obj;
      }

      [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      public ApiServerEnvironment newEnvironment
      {
        [DebuggerNonUserCode]
        get
        {
          return this._obj._newEnvironment;
        }
      }

      [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 2, 1)]
      public ApiServerModuleOperationalSet op
      {
        [DebuggerNonUserCode]
        get
        {
          return this._obj._op;
        }
      }
    }

    /// <summary>
    /// Shows the Fatal payload to the debugger. It holds a reference to the wrapped value and
    /// stores no data of its own.
    /// </summary>
    [SpecialName]
    internal class FatalDebugProxy
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ApiServerModuleState2.Fatal _obj;

      [DebuggerNonUserCode]
      public FatalDebugProxy(ApiServerModuleState2.Fatal obj)
      {
        this._obj = obj;
      }

      [CompilationMapping(SourceConstructFlags.Field, 4, 0), DebuggerNonUserCode]
      public ApiServerModuleFatalError fatalError
      {
        [DebuggerNonUserCode]
        get
        {
          return this._obj._fatalError;
        }
      }
    }
  }
}
