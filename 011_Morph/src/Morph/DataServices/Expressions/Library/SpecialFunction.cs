/*
 * A payload-free four-case value shaped like an F# union, as marked by
 * CompilationMapping(SumType), with cases Eval, System, ColumnExists and MetaData tagged 0 to 3.
 * Each case property returns one cached instance, and every Is* test, comparison, equality check
 * and hash is computed from the _tag integer alone. Ordering therefore follows declaration order,
 * with Eval lowest and MetaData highest. Display and ToString text comes from FSharp.Core printf
 * formatting, using formats looked up by key in FormatStringSource.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions.Library
{
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class SpecialFunction : IEquatable<SpecialFunction>, IComparable<SpecialFunction>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        /// <summary>
        /// Case number. Tags 0 through 3 are the only ones an Is* property recognises.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// One cached instance per case. Callers comparing against these get tag equality, so
        /// reference equality is never needed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SpecialFunction evalInstance = new SpecialFunction(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SpecialFunction systemInstance = new SpecialFunction(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SpecialFunction columnExistsInstance = new SpecialFunction(2);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly SpecialFunction metaDataInstance = new SpecialFunction(3);

        [DebuggerNonUserCode]
        internal SpecialFunction(int tag)
        {
            this._tag = tag;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static SpecialFunction Eval { [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 0)]
get
        {
            return evalInstance;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsEval { [DebuggerNonUserCode]
get
        {
            return Tag == 0;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static SpecialFunction System { [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 1)]
get
        {
            return systemInstance;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSystem { [DebuggerNonUserCode]
get
        {
            return Tag == 1;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static SpecialFunction ColumnExists { [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 2)]
get
        {
            return columnExistsInstance;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsColumnExists { [DebuggerNonUserCode]
get
        {
            return Tag == 2;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static SpecialFunction MetaData { [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 3)]
get
        {
            return metaDataInstance;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsMetaData { [DebuggerNonUserCode]
get
        {
            return Tag == 3;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag { [DebuggerNonUserCode]
get
        {
            return _tag;
        }
        }

        /// <summary>
        /// Supplies the text for the DebuggerDisplay attribute. It builds a printf function from a
        /// format fetched by key and applies it to this instance.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            FSharpFunc<SpecialFunction, string> fSharpFunc = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SpecialFunction, string>, Unit, string, string, string>(FormatStringSource.GetFormat(-1288353684)));
            return fSharpFunc.Invoke(this);
        }

        /// <summary>
        /// Builds a fresh formatter on each call from a second keyed format, whose last type
        /// argument is SpecialFunction itself.
        /// </summary>
        public override string ToString()
        {
            FSharpFunc<SpecialFunction, string> fSharpFunc = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SpecialFunction, string>, Unit, string, string, SpecialFunction>(FormatStringSource.GetFormat(-1288353767)));
            return fSharpFunc.Invoke(this);
        }

        public int CompareTo(SpecialFunction obj)
        {
            SpecialFunction specialFunction = this;
            // For a live instance Equals(null) is false, so the outcome is 1 when obj is null and
            // otherwise this tag minus the other tag. For example, Eval (0) against MetaData (3)
            // gives -3, and System (1) against ColumnExists (2) gives -1.
            return specialFunction.Equals(null) ? (object.ReferenceEquals(obj, null) ? 0 : (-1)) : (object.ReferenceEquals(obj, null) ? 1 : (specialFunction._tag - obj._tag));
        }

        public int CompareTo(object obj)
        {
            // A null argument passes through the cast to the typed overload, while an object of
            // another type throws InvalidCastException.
            return CompareTo((SpecialFunction)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer passed in is ignored; the result matches the typed CompareTo.
            SpecialFunction other = (SpecialFunction)obj;
            SpecialFunction specialFunction = this;
            return specialFunction.Equals(null) ? (object.ReferenceEquals((SpecialFunction)obj, null) ? 0 : (-1)) : (object.ReferenceEquals((SpecialFunction)obj, null) ? 1 : (specialFunction._tag - other._tag));
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            SpecialFunction x = this;
            // The hash is just the tag, 0 to 3, whatever comparer is supplied. That agrees with
            // Equals, which also looks only at tags.
            return x.Equals(null) ? 0 : x._tag;
        }

        public sealed override int GetHashCode()
        {
            // Uses the structural overload with FSharp.Core's generic equality comparer, which
            // that overload then ignores.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(SpecialFunction obj, IEqualityComparer comp)
        {
            // comp plays no part; two non-null instances are equal exactly when their tags match,
            // and a non-null instance never equals null.
            SpecialFunction x = this;
            if (x != null)
            {
                if (obj != null)
                {
                    int tag = x._tag;
                    return tag == obj._tag;
                }

                return false;
            }

            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            SpecialFunction x = this;
            // The pattern match turns null and values of other types into false without calling
            // the typed Equals.
            return obj is SpecialFunction specialFunction && x.Equals(specialFunction, comp);
        }

        public bool Equals(SpecialFunction obj)
        {
            SpecialFunction x = this;
            if (x != null)
            {
                if (obj != null)
                {
                    int tag = x._tag;
                    return tag == obj._tag;
                }

                return false;
            }

            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            // Same type-test-then-compare-tags route as the structural object overload, without
            // the comparer argument.
            return obj is SpecialFunction specialFunction && Equals(specialFunction);
        }
    }
}
