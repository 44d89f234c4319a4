/*
 * Represents a choice of which duplicate fields to keep, as a two-case union: All, or Specific
 * with an explicit array of Field values. Callers use the All property for the first case and
 * NewSpecific for the second, then branch on IsAll, IsSpecific or Tag. Equality and hashing first
 * compare the case (Tag 0 or 1), then compare the wrapped arrays element by element when both
 * values are Specific. ToString and the debugger display both render through an F# printf format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices;

/// <summary>
/// Abstract base for both cases; its constructor is internal, so only the nested _All and Specific
/// classes shown here derive from it.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class KeepDuplicateFields : IEquatable<KeepDuplicateFields>,
    IStructuralEquatable {
    /// <summary>
    /// Shared instance that the All property hands out, so each read of All returns this same
    /// object.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly KeepDuplicateFields AllInstance = new _All();

    [DebuggerNonUserCode]
    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields |
                      DynamicallyAccessedMemberTypes.NonPublicFields |
                      DynamicallyAccessedMemberTypes.PublicNestedTypes |
                      DynamicallyAccessedMemberTypes.NonPublicNestedTypes |
                      DynamicallyAccessedMemberTypes.PublicProperties |
                      DynamicallyAccessedMemberTypes.NonPublicProperties,
        typeof(KeepDuplicateFields))]
    internal KeepDuplicateFields() {
    }

    /// <summary>
    /// Entry point for the All case; it allocates nothing.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static KeepDuplicateFields All {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get {
            return AllInstance;
        }
    }

    /// <summary>
    /// Checks the runtime type rather than comparing with AllInstance, so any _All object counts,
    /// not just the shared one.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsAll {
        [DebuggerNonUserCode]
        get {
            return this is _All;
        }
    }

    /// <summary>
    /// Wraps the given array as a Specific case. The array reference is stored as is, with no copy
    /// and no null check, so later changes to the caller's array show through Item and affect
    /// equality and hashing.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static KeepDuplicateFields NewSpecific(Field[] item) {
        return new Specific(item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSpecific {
        [DebuggerNonUserCode]
        get {
            return this is Specific;
        }
    }

    /// <summary>
    /// Case number used throughout equality and hashing: 1 for Specific, 0 for every other
    /// instance, which here means _All.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag {
        [DebuggerNonUserCode]
        get {
            int result;
            if (this is Specific) {
                result = 1;
            } else {
                result = 0;
            }
            return result;
        }
    }

    /// <summary>
    /// Debugger text, used through the DebuggerDisplay attribute with nq so it is shown without
    /// quotes; the format comes from FormatStringSource and is applied to this value.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay() {
        return ExtraTopLevelOperators
            .PrintFormatToString<FSharpFunc<KeepDuplicateFields, string>>(
                new PrintfFormat<FSharpFunc<KeepDuplicateFields, string>, Unit,
                    string, string, string>(
                    FormatStringSource.awh(-1288353684)))
            .Invoke(this);
    }

    /// <summary>
    /// Formats this value with an F# printf format taken from FormatStringSource, the same way as
    /// the debugger text but with its own format.
    /// </summary>
    public override string ToString() {
        return ExtraTopLevelOperators
            .PrintFormatToString<FSharpFunc<KeepDuplicateFields, string>>(
                new PrintfFormat<FSharpFunc<KeepDuplicateFields, string>, Unit,
                    string, string, KeepDuplicateFields>(
                    FormatStringSource.awh(-1288353767)))
            .Invoke(this);
    }

    /// <summary>
    /// Hashes with the supplied comparer. Any _All returns its tag, 0, so all of them hash alike,
    /// which matches Equals treating any two _All values as equal.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
            var num = 0;
            switch (this) {
                case Specific specific: {
                    var specific2 = specific;
                    num = 1;
                    // For Specific, num is 1, so this is -1640531527 + arrayHash + (1 << 6) + (1
                    // >> 2) = -1640531527 + arrayHash + 64. For example, an array hash of 10 gives
                    // -1640531453. The array hash comes from F# generic hashing through comp, so
                    // it follows the elements' contents.
                    return -1640531527 + (LanguagePrimitives.HashCompare
                                             .GenericHashWithComparerIntrinsic<Field
                                                 []>(
                                                 comp, specific2.item) +
                                          (num << 6) + (num >> 2));
                }
                // Reached only by non-Specific instances, so the result is always 0.
                default: {
                    var _ = this;
                    int result;
                    if (_ is Specific) {
                        result = 1;
                    } else {
                        result = 0;
                    }
                    return result;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Sealed so neither case can change hashing; it uses the F# generic equality comparer so that
    /// equal values hash alike.
    /// </summary>
    public sealed override int GetHashCode() {
        var comparer = LanguagePrimitives.GenericEqualityComparer;
        return GetHashCode(comparer);
    }

    /// <summary>
    /// Comparer-based equality. Both tags are worked out first; different cases are never equal.
    /// Two Specific values are compared through their arrays with comp, and two _All values are
    /// equal with nothing more to check. A null obj gives false.
    /// </summary>
    public bool Equals(KeepDuplicateFields obj, IEqualityComparer comp) {
        if (this != null) {
            if (obj != null) {
                int num;
                switch (this) {
                    case Specific _: {
                        num = 1;
                        break;
                    }
                    default: {
                        var _ = this;
                        int num2;
                        if (_ is Specific) {
                            num2 = 1;
                        } else {
                            num2 = 0;
                        }

                        num = num2;
                        break;
                    }
                }

                int num3;
                switch (obj) {
                    case Specific _: {
                        num3 = 1;
                        break;
                    }
                    default: {
                        var _ = obj;
                        int num4;
                        if (_ is Specific) {
                            num4 = 1;
                        } else {
                            num4 = 0;
                        }

                        num3 = num4;
                        break;
                    }
                }

                // Once the tags match, casting obj to Specific cannot fail inside the Specific
                // branch.
                if (num == num3) {
                    switch (this) {
                        case Specific specific: {
                            var specific2 = specific;
                            var specific3 = (Specific)obj;
                            return LanguagePrimitives.HashCompare
                                .GenericEqualityWithComparerIntrinsic<Field[]>(
                                    comp, specific2.item, specific3.item);
                        }
                        // Both values are the All case, which carries no data.
                        default:
                            return true;
                    }
                }

                return false;
            }

            return false;
        }

        // Only reached when this is null, a case that cannot arise through a normal instance call.
        return obj == null;
    }

    /// <summary>
    /// Any obj that is not a KeepDuplicateFields, null included, is unequal.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp) {
        var keepDuplicateFields = obj as KeepDuplicateFields;
        if (keepDuplicateFields != null) {
            return Equals(keepDuplicateFields, comp);
        }

        return false;
    }

    /// <summary>
    /// Same tag-then-array logic as the comparer overload, but the arrays are compared with F#
    /// generic equality and no explicit comparer.
    /// </summary>
    public bool Equals(KeepDuplicateFields obj) {
        if (this != null) {
            if (obj != null) {
                int num;
                switch (this) {
                    case Specific _: {
                        num = 1;
                        break;
                    }
                    default: {
                        var _ = this;
                        int num2;
                        if (_ is Specific) {
                            num2 = 1;
                        } else {
                            num2 = 0;
                        }

                        num = num2;
                        break;
                    }
                }

                int num3;
                switch (obj) {
                    case Specific _: {
                        num3 = 1;
                        break;
                    }
                    default: {
                        var _ = obj;
                        int num4;
                        if (_ is Specific) {
                            num4 = 1;
                        } else {
                            num4 = 0;
                        }

                        num3 = num4;
                        break;
                    }
                }

                if (num == num3) {
                    switch (this) {
                        case Specific specific: {
                            var specific2 = specific;
                            var specific3 = (Specific)obj;
                            // Element-by-element comparison of the two Field arrays, so two
                            // Specific values built from different arrays with equal contents are
                            // equal.
                            return LanguagePrimitives.HashCompare
                                .GenericEqualityERIntrinsic<Field[]>(
                                    specific2.item, specific3.item);
                        }
                        default:
                            return true;
                    }
                }

                return false;
            }

            return false;
        }

        return obj == null;
    }

    /// <summary>
    /// Sealed, like GetHashCode, so the two stay consistent; it routes to the typed Equals.
    /// </summary>
    public sealed override bool Equals(object obj) {
        var keepDuplicateFields = obj as KeepDuplicateFields;
        if (keepDuplicateFields != null) {
            return Equals(keepDuplicateFields);
        }

        return false;
    }

    /// <summary>
    /// The data-free All case. Within this code it is constructed only for AllInstance.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(AllDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal sealed class _All : KeepDuplicateFields {
        [DebuggerNonUserCode]
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields |
                          DynamicallyAccessedMemberTypes.NonPublicFields |
                          DynamicallyAccessedMemberTypes.PublicProperties |
                          DynamicallyAccessedMemberTypes.NonPublicProperties,
            typeof(KeepDuplicateFields))]
        internal _All() {
        }
    }

    /// <summary>
    /// Debugger proxy for _All that only keeps the viewed value in a field hidden from the
    /// debugger.
    /// </summary>
    [SpecialName]
    internal sealed class AllDebugView {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal _All Value;

        [DebuggerNonUserCode]
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields |
                          DynamicallyAccessedMemberTypes.NonPublicFields |
                          DynamicallyAccessedMemberTypes.PublicProperties |
                          DynamicallyAccessedMemberTypes.NonPublicProperties,
            typeof(KeepDuplicateFields))]
        public AllDebugView(_All a) {
            Value = a;
        }
    }

    /// <summary>
    /// The case that carries an explicit Field array. Unlike _All it is public and not sealed.
    /// </summary>
    [Serializable]
    [SpecialName]
    [DebuggerTypeProxy(typeof(SpecificDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class Specific : KeepDuplicateFields {
        /// <summary>
        /// The wrapped array, exactly as passed to NewSpecific; it may be null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Field[] item;

        /// <summary>
        /// Stores the reference without copying, so the Specific value and the caller share one
        /// array.
        /// </summary>
        [DebuggerNonUserCode]
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields |
                          DynamicallyAccessedMemberTypes.NonPublicFields |
                          DynamicallyAccessedMemberTypes.PublicProperties |
                          DynamicallyAccessedMemberTypes.NonPublicProperties,
            typeof(KeepDuplicateFields))]
        internal Specific(Field[] a) {
            item = a;
        }

        /// <summary>
        /// Public read access to the wrapped array. It returns the stored array itself, so writing
        /// to its elements changes this value's equality and hash.
        /// </summary>
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public Field[] Item {
            [DebuggerNonUserCode]
            get {
                return item;
            }
        }
    }

    /// <summary>
    /// Debugger proxy for Specific; it only holds the viewed value.
    /// </summary>
    [SpecialName]
    internal sealed class SpecificDebugView {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Specific Value;

        [DebuggerNonUserCode]
        [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields |
                          DynamicallyAccessedMemberTypes.NonPublicFields |
                          DynamicallyAccessedMemberTypes.PublicProperties |
                          DynamicallyAccessedMemberTypes.NonPublicProperties,
            typeof(KeepDuplicateFields))]
        public SpecificDebugView(Specific a) {
            Value = a;
        }
    }
}
