/*
 * Defines the error values that expression optimization can report, as a tagged union whose
 * integer tag runs from 0 to 9 across ten cases. Cases without data (tags 0, 1, 2 and 4) are
 * served as shared static instances. Cases with data (tags 3 and 5 to 9) are nested subclasses
 * that carry a parse error, a field name, a parameter name or a library usage error. Callers build
 * values through the static properties and New… factories, then branch on the Is… properties or on
 * Tag. Ordering, equality and hashing pass the payload work to OptimizationErrorStructural; the
 * typed CompareTo first orders by tag.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Morph.DataServices.Expressions.Parsing;

namespace Morph.DataServices.Expressions.Optimization {

  using Microsoft.FSharp.Core;

  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
  public partial class OptimizationError : IEquatable<OptimizationError>, IStructuralEquatable, IComparable<OptimizationError>, IComparable, IStructuralComparable {
    /// <summary>
    /// Case discriminator, fixed at construction: the singletons pass 0, 1, 2 and 4, and each
    /// nested subclass passes its own constant to the base constructor. Every Is… property, Tag and
    /// the typed CompareTo read only this value.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;
    /// <summary>
    /// Shared instance for the data-free case with tag 0; the matching public property returns this
    /// same object on every read instead of allocating.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly OptimizationError SystemCallCase = new OptimizationError(0);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly OptimizationError MetaDataCallCase = new OptimizationError(1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly OptimizationError ColumnExistsCallCase = new OptimizationError(2);
    /// <summary>
    /// Gets tag 4, not 3, because tag 3 belongs to CannotParseEvalFormula, a case with data that
    /// has no shared instance; tags follow the case order, not the order of the singletons.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly OptimizationError EvalCallCase = new OptimizationError(4);
    /// <summary>
    /// Internal, so code outside the assembly can obtain values only through the public properties
    /// and New… factories, which keeps each tag tied to its matching shape.
    /// </summary>
    [DebuggerNonUserCode]
    internal OptimizationError(int _tag) {
      this._tag = _tag;
    }

    /// <summary>
    /// Returns the shared tag-0 instance, so repeated reads yield one object.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static OptimizationError SystemCallWithNonConstantParameter {
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      get { return OptimizationError.SystemCallCase; }
    }
    /// <summary>
    /// True only when the tag is 0, whichever object carries it.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSystemCallWithNonConstantParameter {
      [DebuggerNonUserCode]
      get { return this._tag == 0; }
    }
    /// <summary>
    /// Returns the shared tag-1 instance.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static OptimizationError MetaDataCallWithNonConstantParameter {
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      get { return OptimizationError.MetaDataCallCase; }
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsMetaDataCallWithNonConstantParameter {
      [DebuggerNonUserCode]
      get { return this._tag == 1; }
    }
    /// <summary>
    /// Returns the shared tag-2 instance.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static OptimizationError ColumnExistsCallInGlobalFormula {
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
      [DebuggerNonUserCode]
      get { return OptimizationError.ColumnExistsCallCase; }
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsColumnExistsCallInGlobalFormula {
      [DebuggerNonUserCode]
      get { return this._tag == 2; }
    }
    /// <summary>
    /// Wraps the parse error in a new CannotParseEvalFormula with tag 3; each call allocates a
    /// fresh object, and the item is stored without checks.
    /// </summary>
    [DebuggerNonUserCode]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
    public static OptimizationError NewCannotParseEvalFormula(ParseError item) {
      return new OptimizationError.CannotParseEvalFormula(item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsCannotParseEvalFormula {
      [DebuggerNonUserCode]
      get { return this._tag == 3; }
    }
    /// <summary>
    /// Returns the shared tag-4 instance.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static OptimizationError EvalCallWithNonConstantParameter {
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
      [DebuggerNonUserCode]
      get { return OptimizationError.EvalCallCase; }
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsEvalCallWithNonConstantParameter {
      [DebuggerNonUserCode]
      get { return this._tag == 4; }
    }
    /// <summary>
    /// Builds a new tag-5 value holding the field name as given; a null or empty name is stored
    /// unchanged.
    /// </summary>
    [DebuggerNonUserCode]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5)]
    public static OptimizationError NewCannotFindField(string _fieldName) {
      return new OptimizationError.CannotFindField(_fieldName);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsCannotFindField {
      [DebuggerNonUserCode]
      get { return this._tag == 5; }
    }
    /// <summary>
    /// Tag 6; takes a parameter name, as tag 7 does, and only the tag tells the two apart.
    /// </summary>
    [DebuggerNonUserCode]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6)]
    public static OptimizationError NewCannotFindParameter(string _parameterName) {
      return new OptimizationError.CannotFindParameter(_parameterName);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsCannotFindParameter {
      [DebuggerNonUserCode]
      get { return this._tag == 6; }
    }
    /// <summary>
    /// Tag 7; same payload shape as tag 6 but a distinct case, so Is… checks and tag ordering keep
    /// them apart.
    /// </summary>
    [DebuggerNonUserCode]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 7)]
    public static OptimizationError NewParameterNotEvaluated(string _parameterName) {
      return new OptimizationError.ParameterNotEvaluated(_parameterName);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsParameterNotEvaluated {
      [DebuggerNonUserCode]
      get { return this._tag == 7; }
    }
    /// <summary>
    /// Tag 8; carries a field name like tag 5 but is a different case.
    /// </summary>
    [DebuggerNonUserCode]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 8)]
    public static OptimizationError NewFieldReferenceInGlobalFormula(string _fieldName) {
      return new OptimizationError.FieldReferenceInGlobalFormula(_fieldName);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsFieldReferenceInGlobalFormula {
      [DebuggerNonUserCode]
      get { return this._tag == 8; }
    }
    /// <summary>
    /// Tag 9; the parameter type is spelled with its full namespace because the nested class below
    /// has the same simple name and would otherwise shadow it.
    /// </summary>
    [DebuggerNonUserCode]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 9)]
    public static OptimizationError NewInvalidFunctionUsageError(Morph.DataServices.Expressions.Library.InvalidFunctionUsageError item) {
      return new OptimizationError.InvalidFunctionUsageError(item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsInvalidFunctionUsageError {
      [DebuggerNonUserCode]
      get { return this._tag == 9; }
    }
    /// <summary>
    /// Raw discriminator 0–9, suitable for a switch over all cases instead of a chain of Is…
    /// checks.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag {
      [DebuggerNonUserCode]
      get { return this._tag; }
    }
    /// <summary>
    /// Called through the DebuggerDisplay attribute on this class and its subclasses; renders the
    /// value with an F# printf format whose text comes from FormatStringSource.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() {
      return (object) ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<OptimizationError, string>>((PrintfFormat<FSharpFunc<OptimizationError, string>, Unit, string, string>) new PrintfFormat<FSharpFunc<OptimizationError, string>, Unit, string, string, string>(FormatStringSource.awh(-1288353684))).Invoke(this);
    }

    /// <summary>
    /// Builds the text with F# PrintFormatToString, using a format taken from FormatStringSource,
    /// and applies the resulting function to this instance.
    /// </summary>
    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<OptimizationError, string>>((PrintfFormat<FSharpFunc<OptimizationError, string>, Unit, string, string>) new PrintfFormat<FSharpFunc<OptimizationError, string>, Unit, string, string, OptimizationError>(FormatStringSource.awh(-1288353767))).Invoke(this);
    }

    /// <summary>
    /// Orders first by tag difference, so cases sort in declaration order. Example:
    /// ColumnExistsCallInGlobalFormula (2) against CannotFindField (5) gives 2 - 5 = -3. Only equal
    /// tags reach OptimizationErrorStructural.Compare to order by payload. A null argument sorts
    /// below any instance and returns 1.
    /// </summary>
    public int CompareTo(OptimizationError obj) {
      if (this != null) {
        if (obj != null) {
          int tag = this._tag;
          int num = obj._tag;
          if (tag == num)
            return OptimizationErrorStructural.Compare(this, obj, null);
          return tag - num;
        }
        return 1;
      }
      if (obj != null)
        return -1;
      return 0;
    }

    /// <summary>
    /// The cast throws InvalidCastException for an object of another type; a null argument passes
    /// the cast and yields 1 from the typed overload.
    /// </summary>
    public int CompareTo(object obj) {
      return this.CompareTo((OptimizationError) obj);
    }

    /// <summary>
    /// Unlike the typed overload, this skips the tag pre-check and hands both values and the
    /// comparer straight to the structural helper, so tag ordering here depends on that helper.
    /// </summary>
    public int CompareTo(object obj, IComparer comp) {
      OptimizationError optimizationError = (OptimizationError) obj;
      if (this != null) {
        if (optimizationError != null)
          return OptimizationErrorStructural.Compare(comp, this, optimizationError, null);
        return 1;
      }
      if (optimizationError != null)
        return -1;
      return 0;
    }

    /// <summary>
    /// Hashing with a supplied comparer is left entirely to OptimizationErrorStructural.HashOf.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
      if (this != null)
        return OptimizationErrorStructural.HashOf(comp, this, null);
      return 0;
    }

    /// <summary>
    /// Sealed, so subclasses cannot change hashing; it routes through the comparer overload with
    /// F#'s generic equality comparer, the same helper the comparer-based paths use.
    /// </summary>
    public sealed override int GetHashCode() {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// A null argument is never equal to an instance; a non-null pair goes to the structural helper
    /// with the caller's comparer.
    /// </summary>
    public bool Equals(OptimizationError obj, IEqualityComparer comp) {
      if (this != null) {
        if (obj != null)
          return OptimizationErrorStructural.Equals(this, obj, comp, null);
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// Any argument that is not an OptimizationError, including null, gives false before the
    /// comparer is used.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp) {
      OptimizationError optimizationError1 = this;
      OptimizationError optimizationError2 = obj as OptimizationError;
      if (optimizationError2 != null)
        return optimizationError1.Equals(optimizationError2, comp);
      return false;
    }

    /// <summary>
    /// The argument goes to the helper without a null check; null handling for it depends on
    /// OptimizationErrorStructural.Equals.
    /// </summary>
    public bool Equals(OptimizationError obj) {
      if (this != null)
        return OptimizationErrorStructural.Equals(this, obj, null);
      return obj == null;
    }

    /// <summary>
    /// Sealed override; non-OptimizationError arguments and null return false, and the rest take
    /// the typed path.
    /// </summary>
    public sealed override bool Equals(object obj) {
      OptimizationError optimizationError = obj as OptimizationError;
      if (optimizationError != null)
        return this.Equals(optimizationError);
      return false;
    }

    /// <summary>
    /// Case with tag 3, holding the parse error raised while reading an eval formula; its debugger
    /// display goes through CannotParseEvalFormulaDebugView.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (OptimizationError.CannotParseEvalFormulaDebugView))]
    public class CannotParseEvalFormula : OptimizationError {
      /// <summary>
      /// Set once in the constructor and exposed read-only through Item.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ParseError item;
      [DebuggerNonUserCode]
      internal CannotParseEvalFormula(ParseError item)
        : base(3) {
        this.item = item;
      }

      /// <summary>
      /// Read-only access to the stored parse error; the mapping attribute marks it as field 0 of
      /// case 3.
      /// </summary>
      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
      public ParseError Item {
        [DebuggerNonUserCode]
        get { return this.item; }
      }
    }

    /// <summary>
    /// Case with tag 5, holding the name of a field that could not be found.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (OptimizationError.CannotFindFieldDebugView))]
    public class CannotFindField : OptimizationError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _fieldName;
      [DebuggerNonUserCode]
      internal CannotFindField(string _fieldName)
        : base(5) {
        this._fieldName = _fieldName;
      }

      /// <summary>
      /// Lowercase property name kept as declared; it returns the stored field name unchanged.
      /// </summary>
      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
      public string fieldName {
        [DebuggerNonUserCode]
        get { return this._fieldName; }
      }
    }

    /// <summary>
    /// Case with tag 6, holding the name of a parameter that could not be found.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (OptimizationError.CannotFindParameterDebugView))]
    public class CannotFindParameter : OptimizationError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _parameterName;
      [DebuggerNonUserCode]
      internal CannotFindParameter(string _parameterName)
        : base(6) {
        this._parameterName = _parameterName;
      }

      /// <summary>
      /// Field 0 of case 6; returns the stored name as given to the factory.
      /// </summary>
      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
      public string parameterName {
        [DebuggerNonUserCode]
        get { return this._parameterName; }
      }
    }

    /// <summary>
    /// Case with tag 7; stores a parameter name just as tag 6 does, so any handling that must tell
    /// them apart has to test the tag or the type.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (OptimizationError.ParameterNotEvaluatedDebugView))]
    public class ParameterNotEvaluated : OptimizationError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _parameterName;
      [DebuggerNonUserCode]
      internal ParameterNotEvaluated(string _parameterName)
        : base(7) {
        this._parameterName = _parameterName;
      }

      /// <summary>
      /// Field 0 of case 7; returns the stored parameter name.
      /// </summary>
      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
      public string parameterName {
        [DebuggerNonUserCode]
        get { return this._parameterName; }
      }
    }

    /// <summary>
    /// Case with tag 8, holding the name of a field referenced from a global formula.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (OptimizationError.FieldReferenceInGlobalFormulaDebugView))]
    public class FieldReferenceInGlobalFormula : OptimizationError {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _fieldName;
      [DebuggerNonUserCode]
      internal FieldReferenceInGlobalFormula(string _fieldName)
        : base(8) {
        this._fieldName = _fieldName;
      }

      /// <summary>
      /// Field 0 of case 8; returns the stored field name.
      /// </summary>
      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8, 0)]
      public string fieldName {
        [DebuggerNonUserCode]
        get { return this._fieldName; }
      }
    }

    /// <summary>
    /// Case with tag 9, wrapping a library-level usage error; the nested name matches the library
    /// type, so the field and property spell the library type in full.
    /// </summary>
    [Serializable]
    [System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof (OptimizationError.InvalidFunctionUsageErrorDebugView))]
    public class InvalidFunctionUsageError : OptimizationError {
      /// <summary>
      /// Holds the wrapped library error and is set only by the constructor.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.DataServices.Expressions.Library.InvalidFunctionUsageError item;
      [DebuggerNonUserCode]
      internal InvalidFunctionUsageError(Morph.DataServices.Expressions.Library.InvalidFunctionUsageError item)
        : base(9) {
        this.item = item;
      }

      /// <summary>
      /// Field 0 of case 9; returns the wrapped library error.
      /// </summary>
      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 9, 0)]
      public Morph.DataServices.Expressions.Library.InvalidFunctionUsageError Item {
        [DebuggerNonUserCode]
        get { return this.item; }
      }
    }

    /// <summary>
    /// Debugger proxy named by CannotFindField's DebuggerTypeProxy attribute; the debugger builds
    /// it from the inspected instance, which it keeps in FieldError.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class CannotFindFieldDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal OptimizationError.CannotFindField FieldError;
      [DebuggerNonUserCode]
      public CannotFindFieldDebugView(OptimizationError.CannotFindField fieldError) {
        this.FieldError = fieldError;
      }
    }

    /// <summary>
    /// Debugger proxy for the tag-9 case; it keeps the inspected instance in UsageError.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class InvalidFunctionUsageErrorDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal OptimizationError.InvalidFunctionUsageError UsageError;
      [DebuggerNonUserCode]
      public InvalidFunctionUsageErrorDebugView(OptimizationError.InvalidFunctionUsageError usageError) {
        this.UsageError = usageError;
      }
    }

    /// <summary>
    /// Debugger proxy for the tag-6 case; it keeps the inspected instance in ParameterError.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class CannotFindParameterDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal OptimizationError.CannotFindParameter ParameterError;
      [DebuggerNonUserCode]
      public CannotFindParameterDebugView(OptimizationError.CannotFindParameter parameterError) {
        this.ParameterError = parameterError;
      }
    }

    /// <summary>
    /// Debugger proxy for the tag-7 case; it keeps the inspected instance in
    /// ParameterNotEvaluatedError.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class ParameterNotEvaluatedDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal OptimizationError.ParameterNotEvaluated ParameterNotEvaluatedError;
      [DebuggerNonUserCode]
      public ParameterNotEvaluatedDebugView(OptimizationError.ParameterNotEvaluated parameterNotEvaluatedError) {
        this.ParameterNotEvaluatedError = parameterNotEvaluatedError;
      }
    }

    /// <summary>
    /// Debugger proxy for the tag-3 case; its field is named ParseError, the same as the payload
    /// type, and holds the inspected instance.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class CannotParseEvalFormulaDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal OptimizationError.CannotParseEvalFormula ParseError;
      [DebuggerNonUserCode]
      public CannotParseEvalFormulaDebugView(OptimizationError.CannotParseEvalFormula parseError) {
        this.ParseError = parseError;
      }
    }

    /// <summary>
    /// Debugger proxy for the tag-8 case; it keeps the inspected instance in FieldReference.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal sealed class FieldReferenceInGlobalFormulaDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal OptimizationError.FieldReferenceInGlobalFormula FieldReference;
      [DebuggerNonUserCode]
      public FieldReferenceInGlobalFormulaDebugView(OptimizationError.FieldReferenceInGlobalFormula fieldReference) {
        this.FieldReference = fieldReference;
      }
    }
  }
}
