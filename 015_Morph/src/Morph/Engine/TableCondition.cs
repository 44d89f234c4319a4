/*
 * Decides whether a condition holds for one input dataset of an action, and reports why. getResult
 * picks the first or second input using TableConditionConfig.Input, then branches on
 * TableConditionMode. The TableEmpty and TableNotEmpty modes only test the row count.
 * ConditionAllRows and ConditionAnyRow parse the condition text with Formula.parseWithWarnings,
 * then either test it row by row through evaluateAllRows or evaluateAnyRow, or, when the formula
 * references no fields, evaluate it once at row 0. The outcome is a ConditionResult, which is
 * either Negative or Positive with a PositiveResultReason, paired with the parser warnings. Each
 * union-like type compares, hashes and tests equality by its case first and its payload second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Morph.DataServices.Expressions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Microsoft.FSharp.Core;

namespace Morph.Engine {

    /// <summary>
    /// Groups the result, mode, input and config types with the evaluation functions. It holds no
    /// state of its own, so each call to getResult depends only on the config it is given and the
    /// dataset that config points to.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class TableCondition {

        /// <summary>
        /// Outcome of a condition check, with two cases: Positive, which wraps a
        /// PositiveResultReason, and Negative, which carries nothing. There is no stored tag field
        /// here; the case is decided by runtime type tests against the nested subclasses.
        /// Comparison and equality rely on that split, with Negative as code 1 and everything else
        /// as code 0.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public abstract class ConditionResult : IEquatable<ConditionResult>, IStructuralEquatable, IComparable<ConditionResult>, IComparable, IStructuralComparable
        {

            /// <summary>
            /// Shared instance that the Negative property hands out. Negative carries no data, so
            /// one object serves every caller. Equality and comparison never depend on reference
            /// identity, so a separately built _Negative would still compare equal.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly ConditionResult negativeInstance = new _Negative();


            /// <summary>
            /// Pure type test. Because every instance is either Positive or _Negative, IsPositive
            /// and IsNegative are always opposites for a non-null value.
            /// </summary>
            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsPositive {
                [DebuggerNonUserCode]
                get { return this is Positive; }
            }

            /// <summary>
            /// Returns the shared negativeInstance rather than allocating, unlike NewPositive,
            /// which builds a new object on every call.
            /// </summary>
            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static ConditionResult Negative {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return negativeInstance; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsNegative {
                [DebuggerNonUserCode]
                get { return this is _Negative; }
            }

            /// <summary>
            /// Derived from the runtime type: 1 for _Negative and 0 otherwise, which in this
            /// hierarchy means Positive. CompareTo, Equals and GetHashCode repeat the same 0/1 test
            /// inline instead of calling this property.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get {
                    return this is _Negative ? 1 : 0;
                }
            }

            /// <summary>
            /// Positive case. The class is public so callers can cast to it and read Item, but its
            /// constructor is internal, so new instances come from NewPositive.
            /// </summary>
            [Serializable, SpecialName]
            [DebuggerTypeProxy(typeof(PositiveDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Positive : ConditionResult
            {
                /// <summary>
                /// The reason this result is positive. It is set once in the constructor and read
                /// by equality, hashing and comparison.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly PositiveResultReason item;

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public PositiveResultReason Item {
                    [DebuggerNonUserCode]
                    get { return this.item; }
                }

                /// <summary>
                /// Stores the reason as given. NewPositive is the public path to this constructor.
                /// </summary>
                [DebuggerNonUserCode]
                internal Positive(PositiveResultReason item) : base()
                {
                    this.item = item;
                }
            }

            /// <summary>
            /// Payload-free negative case. It is sealed and internal, and the value that callers
            /// receive is the shared negativeInstance.
            /// </summary>
            [Serializable, SpecialName]
            [DebuggerTypeProxy(typeof(NegativeDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class _Negative : ConditionResult
            {
                [DebuggerNonUserCode]
                internal _Negative() : base()
                {
                }
            }

            /// <summary>
            /// Debugger proxy named by the DebuggerTypeProxy attribute on Positive. It keeps a
            /// hidden reference to the case it shows and adds no behaviour.
            /// </summary>
            [SpecialName]
            internal sealed class PositiveDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal TableCondition.ConditionResult.Positive positive;

                [DebuggerNonUserCode]
                public PositiveDebugView(TableCondition.ConditionResult.Positive positive)
                {
                    this.positive = positive;
                }
            }

            /// <summary>
            /// Debugger proxy for the _Negative case. It holds the instance and nothing else.
            /// </summary>
            [SpecialName]
            internal sealed class NegativeDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal TableCondition.ConditionResult._Negative negative;

                [DebuggerNonUserCode]
                public NegativeDebugView(TableCondition.ConditionResult._Negative negative)
                {
                    this.negative = negative;
                }
            }

            /// <summary>
            /// Internal, so that the only subclasses are the nested Positive and _Negative cases
            /// declared in this assembly.
            /// </summary>
            [DebuggerNonUserCode]
            internal ConditionResult() : base()
            {
            }

            /// <summary>
            /// Allocates a new Positive on every call. Two results built from the same reason are
            /// distinct objects, but Equals and CompareTo treat them as equal because both compare
            /// the reasons by tag.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static ConditionResult NewPositive(PositiveResultReason item)
            {
                return new Positive(item);
            }

            /// <summary>
            /// Text that the DebuggerDisplay attribute uses. It formats the value with FSharp.Core
            /// structured printing, like ToString, but with a different format specifier.
            /// </summary>
            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<ConditionResult, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Structured text such as the case name with its reason, produced by FSharp.Core
            /// printf-style formatting.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<ConditionResult, string>, Unit, string, string, ConditionResult>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by case first, then by reason. Positive (code 0) sorts before Negative (code
            /// 1), so comparing a Positive with a Negative returns 0 - 1 = -1. For two Positives
            /// the result comes from PositiveResultReason.CompareTo with the FSharp generic
            /// comparer: Positive(TableIsEmpty) against Positive(OnCondition) gives 0 - 3 = -3. Two
            /// Negatives give 0, and a null argument gives 1.
            /// </summary>
            public int CompareTo(ConditionResult obj)
            {
                if (this == null)
                {
                    return obj == null ? 0 : -1;
                }
                if (obj == null)
                {
                    return 1;
                }
                // Case codes that mirror Tag. Both are 0 or 1, so the num - num2 below can only be
                // -1, 0 or 1.
                int num = this is _Negative ? 1 : 0;
                int num2 = obj is _Negative ? 1 : 0;
                if (num == num2)
                {
                    // Equal codes with this being Positive mean obj is also Positive, so the cast
                    // on the next lines always meets a Positive.
                    if (this is Positive)
                    {
                        Positive expr = (Positive)this;
                        Positive positive = (Positive)obj;
                        IComparer genericComparer = LanguagePrimitives.GenericComparer;
                        PositiveResultReason item = expr.item; PositiveResultReason item2 = positive.item;
                        return item.CompareTo(item2, genericComparer);
                    }
                    return 0;
                }
                return num - num2;
            }

            /// <summary>
            /// Casts the argument and delegates to the typed overload. A null argument passes
            /// through the cast and sorts below this instance.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((ConditionResult)obj);
            }

            /// <summary>
            /// Structural comparison. It gives the same ordering as CompareTo(ConditionResult), but
            /// passes the caller's IComparer down to the reason comparison instead of the generic
            /// comparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var arg = (ConditionResult)obj;
                if (this != null) {
                    if ((ConditionResult)obj != null) {
                        // Same 0/1 case split as the typed overload. The subtraction at the end
                        // orders Positive before Negative.
                        int num = this is _Negative ? 1 : 0;
                        int num2 = arg is _Negative ? 1 : 0;
                        if (num == num2) {
                            if (this is Positive) {
                                Positive expr = (Positive)this;
                                Positive positive = (Positive)arg;
                                PositiveResultReason item = expr.item;
                                PositiveResultReason item2 = positive.item;
                                return item.CompareTo(item2, comp);
                            }
                            return 0;
                        }
                        return num - num2;
                    }
                    return 1;
                }
                if ((ConditionResult)obj != null) {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Negative hashes to 1. Positive mixes the reason's hash into a seed of 0. For
            /// OnCondition the reason hash is its tag, 3, and both shifts of 0 are 0, so the result
            /// is -1640531527 + 3 = -1640531524. Values that Equals treats as equal therefore
            /// always get the same hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    var num = 0;
                    Positive expr;
                    if (this is Positive) {
                        expr = (Positive)this;
                        num = 0;
                        // num is 0 at this point, so the shift terms add nothing and the result is
                        // the constant plus the reason's hash.
                        num = -1640531527 + (expr.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    var cond = this;
                    // Reached only for _Negative, so this yields 1.
                    return cond is _Negative ? 1 : 0;
                }
                return 0;
            }

            /// <summary>
            /// Delegates to the structural hash with the FSharp generic equality comparer, so
            /// Dictionary and HashSet agree with GetHashCode(IEqualityComparer).
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Uses the same case test as CompareTo. For two Positives the reasons must match by
            /// tag; two Negatives are always equal. A null argument makes the result false.
            /// </summary>
            public bool Equals(ConditionResult obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = this is _Negative ? 1 : 0;
                        int num2 = obj is _Negative ? 1 : 0;
                        if (num == num2)
                        {
                            if (this is Positive)
                            {
                                // Both sides are known to be Positive here because the codes
                                // matched and this is Positive.
                                Positive expr = (Positive)this; Positive positive = (Positive)obj;
                                return expr.item.Equals(positive.item);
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
            /// Anything that is not a ConditionResult, including null, is unequal. Otherwise the
            /// typed overload decides.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var conditionResult = obj as ConditionResult;
                if (conditionResult != null)
                {
                    return this.Equals(conditionResult);
                }
                return false;
            }

            /// <summary>
            /// Structural equality. It behaves like Equals(ConditionResult) but passes the caller's
            /// comparer to the reason check. An argument of another type gives false instead of
            /// throwing.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    var other = obj as ConditionResult;
                    if (other != null) {
                        int num = this is _Negative ? 1 : 0;
                        int num2 = other is _Negative ? 1 : 0;
                        if (num == num2) {
                            if (this is Positive) {
                                Positive expr = (Positive)this;
                                Positive positive = (Positive)other;
                                PositiveResultReason item = expr.item;
                                PositiveResultReason item2 = positive.item;
                                return item.Equals(item2, comp);
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
        }

        /// <summary>
        /// Why a condition came out positive. It has four payload-free cases identified only by
        /// _tag: 0 TableIsEmpty, 1 TableIsNotEmpty, 2 ConditionReferencesFieldWhenTableIsEmpty, and
        /// 3 OnCondition. getResult and the two row evaluators produce these, and equality, hashing
        /// and ordering all reduce to the tag.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}"), StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public sealed class PositiveResultReason : IEquatable<PositiveResultReason>, IStructuralEquatable, IComparable<PositiveResultReason>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case code from 0 to 3, fixed at construction. Every Is* property, comparison and
            /// hash reads it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Single shared value for tag 0. getResult reports it when TableEmpty mode meets a
            /// table with no rows.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PositiveResultReason tableIsEmptyInstance = new PositiveResultReason(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public static PositiveResultReason TableIsEmpty {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return tableIsEmptyInstance; }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsTableIsEmpty {
                [DebuggerNonUserCode]
                get { return Tag == 0; }
            }

            /// <summary>
            /// Single shared value for tag 1. getResult reports it when TableNotEmpty mode meets at
            /// least one row.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PositiveResultReason tableIsNotEmptyInstance = new PositiveResultReason(1);

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PositiveResultReason TableIsNotEmpty {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return tableIsNotEmptyInstance; }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsTableIsNotEmpty {
                [DebuggerNonUserCode]
                get { return Tag == 1; }
            }

            /// <summary>
            /// Single shared value for tag 2. The row evaluators report it for an empty table when
            /// isTrueIfTableIsEmpty is set.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PositiveResultReason conditionReferencesFieldWhenTableIsEmptyInstance = new PositiveResultReason(2);

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PositiveResultReason ConditionReferencesFieldWhenTableIsEmpty {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                get { return conditionReferencesFieldWhenTableIsEmptyInstance; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsConditionReferencesFieldWhenTableIsEmpty {
                [DebuggerNonUserCode]
                get { return Tag == 2; }
            }

            /// <summary>
            /// Single shared value for tag 3. It is reported when the formula itself decided the
            /// outcome as true.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly PositiveResultReason onConditionInstance = new PositiveResultReason(3);

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static PositiveResultReason OnCondition {
                [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                get { return onConditionInstance; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsOnCondition {
                [DebuggerNonUserCode]
                get { return Tag == 3; }
            }

            /// <summary>
            /// Exposes _tag, which holds the same values that the Is* properties test against.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get { return this._tag; }
            }

            /// <summary>
            /// Internal constructor. In this file it is called only by the four static instances
            /// above, with tags 0 to 3.
            /// </summary>
            [DebuggerNonUserCode]
            internal PositiveResultReason(int tag)
            {
                this._tag = tag;
            }

            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<PositiveResultReason, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<PositiveResultReason, string>, Unit, string, string, PositiveResultReason>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by tag difference: TableIsNotEmpty (1) against
            /// ConditionReferencesFieldWhenTableIsEmpty (2) returns -1, and equal tags return 0. A
            /// null argument sorts below any instance.
            /// </summary>
            public int CompareTo(PositiveResultReason obj)
            {
                if (this == null)
                {
                    return obj == null ? 0 : -1;
                }
                if (obj == null)
                {
                    return 1;
                }
                int tag = this._tag; int tag2 = obj._tag;
                if (tag == tag2)
                {
                    return 0;
                }
                return tag - tag2;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((PositiveResultReason)obj);
            }

            /// <summary>
            /// Same tag ordering as the typed overload. The cases have no payload, so the comparer
            /// has nothing to apply to.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var arg = (PositiveResultReason)obj;
                if (this != null) {
                    if ((PositiveResultReason)obj != null) {
                        int tag = this._tag;
                        int tag2 = arg._tag;
                        if (tag == tag2) {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if ((PositiveResultReason)obj != null) {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// The hash is the tag itself, so the four cases hash to 0, 1, 2 and 3. comp is not
            /// needed because there is no payload.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return this != null ? this._tag : 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two reasons are equal exactly when their tags match, so any instance carrying tag 3
            /// equals OnCondition even if it is not the shared object.
            /// </summary>
            public bool Equals(PositiveResultReason obj)
            {
                if (this != null) {
                    if (obj != null) {
                        int tag = this._tag;
                        int tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// A non-PositiveResultReason or null gives false. Otherwise the typed tag check
            /// decides.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var positiveResultReason = obj as PositiveResultReason;
                if (positiveResultReason != null)
                {
                    return this.Equals(positiveResultReason);
                }
                return false;
            }

            /// <summary>
            /// Structural form of the same tag check. Mismatched types give false rather than
            /// throwing.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    var other = obj as PositiveResultReason;
                    if (other != null)
                    {
                        int tag = this._tag;
                        int tag2 = other._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }

        }

        /// <summary>
        /// Chooses which test getResult applies. TableEmpty (tag 0) and TableNotEmpty (tag 1) are
        /// shared payload-free instances. ConditionAllRows (tag 2) and ConditionAnyRow (tag 3) are
        /// subclasses that carry isTrueIfTableIsEmpty. The tag is stored in _tag, and each subclass
        /// passes it up through base(...); the switches below rely on tag 2 meaning
        /// ConditionAllRows and tag 3 meaning ConditionAnyRow when they cast.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}"), StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class TableConditionMode : IEquatable<TableConditionMode>, IStructuralEquatable, IComparable<TableConditionMode>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case code set by the constructor. The subclasses fix it at 2 and 3, and the shared
            /// instances use 0 and 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Shared instance for tag 0. TableEmpty mode tests only whether the row count is zero.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly TableConditionMode tableEmptyInstance = new TableConditionMode(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public static TableConditionMode TableEmpty {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return tableEmptyInstance; }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsTableEmpty {
                [DebuggerNonUserCode]
                get { return Tag == 0; }
            }

            /// <summary>
            /// Shared instance for tag 1. getResult handles this mode in its final branch, by
            /// testing count &gt; 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly TableConditionMode tableNotEmptyInstance = new TableConditionMode(1);

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static TableConditionMode TableNotEmpty {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return tableNotEmptyInstance; }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsTableNotEmpty {
                [DebuggerNonUserCode]
                get { return Tag == 1; }
            }

            /// <summary>
            /// Allocates a new case on each call. The flag decides what evaluateAllRows reports for
            /// a table with no rows, but only when the parsed condition references fields.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static TableConditionMode NewConditionAllRows(bool _isTrueIfTableIsEmpty)
            {
                return new ConditionAllRows(_isTrueIfTableIsEmpty);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsConditionAllRows {
                [DebuggerNonUserCode]
                get { return Tag == 2; }
            }

            /// <summary>
            /// Allocates a new case on each call. The flag has the same meaning as for
            /// ConditionAllRows, and evaluateAnyRow uses it.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static TableConditionMode NewConditionAnyRow(bool _isTrueIfTableIsEmpty)
            {
                return new ConditionAnyRow(_isTrueIfTableIsEmpty);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsConditionAnyRow {
                [DebuggerNonUserCode]
                get { return Tag == 3; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get { return this._tag; }
            }

            /// <summary>
            /// Condition must hold on every row. base(2) sets the tag that getResult and the
            /// equality switches rely on.
            /// </summary>
            [Serializable, SpecialName]
            [DebuggerTypeProxy(typeof(ConditionAllRowsDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class ConditionAllRows : TableConditionMode
            {
                /// <summary>
                /// Empty-table outcome for a field-referencing condition. true gives
                /// Positive(ConditionReferencesFieldWhenTableIsEmpty), and false gives Negative.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly bool _isTrueIfTableIsEmpty;

                [DebuggerNonUserCode]
                internal ConditionAllRows(bool isTrueIfTableIsEmpty) : base(2)
                {
                    this._isTrueIfTableIsEmpty = isTrueIfTableIsEmpty;
                }

                /// <summary>
                /// Read-only access to the flag. getResult reads it before choosing the evaluation
                /// path.
                /// </summary>
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public bool isTrueIfTableIsEmpty
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._isTrueIfTableIsEmpty;
                    }
                }
            }

            /// <summary>
            /// Condition must hold on at least one row. base(3) sets the tag used for dispatch.
            /// </summary>
            [Serializable, SpecialName]
            [DebuggerTypeProxy(typeof(ConditionAnyRowDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class ConditionAnyRow : TableConditionMode
            {
                /// <summary>
                /// Same empty-table rule as ConditionAllRows, used by evaluateAnyRow.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly bool _isTrueIfTableIsEmpty;

                [DebuggerNonUserCode]
                internal ConditionAnyRow(bool isTrueIfTableIsEmpty) : base(3)
                {
                    this._isTrueIfTableIsEmpty = isTrueIfTableIsEmpty;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public bool isTrueIfTableIsEmpty
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return this._isTrueIfTableIsEmpty;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for ConditionAllRows. It only keeps the instance it shows.
            /// </summary>
            [SpecialName]
            internal sealed class ConditionAllRowsDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal TableCondition.TableConditionMode.ConditionAllRows conditionAllRows;

                [DebuggerNonUserCode]
                public ConditionAllRowsDebugView(TableCondition.TableConditionMode.ConditionAllRows conditionAllRows)
                {
                    this.conditionAllRows = conditionAllRows;
                }
            }

            /// <summary>
            /// Debugger proxy for ConditionAnyRow. It only keeps the instance it shows.
            /// </summary>
            [SpecialName]
            internal sealed class ConditionAnyRowDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal TableCondition.TableConditionMode.ConditionAnyRow conditionAnyRow;

                [DebuggerNonUserCode]
                public ConditionAnyRowDebugView(TableCondition.TableConditionMode.ConditionAnyRow conditionAnyRow)
                {
                    this.conditionAnyRow = conditionAnyRow;
                }
            }

            /// <summary>
            /// Internal constructor. Subclasses call it with their fixed tag, and the static
            /// instances call it with 0 and 1.
            /// </summary>
            [DebuggerNonUserCode]
            internal TableConditionMode(int tag)
            {
                this._tag = tag;
            }

            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<TableConditionMode, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<TableConditionMode, string>, Unit, string, string, TableConditionMode>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by tag first: TableEmpty against any ConditionAnyRow gives 0 - 3 = -3. For
            /// two payload cases of the same kind it compares the flags with bool ordering, where
            /// false sorts before true, so ConditionAnyRow(false) against ConditionAnyRow(true) is
            /// negative. A null argument gives 1.
            /// </summary>
            public int CompareTo(TableConditionMode obj)
            {
                if (this == null)
                {
                    return obj == null ? 0 : -1;
                }
                if (obj == null)
                {
                    return 1;
                }
                int tag = this._tag;
                int tag2 = obj._tag;
                if (tag == tag2)
                {
                    // Tags 0 and 1 fall out of the switch and return 0, because those cases carry
                    // no payload.
                    switch (this.Tag)
                    {
                        case 2:
                            {
                                ConditionAllRows expr = (ConditionAllRows)this;
                                ConditionAllRows conditionAllRows = (ConditionAllRows)obj;
                                IComparer genericComparer = LanguagePrimitives.GenericComparer;
                                bool obj2 = expr._isTrueIfTableIsEmpty;
                                bool flag = conditionAllRows._isTrueIfTableIsEmpty;
                                return obj2.CompareTo(flag);
                            }
                        case 3:
                            {
                                ConditionAnyRow expr = (ConditionAnyRow)this;
                                ConditionAnyRow conditionAnyRow = (ConditionAnyRow)obj;
                                IComparer genericComparer = LanguagePrimitives.GenericComparer;
                                bool obj2 = expr._isTrueIfTableIsEmpty;
                                bool flag = conditionAnyRow._isTrueIfTableIsEmpty;
                                return obj2.CompareTo(flag);
                            }
                    }
                    return 0;
                }
                return tag - tag2;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((TableConditionMode)obj);
            }

            /// <summary>
            /// Structural overload with the same tag-then-flag ordering as the typed CompareTo. A
            /// null argument sorts below this instance.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                TableConditionMode tableConditionMode = (TableConditionMode)obj;
                if (this != null) {
                    if ((TableConditionMode)obj != null) {
                        int tag = this._tag;
                        int tag2 = tableConditionMode._tag;
                        if (tag == tag2) {
                            switch (this.Tag) {
                                case 2:
                                    ConditionAllRows expr = (ConditionAllRows)this;
                                    ConditionAllRows conditionAllRows = (ConditionAllRows)tableConditionMode;
                                    bool x = expr._isTrueIfTableIsEmpty;
                                    bool flag = conditionAllRows._isTrueIfTableIsEmpty;
                                    return x.CompareTo(flag);
                                case 3:
                                    ConditionAnyRow expr2 = (ConditionAnyRow)this;
                                    ConditionAnyRow conditionAnyRow = (ConditionAnyRow)tableConditionMode;
                                    bool x2 = expr2._isTrueIfTableIsEmpty;
                                    bool flag2 = conditionAnyRow._isTrueIfTableIsEmpty;
                                    return x2.CompareTo(flag2);
                            }
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if ((TableConditionMode)obj != null) {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Payload cases mix the tag with the flag. ConditionAllRows(true) gives -1640531527 +
            /// (1 + 2*64 + (2&gt;&gt;2)) = -1640531527 + 129 = -1640531398. ConditionAnyRow(false)
            /// gives -1640531527 + (0 + 192 + 0) = -1640531335. TableEmpty and TableNotEmpty hash
            /// to their tags, 0 and 1.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null) {
                    var num = 0;
                    switch (this.Tag) {
                        case 2:
                            ConditionAllRows expr = (ConditionAllRows)this;
                            num = 2;
                            // num * 64 matches the num << 6 used elsewhere, so this is the same
                            // mixing step, seeded with the tag instead of 0.
                            num = -1640531527 + ((expr._isTrueIfTableIsEmpty ? 1 : 0) + num * 64 + (num >> 2));
                            return num;
                        case 3:
                            ConditionAnyRow expr2 = (ConditionAnyRow)this;
                            num = 3;
                            num = -1640531527 + ((expr2._isTrueIfTableIsEmpty ? 1 : 0) + num * 64 + (num >> 2));
                            return num;
                    }
                    return this._tag;
                }
                return 0;
            }

            public sealed override int GetHashCode() {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tags must match. For tags 2 and 3 the flags must also match, so
            /// ConditionAllRows(true) and ConditionAllRows(false) are unequal, while two TableEmpty
            /// values are always equal.
            /// </summary>
            public bool Equals(TableConditionMode obj)
            {
                if (this != null) {
                    if (obj != null) {
                        int tag = this._tag;
                        int tag2 = obj._tag;
                        if (tag == tag2) {
                            switch (this.Tag) {
                                case 2:
                                    ConditionAllRows expr = (ConditionAllRows)this;
                                    ConditionAllRows conditionAllRows = (ConditionAllRows)obj;
                                    return expr._isTrueIfTableIsEmpty == conditionAllRows._isTrueIfTableIsEmpty;
                                case 3:
                                    ConditionAnyRow expr2 = (ConditionAnyRow)this;
                                    ConditionAnyRow conditionAnyRow = (ConditionAnyRow)obj;
                                    return expr2._isTrueIfTableIsEmpty == conditionAnyRow._isTrueIfTableIsEmpty;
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
            /// A non-TableConditionMode or null gives false. Otherwise the typed tag-and-flag check
            /// decides.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var tableConditionMode = obj as TableConditionMode;
                if (tableConditionMode != null)
                {
                    return this.Equals(tableConditionMode);
                }
                return false;
            }

            /// <summary>
            /// Structural form of the tag-and-flag equality. Mismatched types give false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null) {
                    var other = obj as TableConditionMode;
                    if (other != null) {
                        int tag = this._tag;
                        int tag2 = other._tag;
                        if (tag == tag2) {
                            switch (this.Tag) {
                                case 2:
                                    ConditionAllRows expr = (ConditionAllRows)this;
                                    ConditionAllRows conditionAllRows = (ConditionAllRows)other;
                                    return expr._isTrueIfTableIsEmpty == conditionAllRows._isTrueIfTableIsEmpty;
                                case 3:
                                    ConditionAnyRow expr2 = (ConditionAnyRow)this;
                                    ConditionAnyRow conditionAnyRow = (ConditionAnyRow)other;
                                    return expr2._isTrueIfTableIsEmpty == conditionAnyRow._isTrueIfTableIsEmpty;
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

        }

        /// <summary>
        /// Selects which of the action's two inputs the condition runs against: First (tag 0) or
        /// Second (tag 1), both shared payload-free instances. getResult reads the second input
        /// only for tag 1 and the first input for any other tag.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}"), StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public sealed class TableCondutionInput : IEquatable<TableCondutionInput>, IStructuralEquatable, IComparable<TableCondutionInput>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Case code, 0 or 1. Equality, hashing and ordering all use it directly.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Shared value for tag 0, which selects FirstInput.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly TableCondutionInput firstInstance = new TableCondutionInput(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public static TableCondutionInput First {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get { return firstInstance; }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsFirst {
                [DebuggerNonUserCode]
                get { return Tag == 0; }
            }

            /// <summary>
            /// Shared value for tag 1, which selects SecondInput.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly TableCondutionInput secondInstance = new TableCondutionInput(1);

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static TableCondutionInput Second {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get { return secondInstance; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public bool IsSecond {
                [DebuggerNonUserCode]
                get { return Tag == 1; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get { return this._tag; }
            }

            /// <summary>
            /// Internal constructor. In this file it is called only for the First and Second
            /// instances.
            /// </summary>
            [DebuggerNonUserCode]
            internal TableCondutionInput(int tag)
            {
                this._tag = tag;
            }

            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<TableCondutionInput, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<TableCondutionInput, string>, Unit, string, string, TableCondutionInput>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by tag difference, so First sorts before Second with a result of -1. A null
            /// argument sorts below any instance.
            /// </summary>
            public int CompareTo(TableCondutionInput obj)
            {
                if (this == null)
                {
                    return obj == null ? 0 : -1;
                }
                if (obj == null)
                {
                    return 1;
                }
                int tag = this._tag; int tag2 = obj._tag;
                if (tag == tag2)
                {
                    return 0;
                }
                return tag - tag2;
            }

            public int CompareTo(object obj)
            {
                return this.CompareTo((TableCondutionInput)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                var arg = (TableCondutionInput)obj;
                if (this != null) {
                    if ((TableCondutionInput)obj != null) {
                        int tag = this._tag;
                        int tag2 = arg._tag;
                        if (tag == tag2) {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if ((TableCondutionInput)obj != null) {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// The hash is the tag, 0 or 1. The cases have no payload for comp to act on.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return this != null ? this._tag : 0;
            }

            public sealed override int GetHashCode() {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal exactly when the tags match.
            /// </summary>
            public bool Equals(TableCondutionInput obj)
            {
                if (this != null) {
                    if (obj != null) {
                        int tag = this._tag;
                        int tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                var tableCondutionInput = obj as TableCondutionInput;
                if (tableCondutionInput != null)
                {
                    return this.Equals(tableCondutionInput);
                }
                return false;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null) {
                    var other = obj as TableCondutionInput;
                    if (other != null) {
                        int tag = this._tag;
                        int tag2 = other._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return !(obj != null);
            }
        }

        /// <summary>
        /// Record of everything getResult needs. It holds the mode; the condition text; the action
        /// whose inputs supply datasets and which is also handed to the parser; the evaluation
        /// context whose ParsingContext the parser receives; and which input to read. The public
        /// members only read the five fields, which the constructor sets. The record supports
        /// equality and hashing but not ordering.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class TableConditionConfig : IEquatable<TableConditionConfig>, IStructuralEquatable
        {
            /// <summary>
            /// Chooses the branch that getResult takes.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal TableConditionMode mode;

            /// <summary>
            /// Formula text. It is parsed only in ConditionAllRows and ConditionAnyRow modes; the
            /// two count-only modes never read it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string condition;

            /// <summary>
            /// Source of FirstInput and SecondInput. It is also the first argument to
            /// Formula.parseWithWarnings.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ActionBase action;

            /// <summary>
            /// Supplies ParsingContext to the parser. Equality and hashing include it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal EvaluationContext context;

            /// <summary>
            /// Decides whether getResult reads FirstInput or SecondInput.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal TableCondutionInput input;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public TableConditionMode Mode
            {
                get
                {
                    return this.mode;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string Condition
            {
                get
                {
                    return this.condition;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public ActionBase Action
            {
                get
                {
                    return this.action;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public EvaluationContext Context
            {
                get
                {
                    return this.context;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public TableCondutionInput Input
            {
                get
                {
                    return this.input;
                }
            }

            /// <summary>
            /// Stores the arguments unchanged, in the same order as the Field mapping indexes 0 to
            /// 4.
            /// </summary>
            public TableConditionConfig(TableConditionMode mode, string condition, ActionBase action, EvaluationContext context, TableCondutionInput input)
            {
                this.mode = mode;
                this.condition = condition;
                this.action = action;
                this.context = context;
                this.input = input;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<TableConditionConfig, string>, Unit, string, string, TableConditionConfig>("%+A")).Invoke(this);
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Folds the fields in reverse declaration order: input, context, action, condition,
            /// mode. Each step computes -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt;
            /// 2)) from the previous num, so swapping two field values changes the hash. The
            /// condition is hashed with string.GetHashCode, and null hashes to 0; the other fields
            /// use comp.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    var num = 0;
                    // First step of the fold, with num starting at 0, so this step reduces to the
                    // constant plus the input's tag.
                    num = -1640531527 + (this.input.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<EvaluationContext>(comp, this.context) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ActionBase>(comp, this.action) + ((num << 6) + (num >> 2)));
                    // A null condition contributes 0, so the hash does not throw for a null
                    // condition string.
                    num = -1640531527 + ((this.condition != null ? this.condition.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.mode.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            /// <summary>
            /// A non-TableConditionConfig or null gives false. Otherwise the typed overload
            /// decides.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var tableConditionConfig = obj as TableConditionConfig;
                if (tableConditionConfig != null)
                {
                    return this.Equals(tableConditionConfig);
                }
                return false;
            }

            /// <summary>
            /// Checks the fields in order (mode, condition, action, context, input) and returns
            /// false at the first mismatch. The condition uses ordinal string equality, where two
            /// nulls are equal. Action and context go through FSharp generic equality with the
            /// caller's comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null) {
                    var other = obj as TableConditionConfig;
                    if (other != null) {
                        if (this.mode.Equals(other.mode, comp)) {
                            if (string.Equals(this.condition, other.condition)) {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ActionBase>(comp, this.action, other.action)) {
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<EvaluationContext>(comp, this.context, other.context)) {
                                        return this.input.Equals(other.input, comp);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Uses the same field order as the structural overload, but action uses FSharp ER
            /// generic equality and context uses its own Equals method. This side's mode, context
            /// and input are dereferenced, so they must be non-null.
            /// </summary>
            public bool Equals(TableConditionConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (this.mode.Equals(obj.mode))
                        {
                            if (string.Equals(this.condition, obj.condition))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ActionBase>(this.action, obj.action))
                                {
                                    if (this.context.Equals(obj.context))
                                    {
                                        return this.input.Equals(obj.input);
                                    }
                                    return false;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
        }

        /// <summary>
        /// Curried wrapper around a formatter that takes a row number and then a cell description.
        /// evaluateAllRows invokes it through InvokeFast with both arguments to build the exception
        /// message.
        /// </summary>
        [Serializable]
        internal sealed class AllRowsMessageBuilder : FSharpFunc<int, FSharpFunc<string, string>>
        {
            /// <summary>
            /// The formatter returned by PrintFormatToStringThen for the "Row: %d ; ..." format.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, string>> clo1;

            [DebuggerNonUserCode]
            internal AllRowsMessageBuilder(FSharpFunc<int, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }

            /// <summary>
            /// Applies the row number to the wrapped formatter and wraps the partly applied result,
            /// so the string argument can be supplied next.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(int i)
            {
                FSharpFunc<string, string> clo = this.clo1.Invoke(i);
                return new AllRowsMessageBuilderRest(clo);
            }
        }

        /// <summary>
        /// Second stage of AllRowsMessageBuilder. It forwards the cell text to the formatter that
        /// already holds the row number.
        /// </summary>
        [Serializable]
        internal sealed class AllRowsMessageBuilderRest : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            [DebuggerNonUserCode]
            internal AllRowsMessageBuilderRest(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }

            /// <summary>
            /// Produces the finished message text.
            /// </summary>
            public override string Invoke(string s)
            {
                return this.clo2.Invoke(s);
            }
        }

        /// <summary>
        /// Same two-stage formatter wrapper as AllRowsMessageBuilder, used by evaluateAnyRow.
        /// </summary>
        [Serializable]
        internal sealed class AnyRowMessageBuilder : FSharpFunc<int, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<string, string>> clo1;

            [DebuggerNonUserCode]
            internal AnyRowMessageBuilder(FSharpFunc<int, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }

            /// <summary>
            /// Fixes the row number and returns the stage that takes the cell text.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(int i)
            {
                FSharpFunc<string, string> clo = this.clo1.Invoke(i);
                return new AnyRowMessageBuilderRest(clo);
            }
        }

        /// <summary>
        /// Second stage of AnyRowMessageBuilder. It passes the cell text through.
        /// </summary>
        [Serializable]
        internal sealed class AnyRowMessageBuilderRest : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            [DebuggerNonUserCode]
            internal AnyRowMessageBuilderRest(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }

            /// <summary>
            /// Produces the finished message text.
            /// </summary>
            public override string Invoke(string s)
            {
                return this.clo2.Invoke(s);
            }
        }

        /// <summary>
        /// True when at least one row's formula gives true. For an empty table it returns
        /// Positive(ConditionReferencesFieldWhenTableIsEmpty) if isTrueIfTableIsEmpty is set, and
        /// Negative if not, without running the formula. Otherwise rows 0 to count-1 are tested in
        /// order and the loop stops at the first true row. For example, with count 5 and row 2
        /// true, rows 3 and 4 are never evaluated and the result is Positive(OnCondition). unitVar
        /// is not read.
        /// </summary>
        internal static ConditionResult evaluateAnyRow(Dataset table, int count, bool isTrueIfTableIsEmpty, Formula formula, Unit unitVar)
        {
            // Both empty-table branches return before any call to formula.Execute, so the formula
            // never runs on zero rows here.
            if (count == 0 && isTrueIfTableIsEmpty)
            {
                return ConditionResult.NewPositive(PositiveResultReason.ConditionReferencesFieldWhenTableIsEmpty);
            }
            else if (count == 0)
            {
                return ConditionResult.Negative;
            }
            else
            {
                // num is the zero-based row index. flag becomes true at the first matching row and
                // ends the loop with num still on that row.
                int num = 0;
                bool flag = false;
                while (num < count && !flag)
                {
                    // Execute takes the row index and the dataset and returns that row's value.
                    Cell calculatedCell = formula.Execute.Invoke(num, table);
                    // Any cell whose tag is not 2 aborts the whole check, and the cast below then
                    // reads the cell as Cell.Boolean. The message gives the row number starting at
                    // 1, so a bad value at index 4 reads "Row: 5 ; Invalid output from function:
                    // ..." followed by the cell text.
                    if (calculatedCell.Tag != 2)
                    {
                        FSharpFunc<int, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("Row: %d ; Invalid output from function: %s"));
                        throw new Exception(FSharpFunc<int, string>.InvokeFast<string>(new AnyRowMessageBuilder(format), num + 1, calculatedCell.ToString()));
                    }
                    // A true row ends the scan. A false row moves on to the next index.
                    if (((Cell.Boolean)calculatedCell).Item)
                    {
                        flag = true;
                    }
                    else
                    {
                        num++;
                    }
                }
                // flag stays false only if all count rows gave false, and then the result is
                // Negative.
                return flag ? ConditionResult.NewPositive(PositiveResultReason.OnCondition) : ConditionResult.Negative;
            }
        }

        /// <summary>
        /// True when the formula gives true on every row. The empty-table handling matches
        /// evaluateAnyRow. The loop stops at the first false row, so with count 4 and row 1 false,
        /// rows 2 and 3 are never evaluated and the result is Negative. Only a full pass in which
        /// every row is true leaves flag true and gives Positive(OnCondition).
        /// </summary>
        internal static ConditionResult evaluateAllRows(Dataset table, int count, bool isTrueIfTableIsEmpty, Formula formula, Unit unitVar)
        {
            if (count == 0 && isTrueIfTableIsEmpty)
            {
                return ConditionResult.NewPositive(PositiveResultReason.ConditionReferencesFieldWhenTableIsEmpty);
            }
            else if (count == 0)
            {
                return ConditionResult.Negative;
            }
            else
            {
                // flag starts true and is cleared at the first false row. num advances only on
                // true rows, so the loop ends either at count or at the failing row.
                bool flag = true;
                int num = 0;
                while (num < count && flag)
                {
                    Cell calculatedCell = formula.Execute.Invoke(num, table);
                    // A non-Boolean cell throws, with the row number starting at 1 in the message,
                    // as in evaluateAnyRow.
                    if (calculatedCell.Tag != Cell.Tags.Boolean)
                    {
                        FSharpFunc<int, FSharpFunc<string, string>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("Row: %d ; Invalid output from function: %s"));
                        throw new Exception(FSharpFunc<int, string>.InvokeFast<string>(new AllRowsMessageBuilder(format), num + 1, calculatedCell.ToString()));
                    }
                    if (((Cell.Boolean)calculatedCell).Item)
                    {
                        num++;
                    }
                    else
                    {
                        flag = false;
                    }
                }
                // Positive only after every row was checked and found true.
                return flag ? ConditionResult.NewPositive(PositiveResultReason.OnCondition) : ConditionResult.Negative;
            }
        }

        /// <summary>
        /// Entry point. It checks config against the chosen input and returns the result together
        /// with any warnings from parsing the condition. Warnings come only from the two formula
        /// modes; TableEmpty and TableNotEmpty return an empty array. Exceptions from parsing, from
        /// row evaluation, or from non-Boolean formula output reach the caller with no result.
        /// </summary>
        public static Tuple<ConditionResult, string[]> getResult(TableConditionConfig config)
        {
            Dataset table;
            // Tag 1 is Second. Any other input tag reads the first input.
            if (config.input.Tag == 1)
            {
                table = config.action.SecondInput.Dataset;
            }
            else
            {
                table = config.action.FirstInput.Dataset;
            }
            Dataset dataset = table;
            ConditionResult result;
            Formula formula;
            Cell calculatedCell;
            Tuple<Formula, string[]> formulaAndWarnings;
            int count;
            // Collects the parser warnings. It stays empty in the count-only modes.
            List<string> warnings = new System.Collections.Generic.List<string>();
            // The row count drives the empty-table shortcuts, the bound of the evaluation loop,
            // and the two count-only modes.
            count = dataset.Length;
            TableConditionMode mode = config.mode;
            // Tag 2 is ConditionAllRows, which the cast below relies on.
            if (mode.Tag == 2)
            {
                TableConditionMode.ConditionAllRows conditionAllRows = (TableConditionMode.ConditionAllRows)mode;
                bool isTrueIfTableIsEmpty = conditionAllRows.isTrueIfTableIsEmpty;
                // Parses the condition against the chosen dataset, with the action and the
                // context's ParsingContext. Parsing happens before any row is checked, so a parse
                // failure throws even for an empty table.
                formulaAndWarnings = Morph.Engine.Expressions.Formula.parseWithWarnings(config.action, dataset, config.context.ParsingContext, config.condition);
                string[] strArray = formulaAndWarnings.Item2;
                formula = formulaAndWarnings.Item1;
                // Warnings are kept whatever the outcome, including when evaluation later gives
                // Negative.
                warnings.AddRange(strArray);
                // Only formulas that reference fields are tested row by row, and
                // isTrueIfTableIsEmpty matters only on this path.
                if (formula.MetaInfo.HasFields)
                {
                    result = evaluateAllRows(dataset, count, isTrueIfTableIsEmpty, formula, null);
                }
                else
                {
                    // A field-free formula runs once at row index 0, even when count is 0, and its
                    // value alone decides the result. isTrueIfTableIsEmpty has no effect here, so
                    // a constant true gives Positive(OnCondition) even on an empty table.
                    calculatedCell = formula.Execute.Invoke(0, dataset);
                    if (calculatedCell.Tag == Cell.Tags.Boolean)
                    {
                        Cell.Boolean calculatedBoolean = (Cell.Boolean)calculatedCell;
                        if (calculatedBoolean.Item != false)
                        {
                            result = ConditionResult.NewPositive(PositiveResultReason.OnCondition);
                        }
                        else
                        {
                            result = ConditionResult.Negative;
                        }
                    }
                    else
                    {
                        // Non-Boolean output from a field-free formula throws. The message carries
                        // no row number because no row was selected.
                        throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Invalid output from function: %s"))
                        .Invoke(calculatedCell.ToString()));
                    }
                }
            }
            else if (mode.Tag == 3)
            {
                // Tag 3 is ConditionAnyRow. The parse and the field-free path mirror the all-rows
                // branch, and only the per-row evaluator differs.
                TableConditionMode.ConditionAnyRow conditionAnyRow = (TableConditionMode.ConditionAnyRow)mode;
                bool isTrueIfTableIsEmpty = conditionAnyRow.isTrueIfTableIsEmpty;
                formulaAndWarnings = Morph.Engine.Expressions.Formula.parseWithWarnings(config.action, dataset, config.context.ParsingContext, config.condition);
                string[] strArray = formulaAndWarnings.Item2;
                formula = formulaAndWarnings.Item1;
                warnings.AddRange(strArray);
                // Field-referencing formulas go to evaluateAnyRow, which stops at the first true
                // row.
                if (formula.MetaInfo.HasFields)
                {
                    result = evaluateAnyRow(dataset, count, isTrueIfTableIsEmpty, formula, null);
                }
                else
                {
                    // Same single evaluation at row 0 as in the all-rows branch. For a formula
                    // with no fields, any-row and all-rows give the same result.
                    calculatedCell = formula.Execute.Invoke(0, dataset);
                    if (calculatedCell.Tag == Cell.Tags.Boolean)
                    {
                        Cell.Boolean calculatedBoolean = (Cell.Boolean)calculatedCell;
                        if (calculatedBoolean.Item != false)
                        {
                            result = ConditionResult.NewPositive(PositiveResultReason.OnCondition);
                        }
                        else
                        {
                            result = ConditionResult.Negative;
                        }
                    }
                    else
                    {
                        // The same message format as the all-rows branch, for a non-Boolean
                        // result.
                        throw new Exception(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Invalid output from function: %s"))
                        .Invoke(calculatedCell.ToString()));
                    }
                }
            }
            else if (mode.Tag == 0)
            {
                // TableEmpty mode is positive only for zero rows, and the condition text is
                // ignored.
                if (count == 0)
                {
                    result = ConditionResult.NewPositive(PositiveResultReason.TableIsEmpty);
                }
                else
                {
                    result = ConditionResult.Negative;
                }
            }
            else if (count > 0)
            {
                // Reached for tag 1, TableNotEmpty, because tags 0, 2 and 3 are handled above. Any
                // row at all makes it Positive(TableIsNotEmpty).
                result = ConditionResult.NewPositive(PositiveResultReason.TableIsNotEmpty);
            }
            else
            {
                result = ConditionResult.Negative;
            }
            // Warnings are copied to a new array, so the caller's array is separate from the local
            // list.
            return new Tuple<ConditionResult, string[]>(result, warnings.ToArray());
        }
    }
}
