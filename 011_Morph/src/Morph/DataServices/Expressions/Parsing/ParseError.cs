/*
 * Represents a formula-processing failure as one of two cases: Lex wraps a
 * FormulaErrorInfo<LexerError> and Par wraps a FormulaErrorInfo<ParserError>. Values are built
 * through NewLex or NewPar. They are told apart with IsLex, IsPar or Tag, which is 0 for Lex and 1
 * for Par, and read through each case's Item property. Equality, ordering and hashing are
 * structural: they first compare the case index and only then delegate to the wrapped
 * FormulaErrorInfo, so two errors match only when they are the same case with equal payloads.
 * ToString and the debugger display both format the whole value through F# printf, using format
 * strings looked up by key from FormatStringSource.awh.
 */
namespace Morph.DataServices.Expressions.Parsing
{
    /// <summary>
    /// The debugger shows the string returned by __DebugDisplay in place of the default display,
    /// and nq drops the surrounding quotes.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    [global::System.Serializable]
    public abstract class ParseError : global::System.IEquatable<ParseError>, global::System.Collections.IStructuralEquatable, global::System.IComparable<ParseError>, global::System.IComparable, global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Because the constructor is internal, types outside this assembly cannot derive from
        /// ParseError and add cases of their own.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ParseError()
        {
        }

        /// <summary>
        /// Puts the given FormulaErrorInfo&lt;LexerError&gt; into the Lex case as it is, without a
        /// null check.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        public static ParseError NewLex(FormulaErrorInfo<global::Morph.DataServices.Expressions.Lexing.LexerError> item)
        {
            return new ParseError.Lex(item);
        }

