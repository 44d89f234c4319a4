/*
 * Repeats each table row as many times as a count column says and swaps in a column numbering the
 * copies. RepeatRows finds the counts field and reports it to the action. ComputeIndexMapping
 * validates every count and sums them. CompressIndices lists the source row of every output row
 * and packs the 1-based copy numbers. ReplaceWithIndexedField selects those rows and replaces the
 * field with one built from the counts field. A zero total skips the selection and sends the
 * fields to DatasetModule.trim.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class RepeatIndexing
{
    /// <summary>
    /// Both bounds that ComputeIndexMapping checks come from DecimalConstants.
    /// </summary>
    internal static FSharpFunc<decimal, bool> IsNonNegative
    {
        get { return DecimalConstants.IsNonNegative; }
    }

    internal static int GetBitLimit()
    {
        return 268435446;
    }

    internal static decimal MaxRowIndex
    {
        get { return DecimalConstants.MaxRowIndex; }
    }

    /// <summary>
    /// Each cell must be a non-negative number no greater than MaxRowIndex, and the running total
    /// is capped too; exceeding either limit throws. The int cast truncates fractions, so 2.7
    /// counts as 2. A non-number or negative cell fails with a formatted message given the 1-based
    /// row number i + 1.
    /// </summary>
    internal static Tuple<int, int[]> ComputeIndexMapping(Field countsField)
    {
        int total = 0;
        int[] counts = ArrayModule.ZeroCreate<int>(countsField.Length);
        for (int i = 0; i < countsField.Length; i++)
        {
            bool valid = false;
            if (countsField[i] is Cell.Number number)
            {
                decimal value = number.Item;
                valid = IsNonNegative.Invoke(value) && value >= 0m;
                if (valid)
                {
                    if (value > MaxRowIndex)
                    {
                        throw new Exception(StringLookup.LookupString(-1667739465));
                    }

                    int count = (int)value;
                    total = total + count;
                    if (total > 536870897)
                    {
                        throw new Exception(StringLookup.LookupString(-1667739465));
                    }

                    counts[i] = count;
                }
            }

            if (!valid)
            {
                PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(
                    new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(StringLookup.LookupString(-1667739431))).Invoke(i + 1);
            }
        }

        return new Tuple<int, int[]>(total, counts);
    }

    /// <summary>
    /// With counts [2,0,3], total is 5, rowIndices is [0,0,2,2,2], the packed codes are [1,2,1,2,3]
    /// and maxCount is 3. The largest count bounds the compressor because no copy number exceeds
    /// it. Null or empty counts throw.
    /// </summary>
    internal static Tuple<int, CompressedBitArray, int[]> CompressIndices(int total, int[] counts)
    {
        int[] rowIndices = ArrayModule.ZeroCreate<int>(total);
        if (counts == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }

        if (counts.Length == 0)
        {
            throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, StringLookup.LookupString(-1667703484));
        }

        int maxCount = counts[0];
        for (int i = 1; i < counts.Length; i++)
        {
            if (counts[i] > maxCount)
            {
                maxCount = counts[i];
            }
        }

        IntCompressor compressor = new IntCompressor(total, maxCount);
        int position = 0;
        for (int row = 0; row < counts.Length; row++)
        {
            int count = counts[row];
            for (int n = 1; n <= count; n++)
            {
                rowIndices[position] = row;
                compressor.Add(n);
                position++;
            }
        }

        CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
        return new Tuple<int, CompressedBitArray, int[]>(maxCount, CompressedBitArray.create(result.Data, result.BitWidth, result.Count), rowIndices);
    }

    internal static Field[] ReplaceWithIndexedField(CancellationToken cancellationToken, Field countsField, Field[] fields)
    {
        Tuple<int, int[]> mapping = ComputeIndexMapping(countsField);
        int total = mapping.Item1;
        int[] counts = mapping.Item2;
        // This check comes before CompressIndices, which throws on an empty counts array; a counts
        // field with no rows always totals 0 and returns here.
        if (total == 0)
        {
            return DatasetModule.trim(fields);
        }

        Tuple<int, CompressedBitArray, int[]> compressed = CompressIndices(total, counts);
        CompressedBitArray bits = compressed.Item2;
        int[] rowIndices = compressed.Item3;
        int maxCount = compressed.Item1;
        // Slot 0 stays Cell.Nothing and slot n holds the number n, so each packed copy number
        // decodes to itself.
        Cell[] vocabulary = ArrayModule.Create<Cell>(maxCount + 1, Cell.Nothing);
        for (int i = 1; i <= maxCount; i++)
        {
            vocabulary[i] = Cell.NewNumber(Convert.ToDecimal(i));
        }

        Field indexField = new Field(countsField, new CompressedColumn(vocabulary, bits, false, true));
        return DatasetModule.ReplaceField(indexField, DatasetModule.SelectRows(rowIndices, cancellationToken, fields));
    }

    internal static Field[] RepeatRows(EvaluationContext context, RepeatRowsAction action)
    {
        string countsColumnName = action.CountsColumnName;
        Field[] fields = action.Properties.Item2;
        CancellationToken cancellationToken = context.CancellationToken;
        Field countsField = DatasetModule.TrySelectField(countsColumnName, fields);
        // The counts field is reported to the action before the rows are rebuilt.
        action.InvolvedField(countsField);
        return ReplaceWithIndexedField(cancellationToken, countsField, fields);
    }

    internal sealed partial class DecimalPredicate : FSharpFunc<decimal, bool>
    {
        internal DecimalPredicate()
        {
        }

        internal static readonly DecimalPredicate Instance = new DecimalPredicate();
    }
}
