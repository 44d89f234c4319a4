/*
 * Spreads a total from a second table over the numeric weights of a first table and appends the
 * result as a new column. In the ungrouped mode, the totals column must hold at most one row. That
 * value goes through SumTable, DistributeOne and DistributeToOneOrMore, which return errors as
 * Result values; Run turns these into exceptions through MapErrors. In the grouped mode,
 * DistributeGrouped matches each weights row to one totals row by the matching key columns,
 * collects the row indexes per totals row, and fills a shared cell array group by group in
 * parallel. The nested info and error types use structural equality, hashing and ordering, so
 * equal contents compare equal.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.Engine
{
    internal static partial class DistributeTotal
    {
        /// <summary>
        /// Input to DistributeOne: the optional total and the weights column it is spread over.
        /// </summary>
        [System.Serializable]
        internal sealed class DistributeOneInfo : System.IEquatable<DistributeOneInfo>, System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// As produced by SumTable, None stands for an empty or zero total, and Some holds a
            /// nonzero decimal.
            /// </summary>
            internal Microsoft.FSharp.Core.FSharpOption<decimal> total;

            /// <summary>
            /// Weights column taken from the first input; its length sets the length of the result
            /// column.
            /// </summary>
            internal ColumnBase weights;

            internal DistributeOneInfo(Microsoft.FSharp.Core.FSharpOption<decimal> total, ColumnBase weights)
            {
                this.total = total;
                this.weights = weights;
            }

            internal Microsoft.FSharp.Core.FSharpOption<decimal> Total
            {
                get { return total; }
            }

            internal ColumnBase Weights
            {
                get { return weights; }
            }

            public override string ToString()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<DistributeOneInfo, string>, Microsoft.FSharp.Core.Unit, string, string, DistributeOneInfo>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Combines weights first and then total, each through the comparer; every step
            /// multiplies the running value by about 64 and adds a constant, so swapping the two
            /// fields changes the hash.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, weights) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, total) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality through the given comparer: total is compared first, and weights
            /// only when the totals match; null or another type gives false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                DistributeOneInfo other = obj as DistributeOneInfo;
                if (other != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, total, other.total))
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, weights, other.weights);
                    else
                        return false;
                }
                else
                    return false;
            }

            /// <summary>
            /// Same check as the comparer overload but with F# equality-relation semantics; a null
            /// argument gives false.
            /// </summary>
            public bool Equals(DistributeOneInfo obj)
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(total, obj.total))
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(weights, obj.weights);
                    else
                        return false;
                }
                else
                    return false;
            }

            /// <summary>
            /// Routes object equality to the typed Equals, so any non-DistributeOneInfo argument,
            /// including null, is unequal.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                DistributeOneInfo other = obj as DistributeOneInfo;
                if (other != null)
                {
                    return Equals(other);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Input to DistributeGrouped: the totals column and key fields of the second table, its
        /// name for messages, and the weights column and key fields of the first table.
        /// </summary>
        [System.Serializable]
        internal sealed class DistributeGroupedInfo : System.IEquatable<DistributeGroupedInfo>, System.Collections.IStructuralEquatable
        {
            internal Field totalsColumn;

            /// <summary>
            /// Key fields of the totals table, compared in order against weightsKeys, so the two
            /// arrays must line up column by column.
            /// </summary>
            internal Field[] totalsKeys;

            internal string totalsTableName;

            internal Field weightsColumn;

            /// <summary>
            /// Key fields of the weights table, hashed per row to find the totals row with the same
            /// key values.
            /// </summary>
            internal Field[] weightsKeys;

            internal DistributeGroupedInfo(Field totalsColumn, Field[] totalsKeys, string totalsTableName, Field weightsColumn, Field[] weightsKeys)
            {
                this.totalsColumn = totalsColumn;
                this.totalsKeys = totalsKeys;
                this.totalsTableName = totalsTableName;
                this.weightsColumn = weightsColumn;
                this.weightsKeys = weightsKeys;
            }

            internal Field TotalsColumn
            {
                get { return totalsColumn; }
            }

            internal Field[] TotalsKeys
            {
                get { return totalsKeys; }
            }

            internal string TotalsTableName
            {
                get { return totalsTableName; }
            }

            internal Field WeightsColumn
            {
                get { return weightsColumn; }
            }

            internal Field[] WeightsKeys
            {
                get { return weightsKeys; }
            }

            public override string ToString()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<DistributeGroupedInfo, string>, Microsoft.FSharp.Core.Unit, string, string, DistributeGroupedInfo>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Folds the five fields in reverse declaration order with the same shift-and-add step
            /// as DistributeOneInfo; the table name uses string.GetHashCode, and null hashes to 0.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, weightsKeys) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, weightsColumn) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((totalsTableName == null ? 0 : totalsTableName.GetHashCode()) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, totalsKeys) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, totalsColumn) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// All five fields must match; the table name is compared with string.Equals, which is
            /// ordinal, and the others through the comparer.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                DistributeGroupedInfo other = obj as DistributeGroupedInfo;
                if (other != null)
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, totalsColumn, other.totalsColumn)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, totalsKeys, other.totalsKeys)
                        && string.Equals(totalsTableName, other.totalsTableName)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, weightsColumn, other.weightsColumn)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, weightsKeys, other.weightsKeys);
                }
                else
                    return false;
            }

            public bool Equals(DistributeGroupedInfo obj)
            {
                if (obj != null)
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(totalsColumn, obj.totalsColumn)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(totalsKeys, obj.totalsKeys)
                        && string.Equals(totalsTableName, obj.totalsTableName)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(weightsColumn, obj.weightsColumn)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(weightsKeys, obj.weightsKeys);
                }
                else
                    return false;
            }

            public sealed override bool Equals(object obj)
            {
                DistributeGroupedInfo other = obj as DistributeGroupedInfo;
                if (other != null)
                {
                    return Equals(other);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Union of the failures of the ungrouped path: tag 0 NoTotal and tag 1 MoreThanOneTotal
        /// carry the totals table name, while tags 2 to 4 are payload-free singletons.
        /// </summary>
        [System.Serializable]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class DistributeError : System.IEquatable<DistributeError>, System.Collections.IStructuralEquatable, System.IComparable<DistributeError>, System.IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Only subclasses and the three singletons call this; the tag alone decides the case
            /// tested by the Is properties.
            /// </summary>
            internal DistributeError(int tag)
            {
                _tag = tag;
            }

            /// <summary>
            /// Raised when the totals column has no rows.
            /// </summary>
            internal static DistributeError NewNoTotal(string totalsTableName)
            {
                return new NoTotal(totalsTableName);
            }

            [System.Serializable]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class NoTotal : DistributeError
            {
                internal readonly string _totalsTableName;

                internal NoTotal(string totalsTableName)
                    : base(0)
                {
                    this._totalsTableName = totalsTableName;
                }

                internal string TotalsTableName
                {
                    get { return _totalsTableName; }
                }
            }

            /// <summary>
            /// Raised when the totals column has more than one row in the ungrouped mode.
            /// </summary>
            internal static DistributeError NewMoreThanOneTotal(string totalsTableName)
            {
                return new MoreThanOneTotal(totalsTableName);
            }

            [System.Serializable]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class MoreThanOneTotal : DistributeError
            {
                internal readonly string _totalsTableName;

                internal MoreThanOneTotal(string totalsTableName)
                    : base(1)
                {
                    this._totalsTableName = totalsTableName;
                }

                internal string TotalsTableName
                {
                    get { return _totalsTableName; }
                }
            }

            /// <summary>
            /// Shared instances; equality and comparison go by tag, so comparing against them works
            /// without reference identity.
            /// </summary>
            internal static readonly DistributeError zeroTotalWeight = new DistributeError(3);
            internal static readonly DistributeError overflow = new DistributeError(4);
            internal static readonly DistributeError totalNotNumber = new DistributeError(2);
            internal static DistributeError TotalNotNumber
            {
                get
                {
                    return totalNotNumber;
                }
            }
            internal static DistributeError ZeroTotalWeight
            {
                get
                {
                    return zeroTotalWeight;
                }
            }
            internal static DistributeError Overflow
            {
                get
                {
                    return overflow;
                }
            }
            internal bool IsNoTotal
            {
                get
                {
                    return this._tag == 0;
                }
            }
            internal bool IsMoreThanOneTotal
            {
                get
                {
                    return this._tag == 1;
                }
            }
            internal bool IsTotalNotNumber
            {
                get
                {
                    return this._tag == 2;
                }
            }
            internal bool IsZeroTotalWeight
            {
                get
                {
                    return this._tag == 3;
                }
            }
            internal bool IsOverflow
            {
                get
                {
                    return this._tag == 4;
                }
            }
            /// <summary>
            /// Case number, 0 to 4, on which comparison, hashing, equality and MapErrors all
            /// switch.
            /// </summary>
            internal readonly int _tag;
            internal int Tag
            {
                get
                {
                    return this._tag;
                }
            }
            [System.Runtime.CompilerServices.SpecialName]
            internal object __DebugDisplay()
            {
                // Debugger text, formatted with a depth limit so large values stay short.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<DistributeTotal.DistributeError, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<DistributeTotal.DistributeError, string>, Microsoft.FSharp.Core.Unit, string, string, DistributeError>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders first by tag, then for tags 0 and 1 by ordinal comparison of the table name;
            /// NoTotal against Overflow gives 0 minus 4, so -4. A null argument fails the is test
            /// and returns 1.
            /// </summary>
            public int CompareTo(DistributeError obj)
            {
                if (this is DistributeError)
                {
                    if (obj is DistributeError)
                    {
                        int tag1 = this._tag;
                        int tag2 = obj._tag;
                        if (tag1 == tag2)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                    {
                                        NoTotal o = (NoTotal)this;
                                        NoTotal i = (NoTotal)obj;
                                        return string.CompareOrdinal(o._totalsTableName, i._totalsTableName);
                                    }
                                case 1:
                                    {
                                        MoreThanOneTotal o = (MoreThanOneTotal)this;
                                        MoreThanOneTotal i = (MoreThanOneTotal)obj;
                                        return string.CompareOrdinal(o._totalsTableName, i._totalsTableName);
                                    }
                                default:
                                    {
                                        return 0;
                                    }
                            }
                        }
                        else
                            return tag1 - tag2;
                    }
                    else
                        return 1;
                }
                else
                    if (obj is DistributeError)
                    return -1;
                else
                    return 0;
            }

            /// <summary>
            /// The cast throws InvalidCastException for an object of another type; null passes the
            /// cast and compares as greater.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((DistributeError)obj);
            }

            /// <summary>
            /// Same ordering as CompareTo(DistributeError); the comparer argument is not used.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                DistributeError other = (DistributeError)obj;
                if (this is DistributeError)
                {
                    if (other is DistributeError)
                    {
                        int tag1 = this._tag;
                        int tag2 = other._tag;
                        if (tag1 == tag2)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                    {
                                        NoTotal o = (NoTotal)this;
                                        NoTotal i = (NoTotal)other;
                                        return string.CompareOrdinal(o._totalsTableName, i._totalsTableName);
                                    }
                                case 1:
                                    {
                                        MoreThanOneTotal o = (MoreThanOneTotal)this;
                                        MoreThanOneTotal i = (MoreThanOneTotal)other;
                                        return string.CompareOrdinal(o._totalsTableName, i._totalsTableName);
                                    }
                                default:
                                    {
                                        return 0;
                                    }
                            }
                        }
                        else
                            return tag1 - tag2;
                    }
                    else
                        return 1;
                }
                else
                    if (other is DistributeError)
                    return -1;
                else
                    return 0;
            }

            /// <summary>
            /// NoTotal hashes the table name with a zero seed; MoreThanOneTotal seeds 1, which adds
            /// (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64, so equal names in the two cases give different
            /// hashes. The singletons hash to their tag.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this is DistributeError)
                {
                    int num = 0;
                    switch (this.Tag)
                    {
                        case 0:
                            {
                                NoTotal o = (NoTotal)this;
                                return -1640531527 + ((o.TotalsTableName == null ? 0 : o.TotalsTableName.GetHashCode()) + ((num << 6) + (num >> 2)));
                            }
                        case 1:
                            {
                                MoreThanOneTotal o = (MoreThanOneTotal)this;
                                num = 1;
                                return -1640531527 + ((o.TotalsTableName == null ? 0 : o.TotalsTableName.GetHashCode()) + ((num << 6) + (num >> 2)));
                            }
                        default:
                            {
                                return this._tag;
                            }
                    }
                }
                else
                    return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Tags must match first; the two name-carrying cases then compare names with
            /// string.Equals, and the singleton cases are equal on tag alone.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this is DistributeError)
                {
                    DistributeError other = obj as DistributeError;
                    if (other != null)
                    {
                        int tag1 = this._tag;
                        int tag2 = other._tag;
                        if (tag1 == tag2)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                    {
                                        NoTotal o = (NoTotal)this;
                                        NoTotal i = (NoTotal)other;
                                        return string.Equals(o._totalsTableName, i._totalsTableName);
                                    }
                                case 1:
                                    {
                                        MoreThanOneTotal o = (MoreThanOneTotal)this;
                                        MoreThanOneTotal i = (MoreThanOneTotal)other;
                                        return string.Equals(o._totalsTableName, i._totalsTableName);
                                    }
                                default:
                                    {
                                        return true;
                                    }
                            }
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return !(obj is DistributeError);
            }

            /// <summary>
            /// Typed equality with the same rules; a null argument fails the is test and gives
            /// false.
            /// </summary>
            public bool Equals(DistributeError obj)
            {
                if (this is DistributeError)
                {
                    if (obj is DistributeError)
                    {
                        int tag1 = this._tag;
                        int tag2 = obj._tag;
                        if (tag1 == tag2)
                        {
                            switch (this.Tag)
                            {
                                case 0:
                                    {
                                        NoTotal o = (NoTotal)this;
                                        NoTotal i = (NoTotal)obj;
                                        return string.Equals(o._totalsTableName, i._totalsTableName);
                                    }
                                case 1:
                                    {
                                        MoreThanOneTotal o = (MoreThanOneTotal)this;
                                        MoreThanOneTotal i = (MoreThanOneTotal)obj;
                                        return string.Equals(o._totalsTableName, i._totalsTableName);
                                    }
                                default:
                                    {
                                        return true;
                                    }
                            }
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return !(obj is DistributeError);
            }

            public sealed override bool Equals(object obj)
            {
                DistributeError other = obj as DistributeError;
                if (other != null)
                {
                    return Equals(other);
                }
                else
                    return false;
            }
        }

        [System.Serializable]
        internal sealed partial class SumWeights : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<decimal, Cell, decimal>
        {
            /// <summary>
            /// Token handed to the fold over the weights; DistributeToOneOrMore seeds that fold
            /// with 0.
            /// </summary>
            internal CancellationToken token;

            internal SumWeights(CancellationToken token)
            {
                this.token = token;
            }
        }

        [System.Serializable]
        internal sealed partial class DistributeGroup : Microsoft.FSharp.Core.FSharpFunc<KeyValuePair<int, List<int>>, Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// State of one parallel step of DistributeGrouped: the token, the grouped input, and
            /// the shared result array it writes into.
            /// </summary>
            internal CancellationToken token;

            internal DistributeGroupedInfo input;

            /// <summary>
            /// Shared by all parallel steps; each row index sits in at most one group, so the
            /// groups name disjoint slots.
            /// </summary>
            internal Cell[] distributedCells;

            internal DistributeGroup(CancellationToken token, DistributeGroupedInfo input, Cell[] distributedCells)
            {
                this.token = token;
                this.input = input;
                this.distributedCells = distributedCells;
            }
        }

        /// <summary>
        /// Every branch throws; the generic R lets Run use this in place of a column value. Tags 0
        /// and 1 put the totals table name into the message through failwithf-style formatting.
        /// </summary>
        internal static R MapErrors<R>(DistributeError e)
        {
            switch (e._tag)
            {
                case 0:
                    {
                        DistributeError.NoTotal c = (DistributeError.NoTotal)e;
                        var totalsTableName = c._totalsTableName;
                        return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail(
                            new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, R>, Microsoft.FSharp.Core.Unit, string, R, string>(
                                "Totals table \'%s\' for totals column is empty; there are no values to rescale to the weights.")
                            ).Invoke(totalsTableName);
                    }
                case 1:
                    {
                        DistributeError.MoreThanOneTotal c = (DistributeError.MoreThanOneTotal)e;
                        var totalsTableName = c._totalsTableName;
                        return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail(
                            new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, R>, Microsoft.FSharp.Core.Unit, string, R, string>(
                                "Totals table \'%s\' has more than one row in the totals column.")
                            ).Invoke(totalsTableName);
                    }
                case 2:
                    {
                        throw new System.Exception("distribute to zero totals is undefined");
                    }
                case 3:
                    {
                        throw new System.Exception("matching columns do not correctly or uniquely identify rows in weights table for distribution to groups of one or more (grouped)");
                    }
                default:
                    {
                        throw new System.Exception("overflow occurred due to total weights being too large or too small");
                    }
            }
        }

        /// <summary>
        /// Reads the single totals cell. A number becomes Some, a zero number and the tag-1 case
        /// become None, and any other cell kind gives TotalNotNumber.
        /// </summary>
        internal static FSharpResult<FSharpOption<decimal>, DistributeError> SumTable(Cell totalCell)
        {
            switch (totalCell.Tag)
            {
                case 1:
                    {
                        return FSharpResult<FSharpOption<decimal>, DistributeError>.NewOk(null);
                    }
                case 4:
                    {
                        var totalNumber = (Cell.Number)totalCell;
                        // A zero total is mapped to None, so DistributeOne gives a column of
                        // Nothing instead of dividing zero across the weights.
                        if (totalNumber.Item == 0)
                            return FSharpResult<FSharpOption<decimal>, DistributeError>.NewOk(null);
                        else
                        {
                            var total = totalNumber.Item;
                            return FSharpResult<FSharpOption<decimal>, DistributeError>.NewOk(
                                Microsoft.FSharp.Core.FSharpOption<decimal>.Some(total)
                            );
                        }
                    }
                default:
                    {
                        return FSharpResult<FSharpOption<decimal>, DistributeError>.NewError(DistributeError.TotalNotNumber);
                    }
            }
        }

        /// <summary>
        /// Each numeric weight w gets w * total / sum; if numeric weights 1 and 3 fold to 4, a
        /// total of 8 gives 2 and 6. Non-number cells become Nothing.
        /// </summary>
        internal static FSharpResult<IEnumerable<Cell>, DistributeError> DistributeToOneOrMore(CancellationToken token, decimal total, IEnumerable<Cell> weights)
        {
            try
            {
                // The fold runs inside the try, so an OverflowException from summing large
                // decimals turns into the Overflow error as well.
                var sum = Microsoft.FSharp.Collections.SeqModule.Fold<Cell, decimal>(new SumWeights(token),
                    0,
                    weights);

                // An exact zero sum would make the division undefined, so it is reported as
                // ZeroTotalWeight before any share is computed.
                if (sum == 0)
                    return FSharpResult<IEnumerable<Cell>, DistributeError>.NewError(DistributeError.ZeroTotalWeight);
                else
                {
                    // ToArray computes each share here, inside the try, and that enumerates
                    // weights a second time after the fold. weights must yield the same cells on
                    // both passes.
                    var distributed = weights.Select(x =>
                    {
                        if (x.Tag == 4)
                        {
                            var weight = ((Cell.Number)x).Item;
                            // Checked per numeric cell, so a cancelled run stops mid-column with
                            // OperationCanceledException, which the catch rethrows.
                            token.ThrowIfCancellationRequested();
                            // Multiplies before dividing; weight * total can overflow decimal even
                            // when the final share would fit, and that overflow lands in the
                            // catch.
                            return Cell.NewNumber(weight * total / sum);
                        }
                        else
                            return Cell.Nothing;
                    }).ToArray();

                    return FSharpResult<IEnumerable<Cell>, DistributeError>.NewOk(distributed);
                }
            }
            catch (System.Exception ex)
            {
                // Only overflow becomes a Result error; cancellation and every other exception
                // propagate unchanged.
                if (ex is System.OverflowException)
                    return FSharpResult<IEnumerable<Cell>, DistributeError>.NewError(DistributeError.Overflow);
                else
                    throw;
            }
        }

        /// <summary>
        /// Turns the optional total and the weights column into a result column of the same length,
        /// choosing a fast path for constant columns.
        /// </summary>
        internal static FSharpResult<ColumnBase, DistributeError> DistributeOne(CancellationToken token, DistributeOneInfo info)
        {
            var total = info.total;
            var column = info.weights;

            // No total to spread: every row of the result is Nothing, even for an empty weights
            // column.
            if (total == null)
            {
                var numberRows = column.Length;
                var newColumn = new ConstantColumn(numberRows, Cell.Nothing);
                return FSharpResult<ColumnBase, DistributeError>.NewOk(newColumn);
            }
            else
            {
                // A total with no rows to receive it is reported as ZeroTotalWeight.
                if (column.Length == 0)
                    return FSharpResult<ColumnBase, DistributeError>.NewError(DistributeError.ZeroTotalWeight);
                else if (total != null)
                {
                    var total_value = total.Value;
                    // A constant nonzero weight makes every share equal, so weight * total / sum
                    // reduces to total / n; total 10 over 4 rows gives a constant 2.5 without
                    // reading any rows.
                    if (column is ConstantColumn)
                    {
                        var constantColumn = (ConstantColumn)column;
                        var weight = constantColumn.Constant;
                        // A zero or non-numeric constant leaves no weight to divide by, so it is
                        // rejected.
                        if (weight.Tag == 4 && !(((Cell.Number)weight).Item == 0))
                        {
                            var newConstant = Cell.NewNumber(total_value / Convert.ToDecimal(constantColumn.Length));
                            var newColumn = new ConstantColumn(constantColumn.Length, newConstant);

                            return FSharpResult<ColumnBase, DistributeError>.NewOk(newColumn);
                        }
                        else
                            return FSharpResult<ColumnBase, DistributeError>.NewError(DistributeError.ZeroTotalWeight);
                    }
                    else
                    {
                        // Lazy row-by-row view of the column; DistributeToOneOrMore walks it
                        // twice, once to sum and once to divide, and GetItem(x) yields the same
                        // cell on both passes.
                        var weights = Microsoft.FSharp.Collections.SeqModule.Initialize(
                            column.Length,
                            FSharpFunc<int, Cell>.FromConverter(x => column.GetItem(x)));

                        var distributed = DistributeToOneOrMore(token, total_value, weights);

                        // On success, copies the distributed cells into a column of the original
                        // length; errors pass through unchanged.
                        return Microsoft.FSharp.Core.ResultModule.Map(FSharpFunc<IEnumerable<Cell>, ColumnBase>.FromConverter(x =>
                        {
                            var builder = new ColumnBuilder(column.Length);

                            Microsoft.FSharp.Collections.SeqModule.Iterate(FSharpFunc<Cell, Unit>.FromConverter(e =>
                            {
                                builder.Add(e);
                                return null;
                            }), x);

                            return builder.ToColumn();
                        }), distributed);
                    }
                }
                else
                    throw new Microsoft.FSharp.Core.MatchFailureException(
                        "C:\\__compile__\\morphx_repo\\engine\\src\\Engine\\DistributeTotal.fs",
                        92,
                        14);
            }
        }

        /// <summary>
        /// Builds the predicate that confirms a hash hit: totals row j matches only if its key
        /// values equal those of weights row i, so hash collisions are filtered out.
        /// </summary>
        internal static FSharpFunc<int, bool> TestForIndexAndTotals(DistributeGroupedInfo input, int i)
        {
            return Microsoft.FSharp.Core.FSharpFunc<int, bool>.FromConverter(j =>
        RowHashModule.equalityFn(input.weightsKeys, i, input.totalsKeys, j));
        }

        /// <summary>
        /// Groups weights rows by their matching totals row, then fills the result in parallel.
        /// Rows with no match stay Nothing, and a row matching more than one totals row throws.
        /// </summary>
        internal static UncompressedColumn DistributeGrouped(CancellationToken token, DistributeGroupedInfo input)
        {
            // Hash index over the totals key columns, so each weights row needs only one lookup
            // rather than a scan of the totals table.
            var groupedTotalsHash = RowHashModule.init(token, input.totalsKeys);
            var groupedTotalsIndexes = new System.Collections.Generic.Dictionary<int, List<int>>();
            // Last weights row index; a weights column of length 0 gives -1, so the loop body
            // never runs.
            var max = input.weightsColumn.Length - 1;

            for (int i = 0; i <= max; ++i)
            {
                token.ThrowIfCancellationRequested();
                // Hash of the weights key values for row i, the bucket in which matching totals
                // rows are searched.
                int item = DatasetModule.GetRowHash(i, input.weightsKeys);
                var foundTotals = groupedTotalsHash.FindAll(TestForIndexAndTotals(input, i), item);

                switch (Microsoft.FSharp.Collections.ArrayModule.Length(foundTotals))
                {
                    // No totals row has these keys; the row stays out of every group and keeps
                    // Nothing in the result.
                    case 0:
                        {
                            break;
                        }
                    // Exactly one totals row j matches; i is appended to j's list, and because i
                    // rises, each list stays in ascending order.
                    case 1:
                        {
                            var j = Microsoft.FSharp.Collections.ArrayModule.Head(foundTotals);

                            List<int> groupedIndexes = null;
                            if (groupedTotalsIndexes.TryGetValue(j, out groupedIndexes))
                            {
                                groupedIndexes.Add(i);
                            }
                            else
                            {
                                var indexes = new List<int>();
                                indexes.Add(i);

                                groupedTotalsIndexes.Add(j, indexes);
                            }

                            break;
                        }
                    // Ambiguous keys: the failwithf-style call throws with the totals table name,
                    // so the break after it is not reached.
                    default:
                        {
                            Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail(
                                new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit, string, Microsoft.FSharp.Core.Unit, string>(
                                    "Grouped total sum value, %s, not matched to distribute to exactly one row in weights table."
                                )).Invoke(input.totalsTableName);

                            break;
                        }
                }
            }

            // Starts every slot as Nothing, so only rows placed in a group receive a value.
            var distributedCells = Microsoft.FSharp.Collections.ArrayModule.Create(input.weightsColumn.Length, Cell.Nothing);
            // Snapshot of the groups as an array, the form the parallel iterate takes; the
            // dictionary is not touched after this point.
            var d = Microsoft.FSharp.Collections.SeqModule.ToArray(groupedTotalsIndexes);
            // Each pair of totals row and weights indexes is handled by one DistributeGroup step;
            // the call returns after all steps finish.
            Microsoft.FSharp.Collections.ArrayModule.Parallel.Iterate(new DistributeGroup(token, input, distributedCells), d);

            return new UncompressedColumn(distributedCells);
        }

        /// <summary>
        /// Checks that the totals column has exactly one row, then pairs its value with the weights
        /// column taken from the first input.
        /// </summary>
        internal static FSharpResult<DistributeOneInfo, DistributeError> GetDistributeOneInfo(DistributeTotalAction action)
        {
            var totalsColumnField = DatasetModule.TrySelectField(action.TotalsColumnName, action.SecondInput.Dataset.Fields);
            // The row count of the totals column picks the case: 0 gives NoTotal, 1 continues, and
            // more than one gives MoreThanOneTotal.
            switch (totalsColumnField.Length)
            {
                case 0:
                    return FSharpResult<DistributeOneInfo, DistributeError>.NewError(DistributeError.NewNoTotal(action.SecondInput.Table.Name));
                // SumTable runs first; the weights column is selected only when the total is
                // valid, and a TotalNotNumber error passes through without it.
                case 1:
                    return Microsoft.FSharp.Core.ResultModule.Map(FSharpFunc<FSharpOption<decimal>, DistributeOneInfo>.FromConverter(total =>
                    {
                        var weightsColumn = DatasetModule.TrySelectField(action.WeightsColumnName, action.FirstInput.Dataset.Fields);
                        return new DistributeOneInfo(total, weightsColumn.Column);
                    }), SumTable(totalsColumnField[0]));
                default:
                    return FSharpResult<DistributeOneInfo, DistributeError>.NewError(DistributeError.NewMoreThanOneTotal(action.SecondInput.Table.Name));
            }
        }

        /// <summary>
        /// Collects the fields DistributeGrouped needs; the key fields come from the two name lists
        /// of MatchingColumns, in order.
        /// </summary>
        internal static DistributeGroupedInfo GetDistributeGroupedInfo(DistributeTotalAction action)
        {
            var totalsColumn = DatasetModule.TrySelectField(action.TotalsColumnName, action.SecondInput.Dataset.Fields);
            // Names2 selects the keys of the totals table and Names1 those of the weights table;
            // the two lists are paired by position.
            var totalsKeys = DatasetModule.TrySelectOrderedFields(action.MatchingColumns.Names2, action.SecondInput.Dataset.Fields);
            var totalsTableName = action.SecondInput.Table.Name;
            var weightsColumn = DatasetModule.TrySelectField(action.WeightsColumnName, action.FirstInput.Dataset.Fields);
            var weightsKeys = DatasetModule.TrySelectOrderedFields(action.MatchingColumns.Names1, action.FirstInput.Dataset.Fields);

            return new DistributeGroupedInfo(totalsColumn, totalsKeys, totalsTableName, weightsColumn, weightsKeys);
        }

        /// <summary>
        /// The run of the action: the total of the totals table (one per group of matching
        /// columns) spread over the weights of this table, added as a column under the totals
        /// column's name. An error of the ungrouped case fails the run through MapErrors.
        /// </summary>
        internal static Field[] Run(EvaluationContext context, DistributeTotalAction action)
        {
            var token = context.CancellationToken;
            ColumnBase column;
            // The grouped path returns a column directly and throws its own failures, while the
            // ungrouped path carries errors as Result values.
            if (action.GroupingMode == DistributeTotalGroupingMode.MatchingColumns)
            {
                column = DistributeGrouped(token, GetDistributeGroupedInfo(action));
            }
            else
            {
                var info = GetDistributeOneInfo(action);
                // Short-circuits on an info error, keeping the same DistributeError for MapErrors.
                var distributed = info.IsOk ? DistributeOne(token, info.ResultValue) : FSharpResult<ColumnBase, DistributeError>.NewError(info.ErrorValue);
                // MapErrors throws for every error, so reaching the append means a column was
                // produced.
                column = distributed.IsOk ? distributed.ResultValue : MapErrors<ColumnBase>(distributed.ErrorValue);
            }
            // The new column is named after the totals column and appended to
            // action.Properties.Item2.
            return DatasetModule.AppendField(action.NewField(action.TotalsColumnName, column), action.Properties.Item2);
        }
    }
}
