/*
 * Carries out a lookup action. The values of a lookup-table column are indexed by their first row,
 * each source row is matched against that index, and the matching return-column value goes into a
 * new or replaced column. ExecuteLookup reads the action's inputs, and ApplyLookupAction builds
 * the fallback for unmatched rows and handles an empty lookup table. BuildColumn then picks a
 * constant, bit-packed or per-row path. The cancellation token is checked inside the loops and
 * per-cell functions, and formula parse messages gather in one shared list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.Engine.Types;

static class LookupColumnBuilder
{
    /// <summary>
    /// A constant source needs only one lookup, since every row holds the same value, and the
    /// result stays constant at the source length. On a miss, KeepOriginal keeps the constant,
    /// UseDefault evaluates the fallback at row 0, and any other option yields Nothing.
    /// </summary>
    internal static ColumnBase BuildConstantColumn(Field returnField, NoMatchOption option, FSharpFunc<int, Cell> fallback, Dictionary<Cell, int> indexByCell, ConstantColumn column)
    {
        Cell value;
        int index;
        if (indexByCell.TryGetValue(column.Constant, out index))
        {
            value = returnField[index];
        }
        else
        {
            switch (option)
            {
                case NoMatchOption.KeepOriginal:
                    value = column.Constant;
                    break;
                case NoMatchOption.UseDefault:
                    value = fallback.Invoke(0);
                    break;
                default:
                    value = Cell.Nothing;
                    break;
            }
        }
        return new ConstantColumn(column.Length, value);
    }

    /// <summary>
    /// Codes are BitWidth bits wide and packed into 64-bit words, so one code can straddle two
    /// words. Example with BitWidth 5: row 12 starts at bit 60 (word 0, shift 60), leaving 4 bits
    /// there, so the fifth bit comes from the bottom of word 1. Row 13 starts at bit 65 (word 1,
    /// shift 1) and fits in one word.
    /// </summary>
    internal static int ReadMappedValue(CompressedColumn column, int[] mapping, int rowIndex)
    {
        CompressedBitArray bits = column.Vector;
        ulong position = (ulong)rowIndex;
        // Rows at or past CountUL are rejected before any word is read.
        if (position >= bits.CountUL)
        {
            throw new IndexOutOfRangeException();
        }
        ulong bitOffset = position * bits.BitWidthUL;
        int shift = (int)(bitOffset & 63UL);
        int wordIndex = (int)(bitOffset >> 6);
        ulong[] words = bits.Array;
        int availableBits = 64 - shift;
        ulong code;
        if (bits.BitWidth > availableBits)
        {
            // Shifting right by shift leaves exactly availableBits bits, so the low part needs no
            // mask.
            ulong lowPart = words[wordIndex] >> shift;
            ulong highPart = words[wordIndex + 1] & ((1UL << (bits.BitWidth - availableBits)) - 1UL);
            code = lowPart | (highPart << availableBits);
        }
        else
        {
            code = (words[wordIndex] >> shift) & bits.Mask;
        }
        return mapping[(int)code];
    }

    /// <summary>
    /// Instead of resolving each row, this resolves each distinct source vocabulary entry once, to
    /// the return column's code at its matching lookup row. It then rewrites the source's row codes
    /// through that table, so the work per row is one array read. Code 0 stands for a miss and
    /// marks the result as holding Nothing.
    /// </summary>
    internal static ColumnBase BuildCompressedColumn(CancellationToken ct, Field returnField, Dictionary<Cell, int> indexByCell, CompressedColumn sourceColumn)
    {
        var targetColumn = returnField.Column as CompressedColumn;
        if (targetColumn == null)
        {
            throw new Exception(StringLookup.LookupString(-1667716787));
        }

        var codeMapper = FSharpFunc<Cell, int>.FromConverter(cell =>
        {
            ct.ThrowIfCancellationRequested();
            int lookupRow;
            if (!indexByCell.TryGetValue(cell, out lookupRow))
            {
                // A vocabulary entry with no match maps to code 0, which the row loops below read
                // as Nothing.
                return 0;
            }
            CompressedBitArray bits = targetColumn.Vector;
            ulong position = (ulong)lookupRow;
            if (position >= bits.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            ulong bitOffset = position * bits.BitWidthUL;
            int shift = (int)(bitOffset & 63UL);
            int wordIndex = (int)(bitOffset >> 6);
            ulong[] words = bits.Array;
            int availableBits = 64 - shift;
            ulong code;
            if (bits.BitWidth > availableBits)
            {
                ulong lowPart = words[wordIndex] >> shift;
                ulong highPart = words[wordIndex + 1] & ((1UL << (bits.BitWidth - availableBits)) - 1UL);
                code = lowPart | (highPart << availableBits);
            }
            else
            {
                code = (words[wordIndex] >> shift) & bits.Mask;
            }
            return (int)code;
        });
        int[] codes = ArrayModule.Parallel.Map(codeMapper, sourceColumn.Vocabulary);

        // Every mapped code is either 0 or a code of the return column, so the compressor is sized
        // up to the last index of that vocabulary.
        int maxValue = targetColumn.Vocabulary.Length - 1;
        int rowCount = sourceColumn.Vector.Length;
        var compressor = new IntCompressor(rowCount, maxValue);
        bool hasNothing = false;
        CompressedBitArray vector;
        // With an exact target vocabulary, codes are trimmed directly. Otherwise the highest
        // nonzero code seen is handed to compactBuilderAndConvertToBitArray along with the
        // compressor.
        if (targetColumn.IsVocabularyExact)
        {
            for (int row = 0; row < rowCount; row++)
            {
                int code = ReadMappedValue(sourceColumn, codes, row);
                if (code == 0)
                {
                    hasNothing = true;
                }
                compressor.Add(code);
            }
            CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            vector = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
        }
        else
        {
            int maxCode = 0;
            for (int row = 0; row < rowCount; row++)
            {
                int code = ReadMappedValue(sourceColumn, codes, row);
                if (code == 0)
                {
                    hasNothing = true;
                }
                else if (code > maxCode)
                {
                    maxCode = code;
                }
                compressor.Add(code);
            }
            vector = ColumnVector.compactBuilderAndConvertToBitArray(maxCode, compressor);
        }
        return new CompressedColumn(targetColumn.Vocabulary, vector, hasNothing, false);
    }

    /// <summary>
    /// The index maps each lookup value to its first row, so among duplicates the earliest row
    /// wins: values A, B, A at rows 0, 1, 2 give A→0 and B→1. Cells are compared with
    /// CellEqualityComparer.
    /// </summary>
    internal static ColumnBase BuildColumn(int rowCount, CancellationToken ct, Dataset lookupTable, Field sourceField, Field lookupField, Field returnField, NoMatchOption option, FSharpFunc<int, Cell> fallback)
    {
        Dictionary<Cell, int> indexByCell;
        var constantLookup = lookupField.Column as ConstantColumn;
        // A constant lookup column holds one value on every row, so a single entry pointing at row
        // 0 suffices.
        if (constantLookup != null)
        {
            indexByCell = new Dictionary<Cell, int>(1, CellEqualityComparer.Instance);
            indexByCell[constantLookup.Constant] = 0;
        }
        else
        {
            indexByCell = new Dictionary<Cell, int>(lookupTable.Length, CellEqualityComparer.Instance);
            for (int i = 0; i < lookupTable.Length; i++)
            {
                ct.ThrowIfCancellationRequested();
                int existing;
                if (!indexByCell.TryGetValue(lookupField[i], out existing))
                {
                    indexByCell.Add(lookupField[i], i);
                }
            }
        }

        ColumnBase sourceColumn = sourceField.Column;
        // Sources that are neither constant nor bit-packed go to systemfail.
        if (sourceColumn is ConstantColumn)
        {
            return BuildConstantColumn(returnField, option, fallback, indexByCell, (ConstantColumn)sourceColumn);
        }
        if (!(sourceColumn is CompressedColumn))
        {
            return Morph.FSContracts.Helper.systemfail<ColumnBase>(StringLookup.LookupString(-1667707438));
        }

        var compressedSource = (CompressedColumn)sourceColumn;
        bool returnIsCompressed = returnField.Column is CompressedColumn;
        // The bit-packed path is taken only for MakeEmpty, because it writes code 0 for misses and
        // cannot evaluate a per-row fallback.
        if (option == NoMatchOption.MakeEmpty && compressedSource.IsVocabularyExact && returnIsCompressed)
        {
            return BuildCompressedColumn(ct, returnField, indexByCell, compressedSource);
        }

        // In the general path, each of the rowCount cells is computed in parallel from the
        // matching return value, or from the fallback for that row.
        var cellFunction = FSharpFunc<int, Cell>.FromConverter(row =>
        {
            ct.ThrowIfCancellationRequested();
            int index;
            if (indexByCell.TryGetValue(sourceField[row], out index))
            {
                return returnField[index];
            }
            return fallback.Invoke(row);
        });
        return new UncompressedColumn(ArrayModule.Parallel.Initialize(rowCount, cellFunction));
    }

    /// <summary>
    /// Picks the fallback for unmatched rows from option. KeepOriginal uses the source column,
    /// UseDefault uses the parsed DefaultValue formula (whose parse messages join messages), and
    /// other options use Nothing. The result is appended under ReturnColumnName when
    /// CreateNewColumn is set; otherwise it replaces the field named ColumnName.
    /// </summary>
    internal static Field[] ApplyLookupAction(LookupAction action, int rowCount, Dataset dataset, Field[] fields, CancellationToken ct, Model model, List<string> messages, Dataset lookupTable, Field sourceField, Field lookupField, Field returnField, NoMatchOption option)
    {
        Formula fallbackFormula;
        switch (option)
        {
            case NoMatchOption.KeepOriginal:
                fallbackFormula = Morph.Engine.Expressions.Formula.fromColumnName(action, dataset, model, action.ColumnName);
                break;
            case NoMatchOption.UseDefault:
                Tuple<Formula, string[]> parsed = ExpressionCompiler.ParseFormula(action, dataset, model, action.DefaultValue);
                messages.AddRange(parsed.Item2);
                fallbackFormula = parsed.Item1;
                break;
            default:
                fallbackFormula = FormulaModule.fromCell(Cell.Nothing);
                break;
        }

        FSharpFunc<int, Cell> fallback;
        // A constant fallback is evaluated once at row 0 and reused for every row; otherwise the
        // formula runs per row.
        if (fallbackFormula.MetaInfo.IsConstant)
        {
            Cell constant = fallbackFormula.Execute.Invoke(0, dataset);
            fallback = FSharpFunc<int, Cell>.FromConverter(row =>
            {
                ct.ThrowIfCancellationRequested();
                return constant;
            });
        }
        else
        {
            fallback = FSharpFunc<int, Cell>.FromConverter(row =>
            {
                ct.ThrowIfCancellationRequested();
                return fallbackFormula.Execute.Invoke(row, dataset);
            });
        }

        ColumnBase column;
        // With an empty lookup table no row can match, so the whole column is the fallback. That
        // is the unchanged source column, a constant or per-row default, or an all-Nothing
        // constant.
        if (lookupTable.Length == 0)
        {
            switch (option)
            {
                case NoMatchOption.KeepOriginal:
                    column = sourceField.Column;
                    break;
                case NoMatchOption.UseDefault:
                    if (fallbackFormula.MetaInfo.IsConstant)
                    {
                        column = new ConstantColumn(rowCount, fallback.Invoke(0));
                    }
                    else
                    {
                        column = new UncompressedColumn(ArrayModule.Parallel.Initialize(rowCount, fallback));
                    }
                    break;
                default:
                    column = new ConstantColumn(rowCount, Cell.Nothing);
                    break;
            }
        }
        else
        {
            column = BuildColumn(rowCount, ct, lookupTable, sourceField, lookupField, returnField, option, fallback);
        }

        if (action.CreateNewColumn)
        {
            return DatasetModule.AppendField(action.InvolvedField(action.ReturnColumnName, column, returnField.MetaColumn), fields);
        }
        return DatasetModule.ReplaceField(action.InvolvedField(action.ColumnName, column, returnField.MetaColumn), fields);
    }

    /// <summary>
    /// Reads the dataset, fields and row count from the action's properties, and the lookup table
    /// from the LookupTable output. Returns the new fields with the collected messages and no
    /// warnings.
    /// </summary>
    internal static ActionResult ExecuteLookup(EvaluationContext context, LookupAction action)
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        Dataset dataset = properties.Item1;
        Field[] fields = properties.Item2;
        int rowCount = properties.Item3;
        CancellationToken ct = context.CancellationToken;
        Model model = context.Model;
        var messages = new List<string>();
        Dataset lookupTable = action.LookupTable.Output.Dataset;
        Field sourceField = dataset.GetField(action.ColumnName);
        Field lookupField = lookupTable.GetField(action.LookupColumnName);
        Field returnField = lookupTable.GetField(action.ReturnColumnName);
        NoMatchOption option = action.ValueNotFoundOption;

        Field[] resultFields;
        // With no rows and a new column requested, a zero-length column is appended directly,
        // skipping fallback parsing and all lookup work.
        if (rowCount == 0 && action.CreateNewColumn)
        {
            resultFields = DatasetModule.AppendField(FieldModule.createZeroLengthColumn(action.ReturnColumnName), fields);
        }
        else
        {
            resultFields = ApplyLookupAction(action, rowCount, dataset, fields, ct, model, messages, lookupTable, sourceField, lookupField, returnField, option);
        }
        return new ActionResult(resultFields, messages.ToArray(), Array.Empty<Warning>(), null);
    }
}
