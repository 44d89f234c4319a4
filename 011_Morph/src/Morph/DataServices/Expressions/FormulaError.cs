/*
 * Represents a formula error as one of three cases, LexerError, ParserError or OptimizationError,
 * each a nested subclass wrapping the error value produced by that stage. Callers build a case
 * through the NewXxx factories and inspect it through the IsXxx properties, Tag or a type test,
 * then read Item. Equality, ordering and hashing first rank the case by its tag and only then
 * defer to the wrapped item, passing along either a caller-supplied comparer or the generic one
 * from FSharp.Core. Display text for ToString and the debugger comes from FSharp.Core printf-style
 * formatting of the whole value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Morph.DataServices.Expressions.Parsing;
using Morph.DataServices.Expressions.Lexing;
using Microsoft.FSharp.Core;


namespace Morph.DataServices.Expressions
{
  #region FormulaError

  /// <summary>A union type to hold a formula error (lexer, parser, or etc)</summary>
  [Serializable]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public abstract class FormulaError : IEquatable<FormulaError>,
    System.Collections.IStructuralEquatable, IComparable<FormulaError>, IComparable,
    System.Collections.IStructuralComparable
  {
    /// <summary>
    /// The constructor is internal, so cases can only be derived inside this assembly; the nested
    /// LexerError, ParserError and OptimizationError classes are the cases the tag logic below
    /// distinguishes.
    /// </summary>
    internal FormulaError() { }

        /// <summary>
        /// Factory for the lexer case; the subclass constructor is internal, so outside code
        /// creates cases only through these NewXxx methods.
        /// </summary>
        public static FormulaError NewLexerError(Morph.DataServices.Expressions.Lexing.LexerError item) {
            return new FormulaError.LexerError(item);
        }

        /// <summary>
        /// Hidden from the debugger's member list so the case flags do not clutter the view; the
        /// value is a plain type test on the runtime subclass.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsLexerError {
            get {
                return this is FormulaError.LexerError;
            }
        }

        public static FormulaError NewParserError(Morph.DataServices.Expressions.Parsing.ParserError item) {
            return new FormulaError.ParserError(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsParserError {
            get {
                return this is FormulaError.ParserError;
            }
        }

        public static FormulaError NewOptimizationError(Morph.DataServices.Expressions.Optimization.OptimizationError item) {
            return new FormulaError.OptimizationError(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsOptimizationError {
            get {
                return this is FormulaError.OptimizationError;
            }
        }

        /// <summary>
        /// Gives each case a fixed rank: OptimizationError is 2, ParserError is 1, and anything
        /// else, which here means LexerError, falls through to 0. CompareTo, Equals and GetHashCode
        /// repeat this same mapping inline, so a new case must be ranked consistently in all of
        /// them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag {
            get {
                int ds;
                if (this is FormulaError.OptimizationError) {
                    ds = 2;
                }
                else {
                    if (this is FormulaError.ParserError) {
                        ds = 1;
                    }
                    else {
                        ds = 0;
                    }
                }
                return ds;
            }
        }

        /// <summary>
        /// Backs the DebuggerDisplay attribute on the class and on each case; FSharp.Core's "%+A"
        /// structured formatting turns the value into text, with the "nq" suffix dropping
        /// surrounding quotes in the debugger.
        /// </summary>
        [SpecialName]
        internal object __DebugDisplay() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FormulaError, string>>(
                new PrintfFormat<FSharpFunc<FormulaError, string>, Unit, string, string,
                    string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Builds the text through the same FSharp.Core formatting with the "%+0A" specifier, so
        /// ToString and the debugger view can differ slightly in layout.
        /// </summary>
        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FormulaError, string>>(
                new PrintfFormat<FSharpFunc<FormulaError, string>, Unit, string, string,
                    FormulaError>("%+0A")).Invoke(this);
        } 

    /// <summary>
    /// Orders first by case rank (Lexer before Parser before Optimization) and only compares the
    /// wrapped items when both sides are the same case, using FSharp.Core's GenericComparer for the
    /// item comparison.
    /// </summary>
    public int CompareTo(FormulaError obj)
    {
        if (this != null)
        {
          if (obj != null)
          {
            int num1;
            FormulaError DU = this;
            int ds;
            // Computes this value's rank with the same mapping as Tag; the argument's rank is
            // computed the same way just below.
            if (DU is FormulaError.OptimizationError)
            { ds = 2; }
            else
            {
              if (DU is FormulaError.ParserError)
              { ds = 1; }
              else
              { ds = 0; }
            }
            num1 = ds;

            int num2;
            FormulaError objDU = obj;
            int dt;
            if (objDU is FormulaError.OptimizationError)
            { dt = 2; }
            else
            {
              if (objDU is FormulaError.ParserError)
              { dt = 1; }
              else
              { dt = 0; }
            }
            num2 = dt;

            // Equal ranks guarantee both sides are the same subclass, which is what makes the
            // unchecked casts in this block valid.
            if (num1 == num2)
            {
              FormulaError DU1 = this;
              if (DU1 is FormulaError.ParserError)
              {
                FormulaError.ParserError x1 = (FormulaError.ParserError)this;
                FormulaError.ParserError y1 = (FormulaError.ParserError)obj;
                System.Collections.IComparer comp1 = LanguagePrimitives.GenericComparer;
                {
                  return x1.item.CompareTo(y1.item, comp1);
                }
              }
              if (DU1 is FormulaError.OptimizationError)
              {
                FormulaError.OptimizationError x2 = (FormulaError.OptimizationError)this;
                FormulaError.OptimizationError y2 = (FormulaError.OptimizationError)obj;
                System.Collections.IComparer comp2 = LanguagePrimitives.GenericComparer;
                {
                  return x2.item.CompareTo(y2.item, comp2);
                }
              }
              {
                // Reached only when the rank is 0, so both values are LexerError cases and the
                // casts cannot fail.
                FormulaError.LexerError x = (FormulaError.LexerError)this;
                FormulaError.LexerError y = (FormulaError.LexerError)obj;
                System.Collections.IComparer comp = LanguagePrimitives.GenericComparer;
                {
                  return x.item.CompareTo(y.item, comp);
                }
              }
            }
            // Different cases order by rank difference, so the sign carries the answer, not the
            // magnitude: ParserError against LexerError gives 1 - 0 = 1, LexerError against
            // OptimizationError gives 0 - 2 = -2.
            return num1 - num2;
          }
          // A non-null value sorts after null; the else branch below mirrors this with -1 and
          // gives 0 when both are null.
          return 1;
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          return 0;
        }
      }

    /// <summary>Implements <see cref="IComparable">IComparable</see></summary>
    public int CompareTo(object obj) => 
      CompareTo((FormulaError)obj);

    /// <summary>Implements <see cref="IStructuralComparable">IStructuralComparable</see></summary>
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
      // The argument must be a FormulaError or null; any other type makes this cast throw
      // InvalidCastException before any comparison happens.
      FormulaError objDU = (FormulaError)obj;
      if (this != null)
      {
        if (objDU != null)
        {
          int num1;
          FormulaError DU = this;
          int u;
          if (DU is FormulaError.OptimizationError)
          { u = 2; }
          else
          {
            if (DU is FormulaError.ParserError)
            { u = 1; }
            else
            { u = 0; }
          }
          num1 = u;

          int num2;
          FormulaError objDU1 = objDU;
          int v;
          if (objDU1 is FormulaError.OptimizationError)
          { v = 2; }
          else
          {
            if (objDU1 is FormulaError.ParserError)
            { v = 1; }
            else
            { v = 0; }
          }
          num2 = v;

          if (num1 == num2)
          {
            FormulaError DU1 = this;
            if (DU1 is FormulaError.ParserError)
            {
              FormulaError.ParserError x1 = (FormulaError.ParserError)this;
              FormulaError.ParserError y1 = (FormulaError.ParserError)objDU;
              // Unlike the typed CompareTo, this overload forwards the caller's comparer into the
              // item comparison, so structural comparison can be customised per call.
              System.Collections.IComparer comp2 = comp;
              {
                return x1.item.CompareTo(y1.item, comp2);
              }
            }
            if (DU1 is FormulaError.OptimizationError)
            {
              FormulaError.OptimizationError x2 = (FormulaError.OptimizationError)this;
              FormulaError.OptimizationError y2 = (FormulaError.OptimizationError)objDU;
              System.Collections.IComparer comp3 = comp;
              {
                return x2.item.CompareTo(y2.item, comp3);
              }
            }
            {
              FormulaError.LexerError x = (FormulaError.LexerError)this;
              FormulaError.LexerError y = (FormulaError.LexerError)objDU;
              System.Collections.IComparer comp1 = comp;
              {
                return x.item.CompareTo(y.item, comp1);
              }
            }
          }
          return num1 - num2;
        }
        return 1;
      }
      else
      {
        if (objDU != null)
        {
          return -1;
        }
        return 0;
      }
    }

    /// <summary>Implements <see cref="IStructuralEquatable">IStructuralEquatable</see></summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
            // Mixes the item's structural hash with the case rank so equal items in different
            // cases usually hash apart; the rank term is (tag << 6) + (tag >> 2) added to a fixed
            // constant.
            if (this != null) {
                int num1 = 0;
                FormulaError DU = this;
                if (DU is FormulaError.ParserError) {
                    FormulaError.ParserError x1 = (FormulaError.ParserError)this;
                    int num21 = 1;
                    // For ParserError the rank is 1, giving (1 << 6) + (1 >> 2) = 64 + 0 = 64, so
                    // the result is the constant plus the item hash plus 64.
                    return -1640531527 + (x1.item.GetHashCode(comp) + ((num21 << 6) + (num21 >> 2)));
                }
                if (DU is FormulaError.OptimizationError) {
                    FormulaError.OptimizationError x2 = (FormulaError.OptimizationError)this;
                    int num22 = 2;
                    // For OptimizationError the rank is 2, giving (2 << 6) + (2 >> 2) = 128 + 0 =
                    // 128 added to the item hash.
                    return -1640531527 + (x2.item.GetHashCode(comp) + ((num22 << 6) + (num22 >> 2)));
                }
                {
                    FormulaError.LexerError x = (FormulaError.LexerError)this;
                    int num2 = 0;
                    // For LexerError the rank is 0, so the rank term is 0 and the result is just
                    // the constant plus the item hash.
                    num1 = -1640531527 + (x.item.GetHashCode(comp) + ((num2 << 6) + (num2 >> 2)));
                }
                return num1;
            }
            return 0;
        }

    /// <summary>Overrides <see cref="object.GetHashCode"/></summary>
    public sealed override int GetHashCode() => 
      this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>Implements <see cref="IStructuralEquatable">IStructuralEquatable</see></summary>
    public bool Equals(FormulaError obj, System.Collections.IEqualityComparer comp)
    {
      // Structural equality: values are equal only when they are the same case and the wrapped
      // items are equal under the supplied comparer, which keeps it consistent with
      // GetHashCode(comp).
      if (this != null)
      {
        if (obj != null)
        {
          int num1;
          FormulaError DU = this;
          int ds;
          if (DU is FormulaError.OptimizationError)
          { ds = 2; }
          else
          {
            if (DU is FormulaError.ParserError)
            { ds = 1; }
            else
            { ds = 0; }
          }
          num1 = ds;

          int num2;
          FormulaError objDU = obj;
          int dt;
          if (objDU is FormulaError.OptimizationError)
          { dt = 2; }
          else
          {
            if (objDU is FormulaError.ParserError)
            { dt = 1; }
            else
            { dt = 0; }
          }
          num2 = dt;

          if (num1 == num2)
          {
            FormulaError DU1 = this;
            if (DU1 is FormulaError.ParserError)
            {
              FormulaError.ParserError x1 = (FormulaError.ParserError)this;
              FormulaError.ParserError y1 = (FormulaError.ParserError)obj;
              System.Collections.IEqualityComparer comp2 = comp;
              {
                return x1.item.Equals(y1.item, comp2);
              }
            }
            if (DU1 is FormulaError.OptimizationError)
            {
              FormulaError.OptimizationError x2 = (FormulaError.OptimizationError)this;
              FormulaError.OptimizationError y2 = (FormulaError.OptimizationError)obj;
              System.Collections.IEqualityComparer comp3 = comp;
              {
                return x2.item.Equals(y2.item, comp3);
              }
            }
            {
              FormulaError.LexerError x = (FormulaError.LexerError)this;
              FormulaError.LexerError y = (FormulaError.LexerError)obj;
              System.Collections.IEqualityComparer comp1 = comp;
              {
                return x.item.Equals(y.item, comp1);
              }
            }
          }
          // Different cases are never equal, even if their wrapped items would compare equal.
          return false;
        }
        return false;
      }
      else
      {
        return obj == null;
      }
    }

    /// <summary>Implements <see cref="IStructuralEquatable">IStructuralEquatable</see></summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      // A null argument or one of another type fails the as-cast and yields false instead of
      // throwing, unlike the IStructuralComparable CompareTo above.
      FormulaError objDU = (obj as FormulaError);
      if (objDU != null)
      {
        return this.Equals(objDU, comp);
      }
      return false;
    }

    /// <summary>Implements <see cref="IEquatable{T}">IEquatable</see></summary>
    public bool Equals(FormulaError obj)
    {
      // Same case-then-item logic as the structural overload, but the items are compared with
      // their own Equals without any comparer being passed in.
      if (this != null)
      {
        if (obj != null)
        {
          int num1;
          FormulaError DU = this;
          int v;
          if (DU is FormulaError.OptimizationError)
          { v = 2; }
          else
          {
            if (DU is FormulaError.ParserError)
            { v = 1; }
            else
            { v = 0; }
          }
          num1 = v;

          int num2;
          FormulaError objDU = obj;
          int x;
          if (objDU is FormulaError.OptimizationError)
          { x = 2; }
          else
          {
            if (objDU is FormulaError.ParserError)
            { x = 1; }
            else
            { x = 0; }
          }
          num2 = x;

          if (num1 == num2)
          {
            FormulaError DU1 = this;
            if (DU1 is FormulaError.ParserError)
            {
              FormulaError.ParserError x2 = (FormulaError.ParserError)this;
              FormulaError.ParserError y1 = (FormulaError.ParserError)obj;

              return x2.item.Equals(y1.item);
            }
            if (DU1 is FormulaError.OptimizationError)
            {
              FormulaError.OptimizationError x3 = (FormulaError.OptimizationError)this;
              FormulaError.OptimizationError y2 = (FormulaError.OptimizationError)obj;

              return x3.item.Equals(y2.item);
            }
            {
              FormulaError.LexerError x1 = (FormulaError.LexerError)this;
              FormulaError.LexerError y = (FormulaError.LexerError)obj;

              return x1.item.Equals(y.item);
            }
          }
          return false;
        }
        return false;
      }
      else
      {
        return !(obj != null);
      }
    }

    /// <summary>Overrides <see cref="object.Equals(object)"/></summary>
    public sealed override bool Equals(object obj)
    {
      // Routes object equality to the typed Equals; non-FormulaError or null arguments give false.
      FormulaError objDU = (obj as FormulaError);
      if (objDU != null)
      {
        return this.Equals(objDU);
      }
      return false;
    }

#region Lexer error cases

    /// <summary>Pattern matching case for the LexerError misc. of the FormulaError object</summary>
    [Serializable]
    [SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(LexerErrorView))]
    public class LexerError : FormulaError
    {
      /// <summary>
      /// The wrapped lexer error; it is read directly by the comparison, equality and hash methods
      /// of the base class and exposed publicly through Item.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.DataServices.Expressions.Lexing.LexerError item;

      /// <summary>
      /// Internal so the case is created only through FormulaError.NewLexerError.
      /// </summary>
      internal LexerError(Morph.DataServices.Expressions.Lexing.LexerError item) { this.item = item; }

      /// <summary>Item</summary>
      public Morph.DataServices.Expressions.Lexing.LexerError Item {
        [DebuggerNonUserCode]
        get { return item; } }
    }


#endregion

#region Parser error cases

    /// <summary>
    /// Pattern matching case for the ParserError misc. of the FormulaError object
    /// </summary>
    [Serializable]
    [SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(ParserErrorView))]
    public class ParserError : FormulaError
    {
      /// <summary>
      /// The wrapped parser error, compared, hashed and equated by the base class when both values
      /// are ParserError cases.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.DataServices.Expressions.Parsing.ParserError item;

      /// <summary>
      /// Internal so the case is created only through FormulaError.NewParserError.
      /// </summary>
      internal ParserError(Morph.DataServices.Expressions.Parsing.ParserError item) { this.item = item; }

      /// <summary>Item</summary>
      public Morph.DataServices.Expressions.Parsing.ParserError Item {
        [DebuggerNonUserCode]
        get { return item; } }
    }


#endregion

#region Optimization error cases

    /// <summary>
    /// Pattern matching case for the OptimizationError misc. of the FormulaError object
    /// </summary>
    [Serializable]
    [SpecialName, DebuggerDisplay("{__DebugDisplay(),nq}"), DebuggerTypeProxy(typeof(OptimizationErrorView))]
    public class OptimizationError : FormulaError
    {
      /// <summary>
      /// The wrapped optimization error; it carries rank 2, so these cases sort after every lexer
      /// and parser error.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.DataServices.Expressions.Optimization.OptimizationError item;

      /// <summary>
      /// Internal so the case is created only through FormulaError.NewOptimizationError.
      /// </summary>
      internal OptimizationError(Morph.DataServices.Expressions.Optimization.OptimizationError item) { this.item = item; }

      /// <summary>Item</summary>
      public Morph.DataServices.Expressions.Optimization.OptimizationError Item {
        [DebuggerNonUserCode]
        get { return item; } }
    }


#endregion

        /// <summary>
        /// Debugger type proxy named by LexerError's DebuggerTypeProxy attribute; the debugger
        /// builds it with the case instance and shows it in place of the case's own members.
        /// </summary>
        [SpecialName]
        internal sealed class LexerErrorView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FormulaError.LexerError lexerError;

            [DebuggerNonUserCode]
            public LexerErrorView(FormulaError.LexerError error) {
                lexerError = error;
            }
        }

        /// <summary>
        /// Proxy used by the debugger for ParserError cases, holding the case passed to its
        /// constructor.
        /// </summary>
        [SpecialName]
        internal sealed class ParserErrorView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FormulaError.ParserError parserError;

            [DebuggerNonUserCode]
            public ParserErrorView(FormulaError.ParserError error) {
                parserError = error;
            }
        }

        /// <summary>
        /// Proxy used by the debugger for OptimizationError cases, holding the case passed to its
        /// constructor.
        /// </summary>
        [SpecialName]
        internal sealed class OptimizationErrorView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FormulaError.OptimizationError optimizationError;

            [DebuggerNonUserCode]
            public OptimizationErrorView(FormulaError.OptimizationError error) {
                optimizationError = error;
            }
        }
  }


  #endregion
}
