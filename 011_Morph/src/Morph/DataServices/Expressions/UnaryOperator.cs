/*
 * Represents a unary operator in expressions as one of two cases, Minus and Not, each held as a
 * shared instance and told apart by an integer tag. Every comparison, equality test and hash reads
 * only that tag, so two objects with the same tag behave as the same value. Text for ToString and
 * the debugger comes from F# structural printing of the case.
 */
namespace Morph.DataServices.Expressions
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilationMapping(SourceConstructFlags.SumType), DebuggerDisplay("{__DebugDisplay(),nq}"), Serializable, StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public sealed class UnaryOperator : IEquatable<UnaryOperator>, IStructuralEquatable, IComparable<UnaryOperator>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Internal, so code outside the assembly gets values only through the Minus and Not
        /// properties rather than by making new tags.
        /// </summary>
        [DebuggerNonUserCode]
        internal UnaryOperator(int _tag)
        {
            this._tag = _tag;
        }

        /// <summary>
        /// Casts obj directly, so an argument of another type throws InvalidCastException; the
        /// comparer is not used. Order follows the tag: Minus (0) compared with Not (1) gives 0 - 1
        /// = -1, and the reverse gives 1.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            UnaryOperator other = (UnaryOperator) obj;
            if (this == null)
            {
                return (other == null) ? 0 : -1;
            }
            if (other == null)
            {
                return 1;
            }
            int tag = this._tag;
            int num2 = other._tag;
            return ((tag != num2) ? (tag - num2) : 0);
        }

        /// <summary>
        /// Casts and delegates to the typed overload, so ordering matches CompareTo(UnaryOperator).
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((UnaryOperator) obj);
        }

        public int CompareTo(UnaryOperator obj)
        {
            if (this == null)
            {
                return ((obj == null) ? 0 : -1);
            }
            if (obj == null)
            {
                return 1;
            }
            int tag = this._tag;
            int num2 = obj._tag;
            return ((tag != num2) ? (tag - num2) : 0);
        }

        /// <summary>
        /// The comparer is ignored, and a value of another type counts as unequal rather than
        /// raising an error.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return (obj == null);
            }
            UnaryOperator other = obj as UnaryOperator;
            if (other == null)
            {
                return false;
            }
            int tag = this._tag;
            int num2 = other._tag;
            return (tag == num2);
        }

        public bool Equals(UnaryOperator obj)
        {
            if (this == null)
            {
                return (obj == null);
            }
            if (obj == null)
            {
                return false;
            }
            int tag = this._tag;
            int num2 = obj._tag;
            return (tag == num2);
        }

        /// <summary>
        /// Uses as, so null or another type yields false before the typed Equals runs.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            UnaryOperator other = obj as UnaryOperator;
            return ((other != null) && this.Equals(other));
        }

        [SpecialName, DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Backs the DebuggerDisplay attribute on the class, so the debugger shows the printed
            // case instead of the raw fields.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UnaryOperator, string>>(new PrintfFormat<FSharpFunc<UnaryOperator, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// The hash is the tag itself, 0 for Minus and 1 for Not, which keeps it consistent with
        /// the tag-based Equals.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return ((this != null) ? this._tag : 0);
        }

        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public override string ToString()
        {
            // The %+A format prints the union case, for example Minus.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UnaryOperator, string>>(new PrintfFormat<FSharpFunc<UnaryOperator, string>, Unit, string, string, UnaryOperator>("%+A")).Invoke(this);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly UnaryOperator MinusInstance = new UnaryOperator(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly UnaryOperator NotInstance = new UnaryOperator(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public static UnaryOperator Minus
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get
            {
                return MinusInstance;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public static UnaryOperator Not
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return NotInstance;
            }
        }

        /// <summary>
        /// True only for the tag 0 case, the same test the Minus instance satisfies.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsMinus
        {
            [DebuggerNonUserCode]
            get
            {
                return (this.Tag == 0);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsNot
        {
            [DebuggerNonUserCode]
            get
            {
                return (this.Tag == 1);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public int Tag
        {
            // Exposes the raw case number, so callers can switch on it instead of testing IsMinus
            // and IsNot.
            [DebuggerNonUserCode]
            get
            {
                return this._tag;
            }
        }
    }
}