        /// <summary>
        /// Implemented as a type test, so it is true for Lex and for any class deriving from Lex.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsLex
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this is ParseError.Lex;
            }
        }

        /// <summary>
        /// Puts the given FormulaErrorInfo&lt;ParserError&gt; into the Par case; like NewLex, it
        /// does not check the argument for null.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        public static ParseError NewPar(FormulaErrorInfo<ParserError> item)
        {
            return new ParseError.Par(item);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsPar
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                return this is ParseError.Par;
            }
        }

        /// <summary>
        /// Agrees with the case indexes in the UnionCase mapping attributes, 0 on NewLex and 1 on
        /// NewPar; CompareTo, Equals and GetHashCode do not read this property and compute the same
        /// value inline.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // Any instance that is not a Par is treated as index 0, the Lex case.
                return (this is ParseError.Par) ? (1) : (0);
            }
        }

        /// <summary>
        /// Builds an F# PrintfFormat from a format string fetched by key from
        /// FormatStringSource.awh and applies it to this instance, giving the text the debugger
        /// shows.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Runtime.CompilerServices.SpecialName]
        internal object __DebugDisplay()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<ParseError, string>>((global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ParseError, string>, global::Microsoft.FSharp.Core.Unit, string, string>)new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ParseError, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>(global::FormatStringSource.awh(-1288353684))).Invoke(this);
        }

        /// <summary>
        /// Uses the same printf mechanism as __DebugDisplay, but with a different
        /// FormatStringSource.awh key and a format typed over ParseError, so the ToString text and
        /// the debugger text need not match.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<ParseError, string>>((global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ParseError, string>, global::Microsoft.FSharp.Core.Unit, string, string>)new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ParseError, string>, global::Microsoft.FSharp.Core.Unit, string, string, ParseError>(global::FormatStringSource.awh(-1288353767))).Invoke(this);
        }

        /// <summary>
        /// Orders by case first and by payload second. A non-null value sorts after null, every Lex
        /// sorts before every Par, and two values of the same case are ordered by comparing their
        /// FormulaErrorInfo with F#'s GenericComparer.
        /// </summary>
        public int CompareTo(ParseError obj)
        {
            if (this == null)
            {
                return ((obj == null) ? (0) : (-1));
            }
            else
            {
                if (obj == null)
                {
                    return 1;
                }
                else
                {
                    // Case index for each side: Par is 1 and Lex is 0.
                    int num = ((this is ParseError.Par) ? (1) : (0));
                    int num2 = ((obj is ParseError.Par) ? (1) : (0));
                    if (num == num2)
                    {
                        if (this is ParseError.Lex)
                        {
                            ParseError.Lex lex = (ParseError.Lex)((object)this);
                            // The indexes matched, so obj is also a Lex and this cast cannot fail.
                            ParseError.Lex lex2 = (ParseError.Lex)((object)obj);
                            global::System.Collections.IComparer genericComparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                            return lex.item.CompareTo(lex2.item, genericComparer);
                        }
                        else
                        {
                            ParseError.Par par = (ParseError.Par)((object)this);
                            ParseError.Par par2 = (ParseError.Par)((object)obj);
                            global::System.Collections.IComparer genericComparer = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                            return par.item.CompareTo(par2.item, genericComparer);
                        }
                    }
                    else
                    {
                        // The cases differ: Lex against Par gives 0 - 1 = -1 and Par against Lex
                        // gives 1 - 0 = 1, so only the sign carries the order.
                        return num - num2;
                    }
                }
            }
        }

        /// <summary>
        /// Non-generic IComparable entry point. A null argument casts to null and yields 1, while
        /// an object that is not a ParseError makes the cast throw InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((ParseError)obj);
        }

        /// <summary>
        /// Orders the same way as CompareTo(ParseError), but the payloads are compared with the
        /// caller's comparer instead of GenericComparer, so that comparer reaches the nested
        /// values.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            // This cast throws InvalidCastException for a non-ParseError argument, while null
            // passes through and is handled below.
            ParseError obj2 = (ParseError)obj;
            if (this == null)
            {
                return obj2 == null ? (0) : (-1);
            }
            else
            {
                if (obj2 == null)
                {
                    return (1);
                }
                else
                {
                    int tag1 = ((this is ParseError.Par) ? (1) : (0));
                    int tag2 = ((obj2 is ParseError.Par) ? (1) : (0));
                    if (tag1 == tag2)
                    {
                        if (this is ParseError.Lex)
                        {
                            ParseError.Lex lex = (ParseError.Lex)this;
                            ParseError.Lex lex1 = (ParseError.Lex)obj2;
                            return lex.item.CompareTo(lex1.item, comp);
                        }
                        else
                        {
                            ParseError.Par par = (ParseError.Par)this;
                            ParseError.Par par1 = (ParseError.Par)obj2;
                            return par.item.CompareTo(par1.item, comp);
                        }
                    }
                    else
                    {
                        // Same index arithmetic as the other overload: -1 for Lex against Par and
                        // 1 for Par against Lex.
                        return (tag1 - tag2);
                    }
                }
            }
        }

        /// <summary>Returns a hash code for this value using structural hashing.</summary>
        /// <param name="comp">An object that computes hash codes in a structural way.</param>
        /// <returns>A hash code for this value.</returns>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            // Mixes the case index into the payload's hash from comp, so a Lex and a Par whose
            // payloads hash alike still get different results.
            if (this == null)
            {
                return 0;
            }
            else
            {
                int num = 0;
                int num1;
                if (this is ParseError.Lex)
                {
                    ParseError.Lex lex = (ParseError.Lex)((object)this);
                    num = 0;
                    int num2 = num;
                    // With index 0 the shift term is (0 << 6) + (0 >> 2) = 0, so the result is
                    // -1640531527 plus the payload hash; under C#'s default unchecked context the
                    // addition wraps instead of throwing.
                    num = -1640531527 + (lex.item.GetHashCode(comp) + ((num2 << 6) + (num2 >> 2)));
                    num1 = num;
                }
                else
                {
                    ParseError.Par par = (ParseError.Par)((object)this);
                    num = 1;
                    int num2 = num;
                    // With index 1 the shift term is (1 << 6) + (1 >> 2) = 64 + 0 = 64, so a Par
                    // hashes 64 higher than a Lex whose payload has the same hash.
                    num = -1640531527 + (par.item.GetHashCode(comp) + ((num2 << 6) + (num2 >> 2)));
                    num1 = num;
                }

                return num1;
            }
        }

        /// <summary>
        /// Sealed, so Lex and Par cannot override it; it hashes through the structural overload
        /// with F#'s GenericEqualityComparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Debugger proxy named by the DebuggerTypeProxy attribute on Par; the debugger constructs
        /// it with the Par being inspected.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class ParDebugView
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ParseError.Par ParItem;
            [global::System.Diagnostics.DebuggerNonUserCode]
            public ParDebugView(ParseError.Par item)
            {
                this.ParItem = item;
            }
        }

        /// <summary>
        /// The Lex case. Its constructor is internal, so code outside this assembly gets instances
        /// only through NewLex.
        /// </summary>
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(ParseError.LexDebugView))]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Serializable]
        public class Lex : ParseError
        {
            /// <summary>
            /// The field is readonly, so the payload reference a Lex holds is fixed at
            /// construction.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FormulaErrorInfo<global::Morph.DataServices.Expressions.Lexing.LexerError> item;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal Lex(FormulaErrorInfo<global::Morph.DataServices.Expressions.Lexing.LexerError> item)
            {
                this.item = item;
            }

            /// <summary>
            /// Mapped as field 0 of union case 0; returns the stored payload unchanged.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
            public FormulaErrorInfo<global::Morph.DataServices.Expressions.Lexing.LexerError> Item
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Debugger proxy paired with Lex through the DebuggerTypeProxy attribute on Lex.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class LexDebugView
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ParseError.Lex LexItem;
            [global::System.Diagnostics.DebuggerNonUserCode]
            public LexDebugView(ParseError.Lex item)
            {
                this.LexItem = item;
            }
        }

        /// <summary>
        /// The Par case. Like Lex it has an internal constructor, so outside code builds it only
        /// through NewPar, and its payload is a FormulaErrorInfo&lt;ParserError&gt;.
        /// </summary>
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(ParseError.ParDebugView))]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Serializable]
        public class Par : ParseError
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly FormulaErrorInfo<ParserError> item;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal Par(FormulaErrorInfo<ParserError> item)
            {
                this.item = item;
            }

            /// <summary>
            /// Mapped as field 0 of union case 1; returns the stored payload unchanged.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            public FormulaErrorInfo<ParserError> Item
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>Tests if this value is structurally equal to another value using comparison semantics.</summary>
        /// <param name="obj">The input object to be compared for equality using comparison semantics.</param>
        /// <param name="comp">An object that determines the semantics of structural equality using comparison semantics.</param>
        /// <returns>True if this value is structurally equal to the input using comparison semantics.</returns>
        public bool Equals(ParseError obj, global::System.Collections.IEqualityComparer comp)
        {
            // Null equals only null; otherwise the case indexes must match before the payloads are
            // compared with the caller's comparer.
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    int tag1 = ((this is ParseError.Par) ? (1) : (0));
                    int tag2 = ((obj is ParseError.Par) ? (1) : (0));

                    // Values of different cases are unequal without their payloads being examined.
                    if (tag1 == tag2)
                    {
                        bool result;
                        if (this is ParseError.Lex)
                        {
                            ParseError.Lex lex = (ParseError.Lex)this;
                            ParseError.Lex lex1 = (ParseError.Lex)obj;
                            result = lex.item.Equals(lex1.item, comp);
                        }
                        else
                        {
                            ParseError.Par par = (ParseError.Par)this;
                            ParseError.Par par1 = (ParseError.Par)obj;
                            result = par.item.Equals(par1.item, comp);
                        }

                        return result;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CompareTo(object), a null or non-ParseError argument gives false here instead of
        /// throwing.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            ParseError obj2 = this;
            ParseError obj1 = obj as ParseError;
            return obj1 == null ? false : obj2.Equals(obj1, comp);
        }

        /// <summary>
        /// Follows the same steps as the comparer overload, but the payloads are compared with
        /// their own Equals, so no IEqualityComparer is passed to the nested values.
        /// </summary>
        public bool Equals(ParseError obj)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    int tag1 = ((this is ParseError.Par) ? (1) : (0));
                    int tag2 = ((obj is ParseError.Par) ? (1) : (0));
                    if (tag1 == tag2)
                    {
                        if (this is ParseError.Lex)
                        {
                            ParseError.Lex lex = (ParseError.Lex)this;
                            ParseError.Lex lex1 = (ParseError.Lex)obj;
                            return lex.item.Equals(lex1.item) ? true : false;
                        }
                        else
                        {
                            ParseError.Par par = (ParseError.Par)this;
                            ParseError.Par par1 = (ParseError.Par)obj;
                            return par.item.Equals(par1.item) ? true : false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Sealed, so both cases share this equality; any argument that is not a ParseError,
        /// including null, is unequal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ParseError obj2 = obj as ParseError;
            return obj2 == null ? false : this.Equals(obj2);
        }
    }
}
