/*
 * Models a selection of unique values as one of two cases: All, which carries no data and is
 * served from one shared instance, or Partial, which wraps a BitArrayInline. Callers get values
 * from the All property or NewPartial, and tell them apart with IsAll, IsPartial or Tag. Equality,
 * hashing and ordering are structural. Two values are first compared by case, and only when both
 * are Partial is the wrapped BitArrayInline consulted, with any comparer the caller supplies
 * passed through to it. Debugger proxies and a printf-style display hook control how values appear
 * while debugging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Morph.FSContracts.Profiling.Domain;

namespace Morph
{
    namespace FSContracts
    {
        namespace Profiling
        {
            namespace Domain
            {
                /// <summary>
                /// Only code in this assembly can derive from this class, because its sole
                /// constructor is internal. Every member below treats any instance that is not
                /// Partial as the All case.
                /// </summary>
                [Serializable, CompilationMapping(SourceConstructFlags.SumType)]
                [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
                [DebuggerDisplay("{__DebugDisplay(),nq}")]
                public abstract class UniqueValuesSelection : IEquatable<UniqueValuesSelection>, IStructuralEquatable, IComparable<UniqueValuesSelection>, IComparable, IStructuralComparable
                {
                    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                    internal static readonly UniqueValuesSelection AllInstance = new _All();

                    [DebuggerNonUserCode]
                    internal UniqueValuesSelection()
                    {
                    }

                    [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
                    public static UniqueValuesSelection All
                    {
                        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                        get
                        {
                            return AllInstance;
                        }
                    }

                    [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
                    public bool IsAll
                    {
                        [DebuggerNonUserCode]
                        get
                        {
                            // A type test rather than a reference check, so any _All instance
                            // counts as All, not only AllInstance.
                            return this is _All;
                        }
                    }

                    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                    public static UniqueValuesSelection NewPartial(BitArrayInline item)
                    {
                        return new Partial(item);
                    }

                    [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
                    public bool IsPartial
                    {
                        [DebuggerNonUserCode]
                        get
                        {
                            return this is Partial;
                        }
                    }

                    [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
                    public int Tag
                    {
                        [DebuggerNonUserCode]
                        get
                        {
                            int result;
                            // The numbers match the union case indices in the CompilationMapping
                            // attributes: 0 for All and 1 for Partial.
                            if (this is Partial)
                            {
                                result = 1;
                            }
                            else
                            {
                                result = 0;
                            }
                            return result;
                        }
                    }

                    [SpecialName, DebuggerNonUserCode]
                    internal object __DebugDisplay()
                    {
                        // Builds a formatting function from a format fetched through
                        // KeyResolver.aop with a numeric key, then applies it to this value. The
                        // DebuggerDisplay attributes call it and show the result without quotes.
                        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UniqueValuesSelection, string>>(new PrintfFormat<FSharpFunc<UniqueValuesSelection, string>, Unit, string, string, string>(KeyResolver.aop(925073464))).Invoke(this);
                    }

                    public override string ToString()
                    {
                        // Uses the same formatting machinery as __DebugDisplay, but with a
                        // different key and a format typed over UniqueValuesSelection.
                        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<UniqueValuesSelection, string>>(new PrintfFormat<FSharpFunc<UniqueValuesSelection, string>, Unit, string, string, UniqueValuesSelection>(KeyResolver.aop(925073453))).Invoke(this);
                    }

                    /// <summary>
                    /// Orders values by case first and only then by contents. All sorts before
                    /// every Partial, and two Partials compare by their BitArrayInline.
                    /// </summary>
                    public int CompareTo(UniqueValuesSelection obj)
                    {
                        if (this != null)
                        {
                            if (obj != null)
                            {
                                int num = this is Partial ? 1 : 0;
                                int num2 = obj is Partial ? 1 : 0;
                                if (num == num2)
                                {
                                    bool flag = this is Partial;
                                    if (flag)
                                    {
                                        var partial = (Partial)this;
                                        var partial2 = (Partial)(object)obj;
                                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                                        BitArrayInline bitArrayInline = partial.item;
                                        BitArrayInline other = partial2.item;
                                        // Passes the F# generic comparer into
                                        // BitArrayInline.CompareTo, so this overload behaves like
                                        // CompareTo(obj, comp) called with that comparer.
                                        return bitArrayInline.CompareTo(other, genericComparer);
                                    }
                                    // Two All values are always equal in ordering, since they
                                    // carry nothing to compare.
                                    return 0;
                                }
                                // Example: All compared with a Partial gives 0 - 1 = -1, and a
                                // Partial compared with All gives 1 - 0 = 1.
                                return num - num2;
                            }
                            // A non-null value compares greater than null, so null sorts first.
                            return 1;
                        }
                        bool flag2 = obj != null;
                        if (flag2)
                        {
                            return -1;
                        }
                        return 0;
                    }

                    public int CompareTo(object obj)
                    {
                        // The cast throws InvalidCastException when obj is some other type, while
                        // a null obj gets through the cast and reaches the null branch, which
                        // returns 1.
                        return this.CompareTo((UniqueValuesSelection)obj);
                    }

                    /// <summary>
                    /// Follows the same case-then-contents order as the typed overload, but hands
                    /// the caller's comparer to BitArrayInline.CompareTo instead of the generic
                    /// one.
                    /// </summary>
                    public int CompareTo(object obj, IComparer comp)
                    {
                        var other = (UniqueValuesSelection)obj;
                        if (this != null)
                        {
                            if ((UniqueValuesSelection)obj != null)
                            {
                                int num = this is Partial ? 1 : 0;
                                int num2 = other is Partial ? 1 : 0;
                                if (num == num2)
                                {
                                    bool flag = this is Partial;
                                    if (flag)
                                    {
                                        var partial = (Partial)this;
                                        var partial2 = (Partial)(object)other;
                                        BitArrayInline bitArrayInline = partial.item;
                                        BitArrayInline other2 = partial2.item;
                                        return bitArrayInline.CompareTo(other2, comp);
                                    }
                                    return 0;
                                }
                                return num - num2;
                            }
                            return 1;
                        }
                        if ((UniqueValuesSelection)obj != null)
                        {
                            return -1;
                        }
                        return 0;
                    }

                    /// <summary>
                    /// Hashes by case. All always yields 0, and a Partial mixes its case number
                    /// into the hash of its BitArrayInline, computed with the same comparer.
                    /// </summary>
                    public int GetHashCode(IEqualityComparer comp)
                    {
                        if (this != null)
                        {
                            int num = 0;
                            bool flag = this is Partial;
                            if (flag)
                            {
                                var partial = (Partial)this;
                                num = 1;
                                // Example: num is 1, so (1 << 6) + (1 >> 2) = 64 + 0 = 64, and the
                                // result is -1640531527 + (itemHash + 64), with int arithmetic
                                // wrapping on overflow.
                                return -1640531527 + (partial.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                            }
                            bool flag2 = this is Partial;
                            if (flag2)
                            {
                                return 1;
                            }
                            // The All case reaches this return and hashes to 0.
                            return 0;
                        }
                        return 0;
                    }

                    public sealed override int GetHashCode()
                    {
                        // Routes the default hash through F#'s generic equality comparer, so the
                        // BitArrayInline hash is computed with that comparer.
                        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                    }

                    public bool Equals(object obj, IEqualityComparer comp)
                    {
                        if (this != null)
                        {
                            // The as cast makes objects of other types compare unequal instead of
                            // throwing, unlike CompareTo(object).
                            UniqueValuesSelection uniqueValuesSelection = obj as UniqueValuesSelection;
                            if (uniqueValuesSelection != null)
                            {
                                int num = this is Partial ? 1 : 0;
                                int num2 = uniqueValuesSelection is Partial ? 1 : 0;
                                if (num == num2)
                                {
                                    bool flag = this is Partial;
                                    if (flag)
                                    {
                                        var partial = (Partial)this;
                                        var partial2 = (Partial)(object)uniqueValuesSelection;
                                        BitArrayInline bitArrayInline = partial.item;
                                        BitArrayInline bitArrayInline2 = partial2.item;
                                        // The caller's comparer decides equality of the wrapped
                                        // BitArrayInline values.
                                        return bitArrayInline.Equals(bitArrayInline2, comp);
                                    }
                                    // Two All values are always equal.
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        }
                        return obj == null;
                    }

                    public bool Equals(UniqueValuesSelection obj)
                    {
                        if (this != null)
                        {
                            if (obj != null)
                            {
                                int num = this is Partial ? 1 : 0;
                                int num2 = obj is Partial ? 1 : 0;
                                if (num == num2)
                                {
                                    bool flag = this is Partial;
                                    if (flag)
                                    {
                                        var partial = (Partial)this;
                                        var partial2 = (Partial)(object)obj;
                                        // Uses BitArrayInline's own Equals without a comparer,
                                        // unlike Equals(object, comp).
                                        return partial.item.Equals(partial2.item);
                                    }
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        }
                        return obj == null;
                    }

                    public sealed override bool Equals(object obj)
                    {
                        // The as cast turns a non-matching type into null, and the typed Equals
                        // returns false for a null argument, so such objects are never equal.
                        return this.Equals(obj as UniqueValuesSelection);
                    }

                    [SpecialName]
                    internal sealed class PartialDebugView
                    {
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal Partial PartialValue;

                        [DebuggerNonUserCode]
                        public PartialDebugView(Partial a)
                        {
                            this.PartialValue = a;
                        }
                    }

                    [SpecialName]
                    internal sealed class AllDebugView
                    {
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal _All AllValue;

                        [DebuggerNonUserCode]
                        public AllDebugView(_All a)
                        {
                            this.AllValue = a;
                        }
                    }

                    [SpecialName]
                    [DebuggerTypeProxy(typeof(PartialDebugView))]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    [Serializable]
                    public class Partial : UniqueValuesSelection
                    {
                        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                        internal readonly BitArrayInline item;

                        [DebuggerNonUserCode]
                        internal Partial(BitArrayInline a)
                        {
                            this.item = a;
                        }

                        [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                        public BitArrayInline Item
                        {
                            [DebuggerNonUserCode]
                            get
                            {
                                return this.item;
                            }
                        }
                    }

                    [SpecialName]
                    [Serializable]
                    [DebuggerTypeProxy(typeof(AllDebugView))]
                    [DebuggerDisplay("{__DebugDisplay(),nq}")]
                    internal sealed class _All : UniqueValuesSelection
                    {
                        [DebuggerNonUserCode]
                        internal _All()
                        {
                        }
                    }
                }
            }
        }
    }
}
