/*
 * Models a vocabulary choice as one of two cases: All, which is a single shared instance, or
 * Partial, which wraps a BitArrayInline item. Callers build values with the All property and
 * NewPartial, branch on IsAll, IsPartial or Tag, and read the bits through Partial.Item. Equality,
 * hashing and ordering compare the case first, with All ranked below Partial, and look at the
 * wrapped items only when both values are Partial. The nested debug-view classes and the
 * DebuggerDisplay hook shape how values look in a debugger and hold no logic of their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using Morph.FSContracts;

namespace Morph.DataServices
{
    /// <summary>
    /// Abstract base whose subclasses here are the nested Partial and _All; the internal
    /// constructor stops other assemblies from deriving further cases.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public abstract class VocabularySelection : IEquatable<VocabularySelection>, IStructuralEquatable, IComparable<VocabularySelection>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Created once when the type initializes, so every read of All returns this same
        /// reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly VocabularySelection allInstance = new VocabularySelection._All();

        
        [DebuggerNonUserCode, DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(VocabularySelection))]
        internal VocabularySelection()
        {
        }

        /// <summary>
        /// Returns the shared instance rather than allocating, so repeated reads give one
        /// reference.
        /// </summary>
        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static VocabularySelection All
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get
            {
                return allInstance;
            }
        }

        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsAll
        {
            [DebuggerNonUserCode]
            get
            {
                // Tests the runtime type, not reference identity with allInstance, so any _All
                // object counts as All.
                return this is VocabularySelection._All;
            }
        }

        /// <summary>
        /// Union case index 1 matches the Tag value reported for Partial.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        public static VocabularySelection NewPartial(Morph.FSContracts.BitArrayInline item)
        {
            return new VocabularySelection.Partial(item);
        }

        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsPartial
        {
            [DebuggerNonUserCode]
            get
            {
                return this is VocabularySelection.Partial;
            }
        }

        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                // Derives the tag from the runtime type: 1 for Partial and 0 for anything else, so
                // All is tag 0. The comparison and equality methods compute the same 0 or 1 value
                // inline.
                return this is VocabularySelection.Partial ? 1 : 0;
            }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Renders this value through F# printf formatting. The format text is the argument
            // given to PrintfFormat, and the resulting function is applied to this instance; the
            // DebuggerDisplay attributes on this class and its cases call it.
            return PrintFormatToString<FSharpFunc<VocabularySelection, string>>(new PrintfFormat<FSharpFunc<VocabularySelection, string>, Unit, string, string, string>((br.arr(-945586778)))).Invoke(this);
        }

        public override string ToString()
        {
            // Same mechanism as the debug display, but with a format whose last type argument is
            // VocabularySelection, so its text can differ from what the debugger shows.
            return PrintFormatToString<FSharpFunc<VocabularySelection, string>>(new PrintfFormat<FSharpFunc<VocabularySelection, string>, Unit, string, string, VocabularySelection>((br.arr(-945586795)))).Invoke(this);
        }

        /// <summary>
        /// Orders by case first and by contents second. For example, All compared with a Partial
        /// gives 0 - 1 = -1, so All sorts first; two All values give 0.
        /// </summary>
        public int CompareTo(VocabularySelection obj)
        {
            if (this != null)
            {
                // A null obj ranks below this instance and yields 1.
                if (obj != null)
                {
                    VocabularySelection vocabularySelection = this;
                    int i = vocabularySelection is VocabularySelection.Partial ? 1 : 0;
                    VocabularySelection vocabularySelection2 = obj;
                    int num = vocabularySelection2 is VocabularySelection.Partial ? 1 : 0;
                    if (i == num)
                    {
                        if (this is VocabularySelection.Partial)
                        {
                            VocabularySelection.Partial partial = (VocabularySelection.Partial)(object)this;
                            VocabularySelection.Partial partial2 = (VocabularySelection.Partial)(object)obj;
                            // Two Partial values compare by their items through the item's
                            // IComparable implementation, so their relative order is whatever
                            // BitArrayInline defines.
                            return ((IComparable)(partial.item)).CompareTo(partial2.item);
                        }
                        return 0;
                    }
                    return i - num;
                }
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Uses a cast rather than as, so an argument of another type throws InvalidCastException
        /// instead of being compared as null.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((VocabularySelection)obj);
        }

        /// <summary>
        /// Structural variant with the same case ordering, except that the Partial items are
        /// compared with the supplied comparer passed down to them.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            VocabularySelection obj2 = (VocabularySelection)obj;
            if (this != null)
            {
                if ((VocabularySelection)obj != null)
                {
                    VocabularySelection vocabularySelection = this;
                    int i = vocabularySelection is VocabularySelection.Partial ? 1 : 0;
                    VocabularySelection vocabularySelection2 = obj2;
                    int num = vocabularySelection2 is VocabularySelection.Partial ? 1 : 0;
                    if (i == num)
                    {
                        if (this is VocabularySelection.Partial)
                        {
                            VocabularySelection.Partial partial = (VocabularySelection.Partial)(object)this;
                            VocabularySelection.Partial partial2 = (VocabularySelection.Partial)(object)obj2;
                            return partial.item.CompareTo(partial2.item, comp);
                        }
                        return 0;
                    }
                    return i - num;
                }
                return 1;
            }
            if ((VocabularySelection)obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Hashes by case. A Partial mixes its item's hash, taken through comp, with a constant,
        /// while every other value hashes to 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                VocabularySelection.Partial partial;

                if (this is VocabularySelection.Partial)
                {
                    partial = (VocabularySelection.Partial)(object)this;
                    num = 1;
                    // With num = 1 the shift term is (1 << 6) + (1 >> 2) = 64 + 0 = 64, so the
                    // result is -1640531527 + h + 64 for an item hash h; for h = 0 that is
                    // -1640531463.
                    num = -1640531527 + (partial.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                
                // Only non-Partial values reach this point, so the test yields 0 and every All
                // value shares one hash.
                VocabularySelection vocabularySelection = this;
                return vocabularySelection is VocabularySelection.Partial ? 1 : 0;
            }
            return 0;
        }

        /// <summary>
        /// Uses the F# generic equality comparer as the default comp. The override is sealed, so
        /// cases cannot replace it.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Returns true only when both sides are the same case. Two All values are always equal,
        /// and two Partial values are equal when their items are equal under comp; a null obj gives
        /// false.
        /// </summary>
        public bool Equals(VocabularySelection obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    VocabularySelection vocabularySelection = this;
                    int i = vocabularySelection is VocabularySelection.Partial ? 1 : 0;
                    VocabularySelection vocabularySelection2 = obj;
                    int num = vocabularySelection2 is VocabularySelection.Partial ? 1 : 0;
                    if (i == num)
                    {
                        if (this is VocabularySelection.Partial)
                        {
                            VocabularySelection.Partial partial = (VocabularySelection.Partial)(object)this;
                            VocabularySelection.Partial partial2 = (VocabularySelection.Partial)(object)obj;
                            return partial.item.Equals(partial2.item, comp);
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        /// <summary>
        /// Uses as, so an object of any other type becomes null and yields false rather than
        /// throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return this.Equals(obj as VocabularySelection, comp);
        }

        /// <summary>
        /// Uses the same case test as the comparer overload, but Partial items are compared with
        /// their own Equals and no comparer.
        /// </summary>
        public bool Equals(VocabularySelection obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    VocabularySelection vocabularySelection = this;
                    int i = vocabularySelection is VocabularySelection.Partial ? 1 : 0;
                    VocabularySelection vocabularySelection2 = obj;
                    int num = vocabularySelection2 is VocabularySelection.Partial ? 1 : 0;
                    if (i == num)
                    {
                        if (this is VocabularySelection.Partial)
                        {
                            VocabularySelection.Partial partial = (VocabularySelection.Partial)(object)this;
                            VocabularySelection.Partial partial2 = (VocabularySelection.Partial)(object)obj;
                            return partial.item.Equals(partial2.item);
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return !(obj != null);
        }

        /// <summary>
        /// Sealed override that delegates to the typed Equals; a non-VocabularySelection argument
        /// gives false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            return this.Equals(obj as VocabularySelection);
        }

        /// <summary>
        /// Debugger proxy for Partial; it holds the case object in a field hidden from the debugger
        /// display.
        /// </summary>
        [SpecialName]
        internal sealed class PartialDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal VocabularySelection.Partial partialCase;

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(VocabularySelection))]
            [DebuggerNonUserCode]
            public PartialDebugView(VocabularySelection.Partial a)
            {
                this.partialCase = a;
            }
        }

        /// <summary>
        /// Debugger proxy for _All, holding the case in a hidden field; _All has no data to show.
        /// </summary>
        [SpecialName]
        internal sealed class AllDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal VocabularySelection._All allCase;

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(VocabularySelection))]
            [DebuggerNonUserCode]
            public AllDebugView(VocabularySelection._All a)
            {
                this.allCase = a;
            }
        }

        /// <summary>
        /// The Partial case, carrying one BitArrayInline. Its constructor is internal, so code
        /// outside this assembly creates it through NewPartial.
        /// </summary>
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(VocabularySelection.PartialDebugView))]
        public class Partial : VocabularySelection
        {
            /// <summary>
            /// Read-only after construction. Item exposes it, and the equality, hashing and
            /// comparison members read it directly.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Morph.FSContracts.BitArrayInline item;

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(VocabularySelection))]
            [DebuggerNonUserCode]
            internal Partial(Morph.FSContracts.BitArrayInline a)
            {
                this.item = a;
            }
            
            /// <summary>
            /// Marks this as field index 0 of union case 1.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public Morph.FSContracts.BitArrayInline Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// The All case. It is sealed and has no fields, so any two instances are equal and compare
        /// as 0.
        /// </summary>
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(VocabularySelection.AllDebugView))]
        internal sealed class _All : VocabularySelection
        {
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(VocabularySelection))]
            [DebuggerNonUserCode]
            internal _All()
            {
            }
        }
    }
}
