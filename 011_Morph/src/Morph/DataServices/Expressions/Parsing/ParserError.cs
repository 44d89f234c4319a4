/*
 * Models errors as a tagged union of nine cases, laid out as the F# CompilationMapping attributes
 * describe a union, where several cases carry the Token or TokenType involved, a function or
 * variable name, or argument counts. The two field-less cases, UnexpectedEOF and ExpectedEOF, are
 * shared static instances of ParserError itself. The seven data-carrying cases are nested
 * subclasses built through the New* factory methods, and each exposes its payload through
 * read-only properties. Callers test the case with an Is* property or Tag, then cast to the nested
 * class to read its fields. Equality, hashing and ordering all check the tag first and pass
 * same-tag pairs to ParserErrorComparers, while ToString and the debugger display format the value
 * through an F# printf format fetched from FormatStringSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

using Morph.DataServices.Expressions.Lexing;

namespace Morph.DataServices.Expressions.Parsing {
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
[System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Serializable]
public partial class ParserError : System.IEquatable<ParserError>, System.Collections.IStructuralEquatable, System.IComparable<ParserError>, System.IComparable, System.Collections.IStructuralComparable
{
  /// <summary>
  /// Case discriminator, fixed at construction: 0 UnexpectedEOF, 1 UnexpectedTokenType, 2
  /// ExpectedVarToken, 3 ExpectedOperand, 4 ExpectedEOF, 5 UnknownFunction, 6
  /// DuplicateVariableDeclaration, 7 UnknownVariable, 8 CannotFindSignature. The Is* properties,
  /// Tag and the tag-first comparisons all depend on these numbers. Changing one also changes how
  /// errors sort and must be matched in the nested class's base call.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal readonly int _tag;
  /// <summary>
  /// Single shared instance for the field-less tag-0 case, so every UnexpectedEOF value obtained
  /// through the property is the same reference.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly Morph.DataServices.Expressions.Parsing.ParserError unexpectedEofCase = new ParserError(0);
  /// <summary>
  /// Single shared instance for the field-less tag-4 case, returned by every read of ExpectedEOF.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly Morph.DataServices.Expressions.Parsing.ParserError expectedEofCase = new ParserError(4);

  /// <summary>
  /// The constructor is internal, so outside this assembly the tag is only set through the two
  /// static singletons or a nested case class passing its own tag here.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode]
  internal ParserError(int _tag)
  {
    this._tag = _tag;
  }

  /// <summary>
  /// Returns the tag-0 singleton instead of constructing a new object, so no allocation happens on
  /// each use.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public static Morph.DataServices.Expressions.Parsing.ParserError UnexpectedEOF
  {
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return unexpectedEofCase;
    }
  }

  /// <summary>
  /// Compares the tag rather than testing the type: the field-less cases have no subclass, so the
  /// tag is the only way to tell UnexpectedEOF from ExpectedEOF.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsUnexpectedEOF
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 0);
    }
  }

  /// <summary>
  /// Builds a fresh tag-1 instance holding the expected TokenType and the Token actually found. Two
  /// calls with the same arguments give distinct references, so compare such errors with Equals
  /// rather than by reference.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
  [System.Diagnostics.DebuggerNonUserCode]
  public static Morph.DataServices.Expressions.Parsing.ParserError NewUnexpectedTokenType(Morph.DataServices.Expressions.Lexing.TokenType _expectedTokenType, Morph.DataServices.Expressions.Lexing.Token _actualToken)
  {
    return new Morph.DataServices.Expressions.Parsing.ParserError.UnexpectedTokenType(_expectedTokenType, _actualToken);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsUnexpectedTokenType
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 1);
    }
  }

  /// <summary>
  /// Tag-2 factory; the new instance stores only the offending Token.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
  [System.Diagnostics.DebuggerNonUserCode]
  public static Morph.DataServices.Expressions.Parsing.ParserError NewExpectedVarToken(Morph.DataServices.Expressions.Lexing.Token _actualToken)
  {
    return new Morph.DataServices.Expressions.Parsing.ParserError.ExpectedVarToken(_actualToken);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsExpectedVarToken
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 2);
    }
  }

  /// <summary>
  /// Tag-3 factory, also storing only a Token. It differs from ExpectedVarToken only by tag and
  /// class, so code must check the case, not the payload type, to tell them apart.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
  [System.Diagnostics.DebuggerNonUserCode]
  public static Morph.DataServices.Expressions.Parsing.ParserError NewExpectedOperand(Morph.DataServices.Expressions.Lexing.Token _actualToken)
  {
    return new Morph.DataServices.Expressions.Parsing.ParserError.ExpectedOperand(_actualToken);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsExpectedOperand
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 3);
    }
  }

  /// <summary>
  /// Tag-4 singleton, the counterpart of UnexpectedEOF. Both are plain ParserError objects, so
  /// IsExpectedEOF or Tag == 4 is how this case is recognised.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public static Morph.DataServices.Expressions.Parsing.ParserError ExpectedEOF
  {
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return expectedEofCase;
    }
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsExpectedEOF
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 4);
    }
  }

  /// <summary>
  /// Tag-5 factory holding a function name; the string is stored as given, with no check for null
  /// or empty.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5)]
  [System.Diagnostics.DebuggerNonUserCode]
  public static Morph.DataServices.Expressions.Parsing.ParserError NewUnknownFunction(string _functionName)
  {
    return new Morph.DataServices.Expressions.Parsing.ParserError.UnknownFunction(_functionName);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsUnknownFunction
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 5);
    }
  }

  /// <summary>
  /// Tag-6 factory holding a variable name, the same shape as UnknownVariable (tag 7); the two
  /// differ only by tag and nested class.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6)]
  [System.Diagnostics.DebuggerNonUserCode]
  public static Morph.DataServices.Expressions.Parsing.ParserError NewDuplicateVariableDeclaration(string _variableName)
  {
    return new Morph.DataServices.Expressions.Parsing.ParserError.DuplicateVariableDeclaration(_variableName);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsDuplicateVariableDeclaration
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 6);
    }
  }

  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 7)]
  [System.Diagnostics.DebuggerNonUserCode]
  public static Morph.DataServices.Expressions.Parsing.ParserError NewUnknownVariable(string _variableName)
  {
    return new Morph.DataServices.Expressions.Parsing.ParserError.UnknownVariable(_variableName);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsUnknownVariable
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 7);
    }
  }

  /// <summary>
  /// Tag-8 factory recording the function name, the argument count used and the counts available.
  /// For example, NewCannotFindSignature("max", 3, new[] {2}) yields Tag 8, actualArgsNumber 3 and
  /// availableArgsNumber {2}. The array reference is stored as passed, not copied.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 8)]
  [System.Diagnostics.DebuggerNonUserCode]
  public static Morph.DataServices.Expressions.Parsing.ParserError NewCannotFindSignature(string _functionName, int _actualArgsNumber, int[] _availableArgsNumber)
  {
    return new Morph.DataServices.Expressions.Parsing.ParserError.CannotFindSignature(_functionName, _actualArgsNumber, _availableArgsNumber);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public bool IsCannotFindSignature
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return (this._tag == 8);
    }
  }

  /// <summary>
  /// Public view of the discriminator, following the table on _tag; a single switch on Tag covers
  /// all nine cases instead of testing each Is* property in turn.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  public int Tag
  {
    [System.Diagnostics.DebuggerNonUserCode]
    get
    {
      return _tag;
    }
  }

  /// <summary>
  /// Backs the DebuggerDisplay attribute on this class and on every nested case class. Each names
  /// __DebugDisplay() with nq, so the debugger shows the formatted text without quotes.
  /// </summary>
  [System.Runtime.CompilerServices.SpecialName]
  [System.Diagnostics.DebuggerNonUserCode]
  internal object __DebugDisplay()
  {
    // Builds an F# printf-style format from a string fetched from FormatStringSource by key, then
    // invokes the resulting function on this instance to get the display text.
    return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserError,string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserError,string>,Microsoft.FSharp.Core.Unit,string,string,string>(FormatStringSource.awh(-1288353684))).Invoke(this);
  }

  public override string ToString()
  {
    // Works the same way as __DebugDisplay but uses a different key and format type arguments, so
    // the output text comes entirely from that fetched format.
    return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserError,string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Morph.DataServices.Expressions.Parsing.ParserError,string>,Microsoft.FSharp.Core.Unit,string,string,Morph.DataServices.Expressions.Parsing.ParserError>(FormatStringSource.awh(-1288353767))).Invoke(this);
  }

  /// <summary>
  /// Orders first by tag, so cases sort by their tag numbers whatever their payload; only same-case
  /// pairs reach ParserErrorComparers for a finer comparison.
  /// </summary>
  public int CompareTo(Morph.DataServices.Expressions.Parsing.ParserError obj)
  {
    if(this == null)
      {
      return ((obj == null) ? (0) : (-1));
      }
    else
      if(obj == null)
        {
        // A null argument sorts before any instance.
        return 1;
        }
      else
        {
        int tmp = this._tag;
        int tmp1 = obj._tag;
        // Example: UnexpectedEOF (tag 0) against ExpectedEOF (tag 4) returns 0 - 4 = -4, and only
        // the sign matters to callers. Tags stay within 0..8, so the subtraction cannot overflow.
        if(tmp == tmp1)
          return ParserErrorComparers.Compare(this, obj, null);
        else
          return tmp - tmp1;
        }
  }

  public int CompareTo(object obj)
  {
    // Uses a direct cast, so a null argument becomes a null ParserError and yields 1, while an
    // object of any other type throws InvalidCastException instead of returning a value.
    return this.CompareTo((Morph.DataServices.Expressions.Parsing.ParserError)obj);
  }

  /// <summary>
  /// Structural variant reached through IStructuralComparable. It follows the same tag-first rule
  /// but passes the supplied comparer on, so same-tag payloads are compared with it.
  /// </summary>
  public int CompareTo(object obj, System.Collections.IComparer comp)
  {
    // Throws InvalidCastException for a non-ParserError argument, as CompareTo(object) does.
    Morph.DataServices.Expressions.Parsing.ParserError obj2 = (Morph.DataServices.Expressions.Parsing.ParserError)obj;
    if(this == null)
      {
      return ((obj2 == null) ? (0) : (-1));
      }
    else
      if(obj2 == null)
        {
        return 1;
        }
      else
        {
        int tmp = this._tag;
        int tmp1 = obj2._tag;
        if(tmp == tmp1)
          return ParserErrorComparers.Compare(comp, this, obj2, null);
        else
          return tmp - tmp1;
        }
  }

  /// <summary>
  /// Delegates to ParserErrorComparers with the caller's comparer, so the hash is produced
  /// alongside the matching structural Equals overload.
  /// </summary>
  public int GetHashCode(System.Collections.IEqualityComparer comp)
  {
    if(this == null)
      return 0;
    else
      return ParserErrorComparers.ComputeHash(comp, this, null);
  }

  public sealed override int GetHashCode()
  {
    // Routes through the structural overload with F#'s GenericEqualityComparer, so both hash paths
    // share one implementation.
    return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
  }

  /// <summary>
  /// Two errors are equal only when their tags match and ParserErrorComparers judges the payloads
  /// equal under the given comparer; a null argument never equals an instance.
  /// </summary>
  public bool Equals(Morph.DataServices.Expressions.Parsing.ParserError obj, System.Collections.IEqualityComparer comp)
  {
    if(this == null)
      return obj == null;

    if(obj != null)
      {
      int tmp = this._tag;
      int tmp1 = obj._tag;
      if(tmp == tmp1)
        return ParserErrorComparers.AreEqual(this, obj, comp, null);
      else
        return false;
      }

    return false;
  }

  public bool Equals(object obj, System.Collections.IEqualityComparer comp)
  {
    // Uses `as` instead of a cast, so any non-ParserError object, including null, gives false
    // instead of throwing, unlike CompareTo(object).
    Object obj2 = obj as Morph.DataServices.Expressions.Parsing.ParserError;
    if(obj2 == null)
      {
      return false;
      }
    else
      {
      return Equals((Morph.DataServices.Expressions.Parsing.ParserError)obj2, comp);
      }
  }

  /// <summary>
  /// Typed equality for IEquatable. It makes the same tag check as the comparer overload but calls
  /// AreEqualDefault, which is given no comparer.
  /// </summary>
  public bool Equals(Morph.DataServices.Expressions.Parsing.ParserError obj)
  {
    if(this == null)
      return obj == null;

    if(obj != null)
      {
      int tmp = this._tag;
      int tmp1 = obj._tag;
      // Different tags return false without looking at payloads. For example, an ExpectedVarToken
      // and an ExpectedOperand holding the same Token are unequal.
      if(tmp == tmp1)
        return ParserErrorComparers.AreEqualDefault(this, obj, null);
      else
        return false;
      }

    return false;
  }

  /// <summary>
  /// Sealed, so every nested case class shares this definition; arguments that are not ParserError
  /// give false.
  /// </summary>
  public sealed override bool Equals(object obj)
  {
    Object obj2 = obj as Morph.DataServices.Expressions.Parsing.ParserError;
    if(obj2 == null)
      {
      return false;
      }
    else
      {
      return Equals((Morph.DataServices.Expressions.Parsing.ParserError)obj2);
      }
  }

  /// <summary>
  /// Debugger proxy named by UnexpectedTokenType's DebuggerTypeProxy attribute. Like the six views
  /// after it, it only holds the inspected instance in a field hidden from the debugger.
  /// </summary>
  internal sealed class UnexpectedTokenTypeDebugView
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.DataServices.Expressions.Parsing.ParserError.UnexpectedTokenType unexpectedTokenTypeError;

    [System.Diagnostics.DebuggerNonUserCode]
    public UnexpectedTokenTypeDebugView(Morph.DataServices.Expressions.Parsing.ParserError.UnexpectedTokenType error)
    {
      this.unexpectedTokenTypeError = error;
    }
  }

  internal sealed class DuplicateVariableDeclarationDebugView
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.DataServices.Expressions.Parsing.ParserError.DuplicateVariableDeclaration duplicateVariableDeclarationError;

    [System.Diagnostics.DebuggerNonUserCode]
    public DuplicateVariableDeclarationDebugView(Morph.DataServices.Expressions.Parsing.ParserError.DuplicateVariableDeclaration error)
    {
      this.duplicateVariableDeclarationError = error;
    }
  }

  internal sealed class CannotFindSignatureDebugView
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.DataServices.Expressions.Parsing.ParserError.CannotFindSignature cannotFindSignatureError;

    [System.Diagnostics.DebuggerNonUserCode]
    public CannotFindSignatureDebugView(Morph.DataServices.Expressions.Parsing.ParserError.CannotFindSignature error)
    {
      this.cannotFindSignatureError = error;
    }
  }

  internal sealed class ExpectedOperandDebugView
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.DataServices.Expressions.Parsing.ParserError.ExpectedOperand expectedOperandError;

    [System.Diagnostics.DebuggerNonUserCode]
    public ExpectedOperandDebugView(Morph.DataServices.Expressions.Parsing.ParserError.ExpectedOperand error)
    {
      this.expectedOperandError = error;
    }
  }

  internal sealed class ExpectedVarTokenDebugView
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.DataServices.Expressions.Parsing.ParserError.ExpectedVarToken expectedVarTokenError;

    [System.Diagnostics.DebuggerNonUserCode]
    public ExpectedVarTokenDebugView(Morph.DataServices.Expressions.Parsing.ParserError.ExpectedVarToken error)
    {
      this.expectedVarTokenError = error;
    }
  }

  internal sealed class UnknownFunctionDebugView
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.DataServices.Expressions.Parsing.ParserError.UnknownFunction unknownFunctionError;

    [System.Diagnostics.DebuggerNonUserCode]
    public UnknownFunctionDebugView(Morph.DataServices.Expressions.Parsing.ParserError.UnknownFunction error)
    {
      this.unknownFunctionError = error;
    }
  }

  internal sealed class UnknownVariableDebugView
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.DataServices.Expressions.Parsing.ParserError.UnknownVariable unknownVariableError;

    [System.Diagnostics.DebuggerNonUserCode]
    public UnknownVariableDebugView(Morph.DataServices.Expressions.Parsing.ParserError.UnknownVariable error)
    {
      this.unknownVariableError = error;
    }
  }

  /// <summary>
  /// Tag-2 case class; its internal constructor passes 2 to the base, which is the value
  /// IsExpectedVarToken tests.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ParserError.ExpectedVarTokenDebugView))]
  [System.Serializable]
  public class ExpectedVarToken : Morph.DataServices.Expressions.Parsing.ParserError
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Morph.DataServices.Expressions.Lexing.Token _actualToken;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ExpectedVarToken(Morph.DataServices.Expressions.Lexing.Token _actualToken) : base(2)
    {
      this._actualToken = _actualToken;
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    public Morph.DataServices.Expressions.Lexing.Token actualToken
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._actualToken;
      }
    }
  }

  /// <summary>
  /// Tag-7 case; the lower-camel property name matches the union field given in CompilationMapping
  /// as case 7, field 0.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ParserError.UnknownVariableDebugView))]
  [System.Serializable]
  public class UnknownVariable : Morph.DataServices.Expressions.Parsing.ParserError
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly System.String _variableName;

    [System.Diagnostics.DebuggerNonUserCode]
    internal UnknownVariable(string _variableName) : base(7)
    {
      this._variableName = _variableName;
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    public string variableName
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._variableName;
      }
    }
  }

  /// <summary>
  /// Tag-5 case. CannotFindSignature also has a functionName property, but the two are separate
  /// classes, so check the case before casting to read it.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ParserError.UnknownFunctionDebugView))]
  [System.Serializable]
  public class UnknownFunction : Morph.DataServices.Expressions.Parsing.ParserError
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly System.String _functionName;

    [System.Diagnostics.DebuggerNonUserCode]
    internal UnknownFunction(string _functionName) : base(5)
    {
      this._functionName = _functionName;
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    public string functionName
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._functionName;
      }
    }
  }

  /// <summary>
  /// Tag-1 case and the only one with a TokenType: field 0 is the expected TokenType and field 1
  /// the Token found, matching the CompilationMapping indexes on the properties.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ParserError.UnexpectedTokenTypeDebugView))]
  [System.Serializable]
  public class UnexpectedTokenType : Morph.DataServices.Expressions.Parsing.ParserError
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Morph.DataServices.Expressions.Lexing.TokenType _expectedTokenType;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Morph.DataServices.Expressions.Lexing.Token _actualToken;

    [System.Diagnostics.DebuggerNonUserCode]
    internal UnexpectedTokenType(Morph.DataServices.Expressions.Lexing.TokenType _expectedTokenType, Morph.DataServices.Expressions.Lexing.Token _actualToken) : base(1)
    {
      this._expectedTokenType = _expectedTokenType;
      this._actualToken = _actualToken;
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    public Morph.DataServices.Expressions.Lexing.TokenType expectedTokenType
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._expectedTokenType;
      }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
    [System.Diagnostics.DebuggerNonUserCode]
    public Morph.DataServices.Expressions.Lexing.Token actualToken
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._actualToken;
      }
    }
  }

  /// <summary>
  /// Tag-3 case with the same payload type as ExpectedVarToken, so only the class or the tag tells
  /// the two apart.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ParserError.ExpectedOperandDebugView))]
  [System.Serializable]
  public class ExpectedOperand : Morph.DataServices.Expressions.Parsing.ParserError
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Morph.DataServices.Expressions.Lexing.Token _actualToken;

    [System.Diagnostics.DebuggerNonUserCode]
    internal ExpectedOperand(Morph.DataServices.Expressions.Lexing.Token _actualToken) : base(3)
    {
      this._actualToken = _actualToken;
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    public Morph.DataServices.Expressions.Lexing.Token actualToken
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._actualToken;
      }
    }
  }

  /// <summary>
  /// Tag-8 case with three fields, indexed 0 to 2 in CompilationMapping: the name, the argument
  /// count passed and the counts available.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ParserError.CannotFindSignatureDebugView))]
  [System.Serializable]
  public class CannotFindSignature : Morph.DataServices.Expressions.Parsing.ParserError
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly System.String _functionName;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _actualArgsNumber;
    /// <summary>
    /// Holds the caller's array reference, and availableArgsNumber returns it as is, so code that
    /// mutates the returned array changes this error's contents too.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int[] _availableArgsNumber;

    [System.Diagnostics.DebuggerNonUserCode]
    internal CannotFindSignature(string _functionName, int _actualArgsNumber, int[] _availableArgsNumber) : base(8)
    {
      this._functionName = _functionName;
      this._actualArgsNumber = _actualArgsNumber;
      this._availableArgsNumber = _availableArgsNumber;
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    public string functionName
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._functionName;
      }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8, 1)]
    [System.Diagnostics.DebuggerNonUserCode]
    public int actualArgsNumber
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._actualArgsNumber;
      }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8, 2)]
    [System.Diagnostics.DebuggerNonUserCode]
    public int[] availableArgsNumber
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._availableArgsNumber;
      }
    }
  }

  /// <summary>
  /// Tag-6 case whose payload has the same type as UnknownVariable's; only the class and the tag
  /// distinguish them.
  /// </summary>
  [System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
  [System.Diagnostics.DebuggerTypeProxyAttribute(typeof(ParserError.DuplicateVariableDeclarationDebugView))]
  [System.Serializable]
  public class DuplicateVariableDeclaration : Morph.DataServices.Expressions.Parsing.ParserError
  {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly System.String _variableName;

    [System.Diagnostics.DebuggerNonUserCode]
    internal DuplicateVariableDeclaration(string _variableName) : base(6)
    {
      this._variableName = _variableName;
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
    [System.Diagnostics.DebuggerNonUserCode]
    public string variableName
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this._variableName;
      }
    }
  }
}

}
