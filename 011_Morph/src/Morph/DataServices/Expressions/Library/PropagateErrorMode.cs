/*
 * A payload-free three-case value shaped like an F# union, as marked by
 * CompilationMapping(SumType). Three cached instances carry tags 0, 1 and 2, and the static case
 * properties hand out those shared objects. The Is* tests, Tag, hashing, equality and ordering all
 * read the single _tag field, so two instances with the same tag behave as the same case. Cases
 * order as PropagateAny < DontPropagate < PropagateFirst, and text is produced with FSharp.Core
 * printf formatting, using a format fetched from FormatStringSource by key.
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
    public sealed class PropagateErrorMode : IEquatable<PropagateErrorMode>, IComparable<PropagateErrorMode>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly PropagateErrorMode propagateAnyInstance = new PropagateErrorMode(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly PropagateErrorMode dontPropagateInstance = new PropagateErrorMode(1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly PropagateErrorMode propagateFirstInstance = new PropagateErrorMode(2);

        [DebuggerNonUserCode]
        internal PropagateErrorMode(int tag)
        {
            this._tag = tag;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static PropagateErrorMode PropagateAny { [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 0)]
get
        {
            return propagateAnyInstance;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsPropagateAny { [DebuggerNonUserCode]
get
        {
            return Tag == 0;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static PropagateErrorMode DontPropagate { [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 1)]
get
        {
            return dontPropagateInstance;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDontPropagate { [DebuggerNonUserCode]
get
        {
            return Tag == 1;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static PropagateErrorMode PropagateFirst { [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 2)]
get
        {
            return propagateFirstInstance;
        }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsPropagateFirst { [DebuggerNonUserCode]
get
        {
            return Tag == 2;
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
        /// Backs the DebuggerDisplay attribute, where nq drops the surrounding quotes. It builds a
        /// printf function from the keyed format on every call and applies it to this instance.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            FSharpFunc<PropagateErrorMode, string> fSharpFunc = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PropagateErrorMode, string>, Unit, string, string, string>(FormatStringSource.GetFormat(-1288353684)));
            return fSharpFunc.Invoke(this);
        }

        public override string ToString()
        {
            // Works the same way as __DebugDisplay, but the format's last type argument is the
            // union type instead of string, and it is fetched under a different key.
            FSharpFunc<PropagateErrorMode, string> fSharpFunc = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<PropagateErrorMode, string>, Unit, string, string, PropagateErrorMode>(FormatStringSource.GetFormat(-1288353767)));
            return fSharpFunc.Invoke(this);
        }

        public int CompareTo(PropagateErrorMode obj)
        {
            PropagateErrorMode propagateErrorMode = this;
            // With this instance live, Equals(null) is false, so a null argument yields 1 and any
            // other argument yields the tag difference. For example, PropagateAny (0) against
            // PropagateFirst (2) gives -2. Tags stay within 0 to 2, so the subtraction cannot
            // overflow.
            return propagateErrorMode.Equals(null) ? (object.ReferenceEquals(obj, null) ? 0 : (-1)) : (object.ReferenceEquals(obj, null) ? 1 : (propagateErrorMode._tag - obj._tag));
        }

        public int CompareTo(object obj)
        {
            // The cast lets null through to the typed overload, but any object of another type
            // throws InvalidCastException.
            return CompareTo((PropagateErrorMode)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            PropagateErrorMode other = (PropagateErrorMode)obj;
            PropagateErrorMode propagateErrorMode = this;
            // The comp argument is never used; ordering is by tag, exactly as in the typed
            // overload.
            return propagateErrorMode.Equals(null) ? (object.ReferenceEquals((PropagateErrorMode)obj, null) ? 0 : (-1)) : (object.ReferenceEquals((PropagateErrorMode)obj, null) ? 1 : (propagateErrorMode._tag - other._tag));
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            PropagateErrorMode x = this;
            // Ignores comp and uses the tag itself as the hash, so the three cases hash to 0, 1
            // and 2.
            return x.Equals(null) ? 0 : x._tag;
        }

        public sealed override int GetHashCode()
        {
            // Delegating to the structural overload keeps both hash paths identical.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(PropagateErrorMode obj, IEqualityComparer comp)
        {
            PropagateErrorMode x = this;
            if (x != null)
            {
                if (obj != null)
                {
                    // Only the tags are compared, so reference identity never matters.
                    int tag = x._tag;
                    return tag == obj._tag;
                }

                return false;
            }

            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            PropagateErrorMode x = this;
            // An argument that is not a PropagateErrorMode, including null, fails the type test
            // and returns false.
            return obj is PropagateErrorMode propagateErrorMode && x.Equals(propagateErrorMode, comp);
        }

        public bool Equals(PropagateErrorMode obj)
        {
            PropagateErrorMode x = this;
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
            // The type pattern rejects null and foreign types before the tag comparison runs.
            return obj is PropagateErrorMode propagateErrorMode && Equals(propagateErrorMode);
        }
    }
}
