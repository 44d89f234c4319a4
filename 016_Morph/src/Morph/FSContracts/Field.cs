using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A named column of a dataset: its name, its cells (Column) and what the views keep about it
    /// (MetaColumn). Reading field[row] gives the cell of that row.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class Field : IField
    {
        internal readonly string name;
        internal readonly ColumnBase column;
        internal readonly MetaColumn metaColumn;

        public Field(string name, ColumnBase column, MetaColumn metaColumn)
        {
            this.name = name;
            this.column = column;
            this.metaColumn = metaColumn;
        }

        /// <summary>A field whose MetaColumn carries its name as the original name.</summary>
        public Field(string name, ColumnBase column)
            : this(name, column, new MetaColumn(name))
        {
        }

        /// <summary>The same name and MetaColumn as field, over other cells.</summary>
        public Field(Field field, ColumnBase column)
            : this(field.name, column, field.metaColumn)
        {
        }

        public string Name => name;

        public ColumnBase Column => column;

        public MetaColumn MetaColumn => metaColumn;

        /// <summary>Number of rows.</summary>
        public int Length => column.Length;

        public Cell this[int row] => column.GetItem(row);

        /// <summary>
        /// Up to count cells in row order; Nothing cells are skipped unless includeNulls.
        /// </summary>
        public Cell[] Sample(int count, bool includeNulls)
        {
            var result = new List<Cell>(Math.Max(0, Math.Min(count, column.Length)));
            int length = column.Length;
            for (int row = 0; row < length && result.Count < count; row++)
            {
                Cell cell = column.GetItem(row);
                if (includeNulls || !cell.IsNothing)
                {
                    result.Add(cell);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The profile of the column, computed on the first call and kept on the column, so later
        /// calls (and other fields over the same column) get the same profile.
        /// </summary>
        public ColumnProfile GetProfile(CancellationToken token)
        {
            FSharpOption<ColumnProfile> kept = column.Profile;
            if (kept != null)
            {
                return kept.Value;
            }
            ColumnProfile profile = ComputeProfile(token, column, metaColumn.Format);
            column.Profile = FSharpOption<ColumnProfile>.Some(profile);
            return profile;
        }

        /// <summary>
        /// Counts each kind of cell. Counts[i] is the number of rows holding entry i of the
        /// column's vocabulary (GetVocabulary) and MaxCount the largest of them; UniqueCount is the
        /// number of distinct values other than Nothing, Uniqueness that number over the rows, and
        /// IsUnique tells that no value repeats. Numbers in a column with a date format count as
        /// dates (with a time part when the format shows one). NumSum and NumAvg are null when the
        /// column has no number.
        /// </summary>
        internal static ColumnProfile ComputeProfile(CancellationToken token, ColumnBase column, ColumnFormat format)
        {
            bool dateFormat = format >= ColumnFormat.DateMDYY;
            bool timeFormat = format == ColumnFormat.DateDDMMMYYYYHHMMSS || format == ColumnFormat.DateDDMMMYYYYHMMSSAMPM;
            int length = column.Length;
            Cell[] vocabulary = column.GetVocabulary();
            var indexOf = new Dictionary<Cell, int>(CellEqualityComparer.Instance);
            for (int v = vocabulary.Length - 1; v >= 0; v--)
            {
                indexOf[vocabulary[v]] = v;
            }
            var counts = new int[vocabulary.Length];
            var occurrences = new Dictionary<Cell, int>(CellEqualityComparer.Instance);
            int textCount = 0, numCount = 0, integerCount = 0, nonIntegerCount = 0, dateCount = 0, dateTimeCount = 0;
            int boolCount = 0, errorCount = 0, nullCount = 0;
            decimal minNumber = 0m, maxNumber = 0m, sum = 0m;
            int minTextLength = 0, maxTextLength = 0;
            for (int row = 0; row < length; row++)
            {
                token.ThrowIfCancellationRequested();
                Cell cell = column.GetItem(row);
                if (indexOf.TryGetValue(cell, out int index))
                {
                    counts[index]++;
                }
                occurrences.TryGetValue(cell, out int seen);
                occurrences[cell] = seen + 1;
                switch (cell)
                {
                    case Cell.Number n:
                        decimal value = n.Item;
                        if (numCount == 0)
                        {
                            minNumber = value;
                            maxNumber = value;
                        }
                        else
                        {
                            if (value < minNumber) minNumber = value;
                            if (value > maxNumber) maxNumber = value;
                        }
                        numCount++;
                        sum += value;
                        if (decimal.Truncate(value) == value) integerCount++; else nonIntegerCount++;
                        if (dateFormat)
                        {
                            if (timeFormat) dateTimeCount++; else dateCount++;
                        }
                        break;
                    case Cell.Text t:
                        int textLength = t.Item?.Length ?? 0;
                        if (textCount == 0)
                        {
                            minTextLength = textLength;
                            maxTextLength = textLength;
                        }
                        else
                        {
                            if (textLength < minTextLength) minTextLength = textLength;
                            if (textLength > maxTextLength) maxTextLength = textLength;
                        }
                        textCount++;
                        break;
                    case Cell.Boolean:
                        boolCount++;
                        break;
                    case Cell.Error:
                        errorCount++;
                        break;
                    default:
                        nullCount++;
                        break;
                }
            }
            int maxCount = 0;
            foreach (int c in counts)
            {
                if (c > maxCount) maxCount = c;
            }
            bool repeats = false;
            foreach (var pair in occurrences)
            {
                if (pair.Value > 1 && !pair.Key.IsNothing) repeats = true;
            }
            int uniqueCount = occurrences.Count - (nullCount > 0 ? 1 : 0);
            decimal uniqueness = length == 0 ? 0m : (decimal)uniqueCount / length;
            decimal? numSum = numCount == 0 ? null : sum;
            decimal? numAvg = numCount == 0 ? null : sum / numCount;
            return new ColumnProfile(counts, maxCount, textCount, numCount, integerCount, nonIntegerCount, dateCount, dateTimeCount,
                boolCount, errorCount, nullCount, uniqueCount, uniqueness, !repeats, minNumber, maxNumber, minTextLength, maxTextLength,
                numSum, numAvg);
        }
    }
}
