/*
 * Fills gaps in dataset columns in two ways. fillDown replaces empty cells (vocabulary index 0, or
 * an entry holding empty text) in the selected compressed columns with the most recent filled
 * value above them, either over all rows in order or separately within each group of rows produced
 * by the grouping columns. fillRight, for one chosen row, replaces Nothing cells with the value of
 * the nearest non-ignored field to the left. fillDown reads a FillDownConfig built from the action
 * and fills each selected field through FillDownStep or FillDownGroupStep closures, which read the
 * bit-packed old vector with readVectorItem and write a new index vector. Each step depends on the
 * value already written for the preceding row, so rows must be visited in order, and both entry
 * points return the full field list with the filled fields swapped in by ReplaceFieldsIn.
 */
namespace Morph.Engine
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.DataServices;
    using Morph.FSContracts;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Functions in this module fill records with missing values, for some Fields, with values from 'defined' records:
    ///     fillDown takes the first defined record directly before the particular record, optionally within groups of rows.
    ///     fillRight takes, in one row, the value of the Field to the left.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class FillGaps
    {
        /// <summary>
        /// Record pairing how rows are grouped with the fields to fill; getFillDownConfig builds it
        /// and fillDown consumes it. Equality and hashing are structural over both members.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class FillDownConfig : IEquatable<FillGaps.FillDownConfig>, IStructuralEquatable
        {
            /// <summary>
            /// NotGrouped fills down over the whole column; Grouped limits each fill to the rows of
            /// one group, so values never cross group boundaries.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal GroupMode _grouping;
            /// <summary>
            /// Fields whose gaps get filled; every other field passes through fillDown unchanged,
            /// because ReplaceFieldsIn swaps in only these.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Field[] _preserved;

            internal FillDownConfig(GroupMode _grouping, Field[] _preserved)
            {
                this._grouping = _grouping;
                this._preserved = _preserved;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal GroupMode grouping
            {
                get
                {
                    return _grouping;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal Field[] preserved
            {
                get
                {
                    return _preserved;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FillGaps.FillDownConfig, string>>(new PrintfFormat<FSharpFunc<FillGaps.FillDownConfig, string>, Unit, string, string, FillGaps.FillDownConfig>(fp.cja(-1604462969))).Invoke(this);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    // Starting from 0, the preserved array's hash is folded in first and the
                    // grouping's hash second; each step adds a constant to the shifted previous
                    // value, so member order changes the result.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field[]>(comp, this._preserved) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this._grouping.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }

            public override sealed int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Grouping is compared first and the arrays only when it matches, both through the
            /// supplied comparer; a non-config argument gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    FillGaps.FillDownConfig configClass = obj as FillGaps.FillDownConfig;
                    if (configClass != null)
                    {
                        GroupMode tag_mode = this._grouping;
                        GroupMode other_mode = configClass._grouping;
                        if (tag_mode.Equals(other_mode, comp))
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field[]>(comp, this._preserved, configClass._preserved);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Arrays here are compared with ER equality, element by element, rather than by
            /// reference.
            /// </summary>
            public bool Equals(FillGaps.FillDownConfig obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (this._grouping.Equals(obj._grouping))
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field[]>(this._preserved, obj._preserved);
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Any object that is not a FillDownConfig, including null, compares unequal.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                FillGaps.FillDownConfig configClass = obj as FillGaps.FillDownConfig;
                if (configClass != null)
                {
                    return this.Equals(configClass);
                }
                return false;
            }
        }

        /// <summary>
        /// Two-case union: _NotGrouped carries no data, and Grouped carries the fields whose values
        /// define the row groups.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal abstract class GroupMode : IEquatable<GroupMode>, IStructuralEquatable
        {
            /// <summary>
            /// One shared instance serves as every NotGrouped value, since that case holds no data.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly GroupMode notGrouped = new GroupMode._NotGrouped();

            [DebuggerNonUserCode]
            internal GroupMode()
            {
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal static GroupMode NotGrouped
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return notGrouped;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsNotGrouped
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is FillGaps.GroupMode._NotGrouped;
                }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static GroupMode NewGrouped(Field[] _groupFields)
            {
                return new GroupMode.Grouped(_groupFields);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal bool IsGrouped
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is FillGaps.GroupMode.Grouped;
                }
            }

            /// <summary>
            /// 0 for NotGrouped and 1 for Grouped; Equals and GetHashCode use the same numbering
            /// when comparing cases.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int num;
                    if (this is FillGaps.GroupMode.Grouped)
                    {
                        num = 1;
                    }
                    else
                    {
                        num = 0;
                    }
                    return num;
                }
            }

            [DebuggerNonUserCode]
            [SpecialName]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FillGaps.GroupMode, string>>(new PrintfFormat<FSharpFunc<FillGaps.GroupMode, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FillGaps.GroupMode, string>>(new PrintfFormat<FSharpFunc<FillGaps.GroupMode, string>, Unit, string, string, FillGaps.GroupMode>(fp.cja(-1604462969))).Invoke(this);
            }

            /// <summary>
            /// Grouped mixes its tag 1 with the hash of its field array, so Grouped values with
            /// equal arrays hash alike; NotGrouped hashes to its tag.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    if (this is FillGaps.GroupMode.Grouped)
                    {
                        GroupMode.Grouped grouped = (GroupMode.Grouped)this;
                        num = 1;
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field[]>(comp, grouped._groupFields) + ((num << 6) + (num >> 2)));
                        return num;
                    }
                    // Only a NotGrouped value reaches this point, so val always ends up 0 here.
                    GroupMode _unboxed_this = this;
                    int val;
                    if (_unboxed_this is GroupMode.Grouped)
                    {
                        val = 1;
                    }
                    else
                    {
                        val = 0;
                    }
                    return val;
                }
                return 0;
            }

            public override sealed int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Values of different cases are unequal. Two Grouped values are equal when their field
            /// arrays are equal under the comparer, and two NotGrouped values are always equal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    GroupMode classObj = obj as GroupMode;
                    if (classObj != null)
                    {
                        int obj_tag;
                        GroupMode _unboxed_this = this;
                        int val;
                        if (_unboxed_this is GroupMode.Grouped)
                        {
                            val = 1;
                        }
                        else
                        {
                            val = 0;
                        }
                        obj_tag = val;
                        int other_tag;
                        GroupMode _unboxed_other = classObj;
                        int val2;
                        if (_unboxed_other is GroupMode.Grouped)
                        {
                            val2 = 1;
                        }
                        else
                        {
                            val2 = 0;
                        }
                        other_tag = val2;
                        if (obj_tag == other_tag)
                        {
                            if (this is GroupMode.Grouped)
                            {
                                GroupMode.Grouped grouped = (GroupMode.Grouped)this;
                                GroupMode.Grouped other = (GroupMode.Grouped)classObj;
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field[]>(comp, grouped._groupFields, other._groupFields);
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Same case test as the comparer overload, but Grouped arrays are compared with ER
            /// equality.
            /// </summary>
            public bool Equals(GroupMode obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int obj_tag;
                        GroupMode _unboxed_this = this;
                        int val;
                        if (_unboxed_this is GroupMode.Grouped)
                        {
                            val = 1;
                        }
                        else
                        {
                            val = 0;
                        }
                        obj_tag = val;
                        int other_tag;
                        GroupMode _unboxed_other = obj;
                        int val2;
                        if (_unboxed_other is GroupMode.Grouped)
                        {
                            val2 = 1;
                        }
                        else
                        {
                            val2 = 0;
                        }
                        other_tag = val2;
                        if (obj_tag == other_tag)
                        {
                            if (this is GroupMode.Grouped)
                            {
                                GroupMode.Grouped grouped = (GroupMode.Grouped)this;
                                GroupMode.Grouped other = (GroupMode.Grouped)obj;
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field[]>(grouped._groupFields, other._groupFields);
                            }
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            public override sealed bool Equals(object obj)
            {
                GroupMode classObj = obj as GroupMode;
                if (classObj != null)
                {
                    return this.Equals(classObj);
                }
                return false;
            }

            /// <summary>
            /// Debugger proxy objects that wrap a case instance for display only; no filling code
            /// uses them.
            /// </summary>
            [SpecialName]
            internal sealed class GroupedDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FillGaps.GroupMode.Grouped _unboxed_this;

                [DebuggerNonUserCode]
                public GroupedDebugView(FillGaps.GroupMode.Grouped _unboxed_this)
                {
                    this._unboxed_this = _unboxed_this;
                }
            }

            [SpecialName]
            internal sealed class NotGroupedDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal FillGaps.GroupMode._NotGrouped _unboxed_this;

                [DebuggerNonUserCode]
                public NotGroupedDebugView(FillGaps.GroupMode._NotGrouped _unboxed_this)
                {
                    this._unboxed_this = _unboxed_this;
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(GroupMode.GroupedDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class Grouped : GroupMode
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Field[] _groupFields;

                [DebuggerNonUserCode]
                internal Grouped(Field[] _groupFields) : base()
                {
                    this._groupFields = _groupFields;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                internal Field[] groupFields
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _groupFields;
                    }
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(GroupMode.NotGroupedDebugView))]
            internal sealed class _NotGrouped : GroupMode
            {
                [DebuggerNonUserCode]
                internal _NotGrouped() : base()
                {
                }
            }
        }

        /// <summary>
        /// Function that returns its argument; SeqModule.Initialize uses it in
        /// fillDownNestedForeign to produce the row indices 0..n-1.
        /// </summary>
        [Serializable]
        internal sealed class Identity : FSharpFunc<int, int>
        {
            [DebuggerNonUserCode]
            internal Identity()
            {
            }

            internal static readonly FillGaps.Identity Instance = new FillGaps.Identity();

            public override int Invoke(int value0)
            {
                return value0;
            }
        }

        /// <summary>
        /// Per-row step of the ungrouped fill. It appends to builder, so it must be called with i =
        /// 0, 1, 2, … exactly once each, leaving builder[i-1] as the filled value of the previous
        /// row. hasNothing and isVocabularyExact are shared refs that the caller reads after the
        /// loop.
        /// </summary>
        [Serializable]
        internal sealed class FillDownStep : FSharpFunc<int, Unit>
        {
            public CancellationToken token;
            public CompressedColumn cc;
            public CompressedBitArray oldVector;
            public CompressedBitProtoArray builder;
            public FSharpRef<bool> hasNothing;
            public FSharpRef<bool> isVocabularyExact;

            [DebuggerNonUserCode]
            internal FillDownStep(CancellationToken token, CompressedColumn cc, CompressedBitArray oldVector, CompressedBitProtoArray builder, FSharpRef<bool> hasNothing, FSharpRef<bool> isVocabularyExact)
            {
                this.token = token;
                this.cc = cc;
                this.oldVector = oldVector;
                this.builder = builder;
                this.hasNothing = hasNothing;
                this.isVocabularyExact = isVocabularyExact;
            }

            public override Unit Invoke(int i)
            {
                // Cancellation is checked once per row, so a long column can be stopped midway.
                this.token.ThrowIfCancellationRequested();
                int mostRecentDefinedIndex;
                // The first row has no predecessor and keeps its own index even when it is empty.
                if (i == 0)
                {
                    mostRecentDefinedIndex = FillGaps.readVectorItem(this.oldVector, 0UL);
                }
                else
                {
                    int current = FillGaps.readVectorItem(this.oldVector, (ulong)i);
                    // previous is the already filled value, not the original one, so a whole run
                    // of gaps takes the value from just before the run.
                    int previous = this.builder[i - 1];
                    // Index 0 and an empty-text entry both count as empty; an empty predecessor
                    // cannot supply a value, so the current one is kept.
                    bool previousIsEmpty = previous == 0 || FillGaps.isEmptyText(this.cc.Vocabulary, previous);
                    // Example: old indices [2,0,0,3,0] give 2, then 2 (current 0, previous 2), 2,
                    // 3, and 3, so the vector becomes [2,2,2,3,3].
                    if (current == 0 && !previousIsEmpty)
                    {
                        mostRecentDefinedIndex = previous;
                    }
                    else if (FillGaps.isEmptyText(this.cc.Vocabulary, current) && !previousIsEmpty)
                    {
                        // An empty-text entry is being replaced, so the result column is built
                        // with IsVocabularyExact false.
                        this.isVocabularyExact.contents = false;
                        mostRecentDefinedIndex = previous;
                    }
                    else
                    {
                        // Reached when current holds a value, or when the predecessor is empty
                        // too; a leading gap such as [0,0,5] therefore stays [0,0,5].
                        mostRecentDefinedIndex = current;
                    }
                }
                // Any row still at index 0 after filling sets hasNothing, and once set it stays
                // true for the rest of the column.
                this.hasNothing.contents = this.hasNothing.contents || mostRecentDefinedIndex == 0;
                this.builder.Add(mostRecentDefinedIndex);
                return null;
            }
        }

        /// <summary>
        /// Per-row step within one group, called by IterateIndexed with i as the position in the
        /// group and c as the row index. previousVectorIndex holds the row index of the last row
        /// written in this group, so previous comes from the same group even when groups
        /// interleave.
        /// </summary>
        [Serializable]
        internal sealed class FillDownGroupStep : OptimizedClosures.FSharpFunc<int, int, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CancellationToken token;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CompressedColumn cc;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CompressedBitArray oldVector;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int[] newVector;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpRef<bool> hasNothing;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpRef<bool> isVocabularyExact;
            public FSharpRef<int> previousVectorIndex;

            [DebuggerNonUserCode]
            internal FillDownGroupStep(CancellationToken token, CompressedColumn cc, CompressedBitArray oldVector, int[] newVector, FSharpRef<bool> hasNothing, FSharpRef<bool> isVocabularyExact, FSharpRef<int> previousVectorIndex)
            {
                this.token = token;
                this.cc = cc;
                this.oldVector = oldVector;
                this.newVector = newVector;
                this.hasNothing = hasNothing;
                this.isVocabularyExact = isVocabularyExact;
                this.previousVectorIndex = previousVectorIndex;
            }

            public override Unit Invoke(int i, int c)
            {
                this.token.ThrowIfCancellationRequested();
                int mostRecentDefinedIndex;
                if (i == 0)
                {
                    // The first row of a group uses only its own value, which is what stops values
                    // from carrying across groups.
                    mostRecentDefinedIndex = FillGaps.readVectorItem(this.oldVector, (ulong)c);
                }
                else
                {
                    int current = FillGaps.readVectorItem(this.oldVector, (ulong)c);
                    // previousVectorIndex still points at the group's previous row here; it is
                    // only moved to c after the write below.
                    int previous = this.newVector[this.previousVectorIndex.contents];
                    bool previousIsEmpty = previous == 0 || FillGaps.isEmptyText(this.cc.Vocabulary, previous);
                    if (current == 0 && !previousIsEmpty)
                    {
                        mostRecentDefinedIndex = previous;
                    }
                    else if (FillGaps.isEmptyText(this.cc.Vocabulary, current) && !previousIsEmpty)
                    {
                        this.isVocabularyExact.contents = false;
                        mostRecentDefinedIndex = previous;
                    }
                    else
                    {
                        mostRecentDefinedIndex = current;
                    }
                }
                // The result is written at row position c, not at group position i, so newVector
                // stays in row order.
                this.newVector[c] = mostRecentDefinedIndex;
                this.hasNothing.contents = this.hasNothing.contents || mostRecentDefinedIndex == 0;
                this.previousVectorIndex.contents = c;
                return null;
            }
        }

        /// <summary>
        /// Reads the position-th unsigned entry from a vector packed at BitWidth bits per entry in
        /// 64-bit words. Example: with width 5 and position 13, bitIndex 65 gives word 1 and offset
        /// 1, so bits 1–5 of word 1 are read.
        /// </summary>
        private static int readVectorItem(CompressedBitArray vector, ulong position)
        {
            // Positions at or past CountUL throw instead of reading stale bits from the word
            // array.
            if (position >= vector.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitIndex = position * vector.BitWidthUL;
            int offset = (int)(bitIndex & 63UL);
            int word = (int)(bitIndex >> 6);
            ulong[] array = vector.Array;
            int bitWidth = vector.BitWidth;
            int available = 64 - offset;
            ulong bits;
            // The entry runs past the end of this word. Example: width 5, position 12 gives offset
            // 60, so 4 bits come from word 0 and 1 bit, masked, from word 1, joined as low | high
            // << 4.
            if (bitWidth > available)
            {
                ulong low = array[word] >> offset;
                ulong high = array[word + 1] & ((1UL << (bitWidth - available)) - 1UL);
                bits = low | (high << available);
            }
            else
            {
                // The entry fits inside one word; Mask cuts off the bits of the following entries.
                bits = (array[word] >> offset) & vector.Mask;
            }
            return (int)bits;
        }

        /// <summary>
        /// Builds the fill-down settings from the first input's fields: the fields named by
        /// ColumnNames are filled, and GroupColumnNames supplies the group fields only when
        /// GroupByColumns is set.
        /// </summary>
        internal static FillGaps.FillDownConfig getFillDownConfig(FillGapsAction a)
        {
            Field[] fields;
            fields = ((MetaDataset)((ActionBase)a).FirstInput).Dataset.Fields;
            Field[] preserved = DatasetModule.TrySelectFields(a.ColumnNames, fields);
            GroupMode mode;
            if (a.GroupByColumns)
            {
                StringCollection columnNames = a.GroupColumnNames;
                mode = GroupMode.NewGrouped(DatasetModule.TrySelectFields(columnNames, fields));
            }
            else
            {
                mode = GroupMode.NotGrouped;
            }
            return new FillGaps.FillDownConfig(mode, preserved);
        }

        /// <summary>
        /// Index 0 in a compressed vector marks an empty cell; the step closures make the same test
        /// inline.
        /// </summary>
        internal static bool isEmptyCell(int value)
        {
            return value == 0;
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static bool isEmptyText(Cell[] vocabulary, int value)
        {
            Cell cell = ArrayModule.Item<Cell>(value, vocabulary);
            if (cell.Tag == 3)
            {
                Cell.Text text = (Cell.Text)cell;
                return text.Item.Length == 0;
            }
            return false;
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static CompressedColumn fillDownNestedForeign(CancellationToken token, CompressedColumn cc)
        {
            CompressedBitArray oldVector = cc.Vector;
            CompressedBitProtoArray builder = new CompressedBitProtoArray(oldVector.Length, cc.Vocabulary.Length - 1);
            FSharpRef<bool> hasNothing;
            hasNothing = new FSharpRef<bool>(false);
            FSharpRef<bool> isVocabularyExact;
            // Starts from the input's flag; the steps can only lower it, never raise it.
            isVocabularyExact = new FSharpRef<bool>(cc.IsVocabularyExact);
            // Seq.Iterate walks 0..n-1 in order, which FillDownStep relies on to read
            // builder[i-1].
            SeqModule.Iterate<int>(new FillGaps.FillDownStep(token, cc, oldVector, builder, hasNothing, isVocabularyExact), SeqModule.Initialize<int>(oldVector.Length, FillGaps.Identity.Instance));
            return new CompressedColumn(cc.Vocabulary, builder.ToColumnVector(), hasNothing.contents, isVocabularyExact.contents);
        }

        /// <summary>
        /// Fills the rows of one group, whose row indices are given in vector1. A fresh
        /// previousVectorIndex is made for each group; its initial 0 is never read, because
        /// position 0 takes the first-row branch.
        /// </summary>
        internal static void fillDownNestedPrivate(CancellationToken token, CompressedColumn tag_cc, CompressedBitArray oldVector, int[] newVector, FSharpRef<bool> hasNothing, FSharpRef<bool> isVocabularyExact, int[] vector1)
        {
            FSharpRef<int> previousVectorIndex;
            previousVectorIndex = new FSharpRef<int>(0);
            ArrayModule.IterateIndexed<int>(new FillGaps.FillDownGroupStep(token, tag_cc, oldVector, newVector, hasNothing, isVocabularyExact, previousVectorIndex), vector1);
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1
        })]
        internal static CompressedColumn fillDownNested(CancellationToken token, int[][] groupVectorData, CompressedColumn cc)
        {
            CompressedBitArray oldVector = cc.Vector;
            // Zero-initialised, so any row that appears in no group ends up at index 0, the empty
            // cell.
            int[] newVector = ArrayModule.ZeroCreate<int>(oldVector.Length);
            FSharpRef<bool> hasNothing;
            hasNothing = new FSharpRef<bool>(false);
            FSharpRef<bool> isVocabularyExact;
            isVocabularyExact = new FSharpRef<bool>(cc.IsVocabularyExact);
            if (groupVectorData == null)
            {
                throw new ArgumentNullException(fp.cja(-1604468466));
            }
            // Groups are filled one after another into the same newVector; hasNothing and
            // isVocabularyExact accumulate across all of them.
            for (int i = 0; i < groupVectorData.Length; i++)
            {
                FillGaps.fillDownNestedPrivate(token, cc, oldVector, newVector, hasNothing, isVocabularyExact, groupVectorData[i]);
            }
            // Example: old [5,7,0,0,0] with groups [[0,2,4],[1,3]] gives group one 5,5,5 at rows
            // 0, 2 and 4 and group two 7,7 at rows 1 and 3, so the vector is [5,7,5,7,5].
            return new CompressedColumn(cc.Vocabulary, ColumnVector.fromArray(isVocabularyExact.contents, cc.Vocabulary.Length - 1, newVector), hasNothing.contents, isVocabularyExact.contents);
        }

        /// <summary>
        /// Grouped fill of one field, chosen by column kind; the result goes through the action's
        /// InvolvedField.
        /// </summary>
        internal static Field fillDownSafelyHasPrivateG(FillGapsAction a, CancellationToken token, int[][] groupVectorData, Field arg0)
        {
            ColumnBase column = arg0.Column;
            Field result;
            // A constant column has the same value in every row, so there is nothing to fill and
            // the field is returned as is.
            if (column is ConstantColumn)
            {
                result = arg0;
            }
            else
            {
                CompressedColumn cc = column as CompressedColumn;
                if (cc != null)
                {
                    // The filled column is wrapped in a new Field that keeps the original name and
                    // MetaColumn.
                    result = new Field(arg0.Name, FillGaps.fillDownNested(token, groupVectorData, cc), arg0.MetaColumn);
                }
                else
                {
                    // Column kinds other than constant and compressed are not supported and fail
                    // here.
                    result = Helper.systemfail<Field>(fp.cja(-1604463892));
                }
            }
            return ((ActionBase)a).InvolvedField(result);
        }

        /// <summary>
        /// Ungrouped counterpart of fillDownSafelyHasPrivateG, with the same dispatch on column
        /// kind.
        /// </summary>
        internal static Field FillDownSafelyHasPrivate(FillGapsAction a, CancellationToken token, Field arg0)
        {
            ColumnBase column = arg0.Column;
            Field result;
            if (column is ConstantColumn)
            {
                result = arg0;
            }
            else
            {
                CompressedColumn cc = column as CompressedColumn;
                if (cc != null)
                {
                    result = new Field(arg0, fillDownNestedForeign(token, cc));
                }
                else
                {
                    result = Helper.systemfail<Field>(fp.cja(-1604463892));
                }
            }
            return ((ActionBase)a).InvolvedField(result);
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static Field[] fillDown(EvaluationContext args, FillGapsAction a)
        {
            // Properties supplies the input's fields (Item2) and its row count (Item3).
            Tuple<Dataset, Field[], int> value = ((ActionBase)a).Properties;
            Field[] fields = value.Item2;
            int rowCount = value.Item3;
            CancellationToken token = args.CancellationToken;
            FillGaps.FillDownConfig fillDownConfig = FillGaps.getFillDownConfig(a);
            GroupMode.Grouped grouped = fillDownConfig._grouping as GroupMode.Grouped;
            Field[] filled;
            if (grouped != null)
            {
                // Row groups are computed once from the compressed columns of the group fields,
                // giving one array of row indices per group, and the same groups are reused for
                // every preserved field.
                int[][] groupVectorData = RowGrouping.groupColumns(rowCount, token, FieldModule.selectCompressedColumns(grouped._groupFields));
                Field[] preserved = fillDownConfig._preserved;
                if (preserved == null)
                {
                    throw new ArgumentNullException(fp.cja(-1604468466));
                }
                Field[] result = new Field[preserved.Length];
                for (int j = 0; j < result.Length; j++)
                {
                    result[j] = FillGaps.fillDownSafelyHasPrivateG(a, token, groupVectorData, preserved[j]);
                }
                filled = result;
            }
            else
            {
                Field[] preserved = fillDownConfig._preserved;
                if (preserved == null)
                {
                    throw new ArgumentNullException(fp.cja(-1604468466));
                }
                Field[] result = new Field[preserved.Length];
                for (int j = 0; j < result.Length; j++)
                {
                    result[j] = FillGaps.FillDownSafelyHasPrivate(a, token, preserved[j]);
                }
                filled = result;
            }
            // Only the filled fields are swapped into the full list; the others keep their
            // original columns.
            return DatasetModule.ReplaceFieldsIn(fields, filled);
        }

        /// <summary>
        /// Walks the fields left to right for one row. byteResult is a reversed accumulator whose
        /// head is the already processed field to the left, seeded by the caller with the first
        /// field.
        /// </summary>
        internal static Field[] fillDownFieldsZ(CancellationToken token, int rowNumberMinusOne, FSharpList<Field> byteWork, FSharpList<Field> byteResult)
        {
            // The empty F# list has a null TailOrNull, so the loop runs once for each remaining
            // field.
            while (byteWork.TailOrNull != null)
            {
                FSharpList<Field> tail = byteWork.TailOrNull;
                Field x = byteWork.HeadOrDefault;
                token.ThrowIfCancellationRequested();
                Cell cell = x[rowNumberMinusOne];
                // Only Cell.Nothing counts as a gap here; unlike fillDown, empty text is kept as
                // it is.
                if (cell.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
                {
                    // The whole column is decompressed to change a single cell, and it comes back
                    // as an UncompressedColumn.
                    Cell[] values = Compression.decompress(CancellationToken.None, x.Column);
                    // The left neighbour may itself have just been filled, so a run of gaps
                    // carries the value rightward. Example: row values [A, Nothing, Nothing, B]
                    // become [A, A, A, B].
                    Field previousField = ListModule.Head<Field>(byteResult);
                    values[rowNumberMinusOne] = previousField[rowNumberMinusOne];
                    byteResult = FSharpList<Field>.Cons(new Field(x, new UncompressedColumn(values)), byteResult);
                }
                else
                {
                    byteResult = FSharpList<Field>.Cons(x, byteResult);
                }
                byteWork = tail;
            }
            // The accumulator was built head-first, so it is reversed to restore left-to-right
            // field order.
            return ListExt.toRevArray<Field>(byteResult);
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static Field[] fillRight(EvaluationContext args, FillRightAction a)
        {
            Tuple<Dataset, Field[], int> value = ((ActionBase)a).Properties;
            Field[] fields = value.Item2;
            CancellationToken token = args.CancellationToken;
            // The row number is evaluated against the first input's metadata and may fail to
            // produce a value.
            Nullable<int> nullable = a.RowNumber.GetIntValue(args.context.dtt, (MetaDataset)((ActionBase)a).FirstInput);
            // A missing row number, and on the next check a zero or negative one, raise an
            // exception before any field is touched.
            if (!nullable.HasValue)
            {
                throw new Exception(fp.cja(-1604453351));
            }
            if (nullable.Value <= 0)
            {
                throw new Exception(fp.cja(-1604453264));
            }
            int rowNumberMinusOne = nullable.Value - 1;
            // Ignored columns are removed before filling, so they neither receive nor supply
            // values; each gap takes its value from the nearest non-ignored field on its left.
            Field[] invOfRemovedFields = DatasetModule.RemoveFields(a.IgnoreColumnNames, fields);
            FSharpList<Field> bytes = ArrayModule.ToList<Field>(invOfRemovedFields);
            Field[] filled;
            // With no fields left there is nothing to fill. Otherwise the first field, which has
            // no left neighbour, seeds the result unchanged and the rest are processed in order.
            if (bytes.TailOrNull != null)
            {
                filled = FillGaps.fillDownFieldsZ(token, rowNumberMinusOne, bytes.TailOrNull, FSharpList<Field>.Cons(bytes.HeadOrDefault, FSharpList<Field>.Empty));
            }
            else
            {
                filled = invOfRemovedFields;
            }
            return DatasetModule.ReplaceFieldsIn(fields, filled);
        }
    }
}
