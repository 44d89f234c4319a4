/*
 * Models an invalid-function-usage error as a closed set of three cases, each holding one string:
 * a function name for a call whose last parameter is not constant, or an unknown keyword found in
 * metadata or in the system. The abstract base exposes a numeric Tag and Is* tests that classify
 * an instance by its runtime case, and New* factory methods that build the cases. Equality,
 * hashing and ordering first compare the case tag and then the single string with ordinal rules.
 * The nested proxy classes and the __DebugDisplay method only shape what a debugger shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Library
{
  /// <summary>
  /// Abstract base of the three cases, marked through FSharp.Core's CompilationMapping as a sum
  /// type. It implements generic and structural equality and comparison, so values can serve as
  /// dictionary keys, in sorted collections and in F# structural comparisons. Equality is by value,
  /// not by reference.
  /// </summary>
  [Serializable]
  [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public abstract class InvalidFunctionUsageError : global::System.IEquatable<global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError>, global::System.Collections.IStructuralEquatable, global::System.IComparable<global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Internal, so code outside this assembly cannot derive further cases. Together with the
    /// internal case constructors, this means outside callers can only build instances through the
    /// New* factory methods.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::TypeMemberAccess(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError))]
    internal InvalidFunctionUsageError()
    {
    }

    /// <summary>
    /// Numeric case index that the comparison and equality methods rely on. It is hidden from
    /// debugger views because the case type and its field already identify the value.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        InvalidFunctionUsageError invalidFunctionUsageError = this;
        // SystemUnknownKeyword gives 2, MetaDataUnknownKeyword gives 1, and any other instance
        // gives 0. These numbers match the case indices in the CompilationMapping attributes on
        // NewFunctionCallWithNonConstantLastParameter (0), NewMetaDataUnknownKeyword (1) and
        // NewSystemUnknownKeyword (2).
        return (!(invalidFunctionUsageError is global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError.SystemUnknownKeyword)) ? ((!(invalidFunctionUsageError is global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError.MetaDataUnknownKeyword)) ? 0 : 1) : 2;
      }
    }

    /// <summary>
    /// Type test for the non-constant-last-parameter case. It is true exactly when Tag is 0 for the
    /// three cases shown here.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsFunctionCallWithNonConstantLastParameter
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter;
      }
    }

    /// <summary>
    /// Type test for the metadata keyword case, which corresponds to Tag 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsMetaDataUnknownKeyword
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is InvalidFunctionUsageError.MetaDataUnknownKeyword;
      }
    }

    /// <summary>
    /// Type test for the system keyword case, which corresponds to Tag 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool IsSystemUnknownKeyword
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      get
      {
        return this is InvalidFunctionUsageError.SystemUnknownKeyword;
      }
    }

    /// <summary>
    /// Called by the DebuggerDisplay attribute; the ",nq" there makes the debugger show the result
    /// without surrounding quotes. It formats this instance with FSharp.Core's printf machinery,
    /// using a format string taken from FormatStringSource.awh with a fixed argument.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.SpecialName]
    internal object __DebugDisplay() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<InvalidFunctionUsageError, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<InvalidFunctionUsageError, string>, Unit, string, string, string>(global::FormatStringSource.awh(-1288353684))).Invoke(this);

    /// <summary>
    /// Formats through the same printf path as __DebugDisplay but with another format string from
    /// FormatStringSource.awh. Here the format is typed to take the instance itself as its final
    /// argument.
    /// </summary>
    public override string ToString() => global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<InvalidFunctionUsageError, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<InvalidFunctionUsageError, string>, Unit, string, string, InvalidFunctionUsageError>(global::FormatStringSource.awh(-1288353767))).Invoke(this);

    /// <summary>
    /// Orders first by case and then by the case's string. Null sorts before any instance, and two
    /// nulls compare as 0. A non-null argument against this instance returns 1 when the argument is
    /// null.
    /// </summary>
    public int CompareTo(InvalidFunctionUsageError obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          InvalidFunctionUsageError invalidFunctionUsageError = this;
          // Recomputes the same 0/1/2 mapping as Tag for both sides, so cases can be ordered
          // without calling through the property.
          int num1 = invalidFunctionUsageError is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          InvalidFunctionUsageError invalidFunctionUsageError1 = obj;
          int num2 = invalidFunctionUsageError1 is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError1 is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          // With different cases the result is the plain tag difference. For example, a
          // MetaDataUnknownKeyword (1) against a SystemUnknownKeyword (2) gives -1, and a
          // SystemUnknownKeyword against a FunctionCallWithNonConstantLastParameter (0) gives 2.
          if (num1 == num2)
          {
            switch (this)
            {
              // The default label shares this branch, so any instance with tag 0 is cast to
              // FunctionCallWithNonConstantLastParameter. Equal tags guarantee that the cast of
              // obj matches the cast of this.
              case InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter _:
              default:
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter1 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) this;
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter2 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) obj;
                // Ordinal comparison looks only at character codes, so the result does not depend
                // on culture and is case-sensitive. For example, "abc" against "abd" is negative,
                // and a null name sorts before any non-null name.
                return string.CompareOrdinal(constantLastParameter1._functionName, constantLastParameter2._functionName);
              case InvalidFunctionUsageError.MetaDataUnknownKeyword _:
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword1 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) this;
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword2 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) obj;
                return string.CompareOrdinal(metaDataUnknownKeyword1._keyword, metaDataUnknownKeyword2._keyword);
              case InvalidFunctionUsageError.SystemUnknownKeyword _:
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword1 = (InvalidFunctionUsageError.SystemUnknownKeyword) this;
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword2 = (InvalidFunctionUsageError.SystemUnknownKeyword) obj;
                return string.CompareOrdinal(systemUnknownKeyword1._keyword, systemUnknownKeyword2._keyword);
            }
          }
          else
            return num1 - num2;
        }
        else
          return 1;
      }
      else
        return obj != null ? -1 : 0;
    }

    /// <summary>
    /// Non-generic entry point. The explicit cast throws InvalidCastException when obj is not an
    /// InvalidFunctionUsageError, while a null obj passes the cast and yields 1.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((InvalidFunctionUsageError) obj);

    /// <summary>
    /// Structural comparison used by IStructuralComparable callers. It follows the same
    /// tag-then-ordinal-string rule as CompareTo(InvalidFunctionUsageError), comparing the strings
    /// with string.CompareOrdinal.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      // Casts before the null checks, so an argument of another type throws InvalidCastException
      // here. A null argument survives the cast and reaches the null branch, which returns 1.
      InvalidFunctionUsageError invalidFunctionUsageError1 = (InvalidFunctionUsageError) obj;
      if (this != null)
      {
        if (invalidFunctionUsageError1 != null)
        {
          InvalidFunctionUsageError invalidFunctionUsageError2 = this;
          int num1 = invalidFunctionUsageError2 is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError2 is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          InvalidFunctionUsageError invalidFunctionUsageError3 = invalidFunctionUsageError1;
          int num2 = invalidFunctionUsageError3 is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError3 is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          if (num1 == num2)
          {
            switch (this)
            {
              case InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter _:
              default:
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter1 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) this;
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter2 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) invalidFunctionUsageError1;
                return string.CompareOrdinal(constantLastParameter1._functionName, constantLastParameter2._functionName);
              case InvalidFunctionUsageError.MetaDataUnknownKeyword _:
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword1 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) this;
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword2 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) invalidFunctionUsageError1;
                return string.CompareOrdinal(metaDataUnknownKeyword1._keyword, metaDataUnknownKeyword2._keyword);
              case InvalidFunctionUsageError.SystemUnknownKeyword _:
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword1 = (InvalidFunctionUsageError.SystemUnknownKeyword) this;
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword2 = (InvalidFunctionUsageError.SystemUnknownKeyword) invalidFunctionUsageError1;
                return string.CompareOrdinal(systemUnknownKeyword1._keyword, systemUnknownKeyword2._keyword);
            }
          }
          else
            return num1 - num2;
        }
        else
          return 1;
      }
      else
        return invalidFunctionUsageError1 != null ? -1 : 0;
    }

    /// <summary>
    /// Hash is a fixed constant plus the string's hash plus a per-case offset derived from the tag.
    /// Because of the offset, cases holding the same string usually hash differently. A null string
    /// contributes 0.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        int num1 = 0;
        switch (this)
        {
          case InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter _:
            InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) this;
            int num2 = 0;
            // Tag is 0 here, so the offset (0 << 6) + (0 >> 2) is 0. A null name therefore hashes
            // to exactly -1640531527.
            int num3 = -1640531527 + (constantLastParameter._functionName == null ? 0 : constantLastParameter._functionName.GetHashCode()) + ((num2 << 6) + (num2 >> 2));
            return num3;
          case InvalidFunctionUsageError.MetaDataUnknownKeyword _:
            // Offset for tag 1 is (1 << 6) + (1 >> 2) = 64 + 0 = 64. A null keyword therefore
            // hashes to -1640531527 + 64 = -1640531463.
            int num4 = -1640531527 + (((InvalidFunctionUsageError.MetaDataUnknownKeyword) this)._keyword == null ? 0 : ((InvalidFunctionUsageError.MetaDataUnknownKeyword) this)._keyword.GetHashCode()) + ((1 << 6) + (1 >> 2));
            return num4;
          case InvalidFunctionUsageError.SystemUnknownKeyword _:
            // Offset for tag 2 is (2 << 6) + (2 >> 2) = 128 + 0 = 128. A null keyword therefore
            // hashes to -1640531527 + 128 = -1640531399.
            int num5 = -1640531527 + (((InvalidFunctionUsageError.SystemUnknownKeyword) this)._keyword == null ? 0 : ((InvalidFunctionUsageError.SystemUnknownKeyword) this)._keyword.GetHashCode()) + ((2 << 6) + (2 >> 2));
            return num5;
          // Reached only by an instance that is none of the three case types; its hash is 0.
          default:
            return num1;
        }
      }
      else
        return 0;
    }

    /// <summary>
    /// Sealed so that no case can change hashing away from the structural rule above. It uses
    /// FSharp.Core's GenericEqualityComparer as the comparer argument.
    /// </summary>
    public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Structural equality: both sides must have the same tag and equal strings. Instances of
    /// different cases are never equal, even when they hold the same text.
    /// </summary>
    public bool Equals(InvalidFunctionUsageError obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          InvalidFunctionUsageError invalidFunctionUsageError1 = this;
          int num1 = invalidFunctionUsageError1 is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError1 is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          int num2;
          InvalidFunctionUsageError invalidFunctionUsageError2 = obj;
          num2 = invalidFunctionUsageError2 is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError2 is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          // A tag mismatch returns false before any cast. This is why the casts of obj below
          // always succeed.
          if (num1 == num2)
          {
            InvalidFunctionUsageError invalidFunctionUsageError3 = this;
            switch (invalidFunctionUsageError3)
            {
              case InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter _:
              default:
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter1 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) this;
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter2 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) obj;
                // Static string.Equals compares ordinally and treats two nulls as equal. Two
                // FunctionCallWithNonConstantLastParameter values with null names are therefore
                // equal, which matches their identical hashes.
                return string.Equals(constantLastParameter1._functionName, constantLastParameter2._functionName);
              case InvalidFunctionUsageError.MetaDataUnknownKeyword _:
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword1 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) this;
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword2 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) obj;
                return string.Equals(metaDataUnknownKeyword1._keyword, metaDataUnknownKeyword2._keyword);
              case InvalidFunctionUsageError.SystemUnknownKeyword _:
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword1 = (InvalidFunctionUsageError.SystemUnknownKeyword) this;
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword2 = (InvalidFunctionUsageError.SystemUnknownKeyword) obj;
                return string.Equals(systemUnknownKeyword1._keyword, systemUnknownKeyword2._keyword);
            }
          }
          else
            return false;
        }
        else
          return false;
      }
      else
        return obj == null;
    }

    /// <summary>
    /// Non-generic IStructuralEquatable entry. An argument that is null or of another type gives
    /// false rather than throwing, because of the "as" cast.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      InvalidFunctionUsageError invalidFunctionUsageError = obj as InvalidFunctionUsageError;
      return invalidFunctionUsageError != null && this.Equals(invalidFunctionUsageError, comp);
    }

    /// <summary>
    /// IEquatable implementation with the same tag-then-ordinal-string rule as the comparer
    /// overload. This keeps it consistent with GetHashCode: equal values share a tag and a string,
    /// so they share a hash.
    /// </summary>
    public bool Equals(InvalidFunctionUsageError obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          InvalidFunctionUsageError invalidFunctionUsageError1 = this;
          int num1 = invalidFunctionUsageError1 is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError1 is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          int num2;
          InvalidFunctionUsageError invalidFunctionUsageError2 = obj;
          num2 = invalidFunctionUsageError2 is InvalidFunctionUsageError.SystemUnknownKeyword ? 2 : (invalidFunctionUsageError2 is InvalidFunctionUsageError.MetaDataUnknownKeyword ? 1 : 0);
          if (num1 == num2)
          {
            InvalidFunctionUsageError invalidFunctionUsageError3 = this;
            switch (invalidFunctionUsageError3)
            {
              case InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter _:
              default:
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter1 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) this;
                InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter constantLastParameter2 = (InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter) obj;
                return string.Equals(constantLastParameter1._functionName, constantLastParameter2._functionName);
              case InvalidFunctionUsageError.MetaDataUnknownKeyword _:
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword1 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) this;
                InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword2 = (InvalidFunctionUsageError.MetaDataUnknownKeyword) obj;
                return string.Equals(metaDataUnknownKeyword1._keyword, metaDataUnknownKeyword2._keyword);
              case InvalidFunctionUsageError.SystemUnknownKeyword _:
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword1 = (InvalidFunctionUsageError.SystemUnknownKeyword) this;
                InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword2 = (InvalidFunctionUsageError.SystemUnknownKeyword) obj;
                return string.Equals(systemUnknownKeyword1._keyword, systemUnknownKeyword2._keyword);
            }
          }
          else
            return false;
        }
        else
          return false;
      }
      else
        return obj == null;
    }

    /// <summary>
    /// Sealed so that every case uses the same value equality. A null or foreign object yields
    /// false through the "as" cast.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      InvalidFunctionUsageError obj1 = obj as InvalidFunctionUsageError;
      return obj1 != null && this.Equals(obj1);
    }

    /// <summary>
    /// Factory for case 0; the given name is stored unchanged, and null is accepted.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    public static InvalidFunctionUsageError NewFunctionCallWithNonConstantLastParameter(
      string _functionName)
    {
      return new InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter(_functionName);
    }

    /// <summary>
    /// Factory for case 1, the metadata keyword case; the keyword is stored unchanged.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    public static InvalidFunctionUsageError NewMetaDataUnknownKeyword(string _keyword) => new InvalidFunctionUsageError.MetaDataUnknownKeyword(_keyword);

    /// <summary>
    /// Factory for case 2, the system keyword case; the keyword is stored unchanged.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
    public static InvalidFunctionUsageError NewSystemUnknownKeyword(string _keyword) => new InvalidFunctionUsageError.SystemUnknownKeyword(_keyword);

    /// <summary>
    /// Case for a function call whose last parameter is not constant; it holds the function's name.
    /// The debugger shows it through FunctionCallProxy and formats it with __DebugDisplay.
    /// </summary>
    [Serializable]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof (InvalidFunctionUsageError.FunctionCallProxy))]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class FunctionCallWithNonConstantLastParameter : InvalidFunctionUsageError
    {
      /// <summary>
      /// Read directly by CompareTo, Equals and GetHashCode on the base class. Because it is
      /// readonly, the hash of an instance stays fixed after construction.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly string _functionName;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::TypeMemberAccess(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError))]
      internal FunctionCallWithNonConstantLastParameter(string _functionName)
      {
        this._functionName = _functionName;
      }

      /// <summary>
      /// Public read-only view of the stored name. The CompilationMapping field index 0, 0 ties it
      /// to case 0, field 0.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
      public string functionName
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get => this._functionName;
      }
    }

    /// <summary>
    /// Case for an unknown keyword on the metadata side, with tag 1. Its keyword is compared
    /// ordinally and sorts after every case-0 value.
    /// </summary>
    [Serializable]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof (InvalidFunctionUsageError.MetaDataUnknownKeywordProxy))]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class MetaDataUnknownKeyword : InvalidFunctionUsageError
    {
      /// <summary>
      /// Readonly, so equality and hashing stay stable for the lifetime of the instance.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly string _keyword;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::TypeMemberAccess(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError))]
      internal MetaDataUnknownKeyword(string _keyword)
      {
        this._keyword = _keyword;
      }

      /// <summary>
      /// Public read-only view of the keyword, mapped to case 1, field 0.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
      public string keyword
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get => this._keyword;
      }
    }

    /// <summary>
    /// Case for an unknown keyword on the system side, with tag 2. It sorts after both other cases.
    /// </summary>
    [Serializable]
    [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof (InvalidFunctionUsageError.SystemUnknownKeywordProxy))]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
    [global::System.Runtime.CompilerServices.SpecialName]
    public class SystemUnknownKeyword : InvalidFunctionUsageError
    {
      /// <summary>
      /// Readonly keyword that the base class compares and hashes directly.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly string _keyword;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::TypeMemberAccess(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError))]
      internal SystemUnknownKeyword(string _keyword)
      {
        this._keyword = _keyword;
      }

      /// <summary>
      /// Public read-only view of the keyword, mapped to case 2, field 0.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
      public string keyword
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute] get => this._keyword;
      }
    }

    /// <summary>
    /// Debugger type proxy named by SystemUnknownKeyword's DebuggerTypeProxy attribute. The
    /// debugger builds it from the displayed instance and shows its members in place of the case's
    /// own members.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class SystemUnknownKeywordProxy
    {
      /// <summary>
      /// Holds the instance being displayed; it is hidden from the proxy's own debugger view.
      /// </summary>
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal InvalidFunctionUsageError.SystemUnknownKeyword systemUnknownKeyword;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::TypeMemberAccess(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError))]
      public SystemUnknownKeywordProxy(InvalidFunctionUsageError.SystemUnknownKeyword a) => this.systemUnknownKeyword = a;
    }

    /// <summary>
    /// Debugger type proxy for MetaDataUnknownKeyword, built by the debugger around the displayed
    /// instance.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class MetaDataUnknownKeywordProxy
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal InvalidFunctionUsageError.MetaDataUnknownKeyword metaDataUnknownKeyword;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::TypeMemberAccess(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError))]
      public MetaDataUnknownKeywordProxy(InvalidFunctionUsageError.MetaDataUnknownKeyword a) => this.metaDataUnknownKeyword = a;
    }

    /// <summary>
    /// Debugger type proxy for FunctionCallWithNonConstantLastParameter, named in that case's
    /// DebuggerTypeProxy attribute.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class FunctionCallProxy
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter functionCallWithNonConstantLastParameter;

      /// <summary>
      /// The debugger passes the instance under inspection to this constructor, which keeps it in
      /// the hidden field.
      /// </summary>
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      [global::TypeMemberAccess(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof (global::Morph.DataServices.Expressions.Library.InvalidFunctionUsageError))]
      public FunctionCallProxy(InvalidFunctionUsageError.FunctionCallWithNonConstantLastParameter a) => this.functionCallWithNonConstantLastParameter = a;
    }
  }
}
