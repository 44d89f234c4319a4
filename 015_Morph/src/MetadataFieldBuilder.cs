/*
 * Builds the fields of a metadata table that describes a dataset's columns. BuildMetadataFields
 * takes the dataset, its fields and the row count from the action. When any statistic is
 * requested, it first runs each field's profile in parallel. It then builds one table-level block,
 * plus one block per input column, by passing an F# list through conditional adders; each adder
 * prepends a one-row constant field when its flag is set. The blocks are chained lazily, joined by
 * DatasetModule.appendMany and passed to ma.NewFields.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

internal static class MetadataFieldBuilder
{
    /// <summary>
    /// Thin wrapper over Formatter.GetNumberFormatString, the same call used to fill the "Format"
    /// column below.
    /// </summary>
    internal static string GetNumberFormatText(ColumnFormat format)
    {
        return Formatter.GetNumberFormatString(format);
    }

    // Adds a single row constant column holding the given cell when 'add' is set.
    internal static FSharpFunc<FSharpList<Field>, FSharpList<Field>> AddConditionalCellField(bool add, string label, Cell cell)
    {
        // The cell is built by the caller before this closure exists, so any work behind it runs
        // even when add is false. Cons prepends, so after several adders the most recently added
        // field is at the head of the list.
        return FSharpFunc<FSharpList<Field>, FSharpList<Field>>.FromConverter(opts =>
        {
            if (add)
            {
                // A constant column of length 1 holds the single metadata value for this row
                // block.
                var co = new ConstantColumn(1, cell);
                var f = new Field(label, co);
                return FSharpList<Field>.Cons(f, opts);
            }
            else
            {
                return opts;
            }
        });
    }

    // Adds an empty column when 'v' is set.
    internal static FSharpFunc<FSharpList<Field>, FSharpList<Field>> AddConditionalZeroLengthField(bool v, string colName)
    {
        // Unlike the cell adder, the column created here has zero length, so it carries a name but
        // no rows.
        return FSharpFunc<FSharpList<Field>, FSharpList<Field>>.FromConverter(fields =>
            v ? FSharpList<Field>.Cons(FieldModule.createZeroLengthColumn(colName), fields) : fields);
    }

    /// Outputs a generic Cell containing a Boolean for compressed columns, otherwise Nothing.
    internal static Cell GetVocabularyExactCell(Field f)
    {
        // The 'as' cast gives null for any other column type, which maps to Cell.Nothing.
        var compressed = f.Column as CompressedColumn;
        return compressed != null ? Cell.NewBoolean(compressed.IsVocabularyExact) : Cell.Nothing;
    }

    /// <summary>
    /// Passes accFields through twelve adders in a fixed order, each taking the previous adder's
    /// list. Every count is converted to decimal for Cell.NewNumber.
    /// </summary>
    internal static FSharpList<Field> AddProfileStatistics(EvaluationContext ctx, MetadataAction ma, Field f, FSharpList<Field> accFields)
    {
        // 'Column.GetProfile()' may take a long-ish time to generate.
        ColumnProfile profile = f.GetProfile(ctx.CancellationToken);

        // Start appending columns of stats.
        var distinctCountOpt = AddConditionalCellField(ma.DistinctCount, "DistinctCount",
            Cell.NewNumber(Convert.ToDecimal(profile.UniqueCount))).Invoke(accFields);
        // Each call's output list is the input to the next, so skipping an intermediate variable
        // would drop the fields added before it.
        var uniqueField = AddConditionalCellField(ma.AllUnique, "AllUnique",
            Cell.NewBoolean(profile.IsUnique)).Invoke(distinctCountOpt);
        var emptyCountOpt = AddConditionalCellField(ma.EmptyCount, "EmptyCount",
            Cell.NewNumber(Convert.ToDecimal(profile.NullCount))).Invoke(uniqueField);
        var errorCountOpt = AddConditionalCellField(ma.ErrorCount, "ErrorCount",
            Cell.NewNumber(Convert.ToDecimal(profile.ErrorCount))).Invoke(emptyCountOpt);
        var textCountOpt = AddConditionalCellField(ma.TextCount, "TextCount",
            Cell.NewNumber(Convert.ToDecimal(profile.TextCount))).Invoke(errorCountOpt);
        var numberCountOpt = AddConditionalCellField(ma.NumberCount, "NumberCount",
            Cell.NewNumber(Convert.ToDecimal(profile.NumCount))).Invoke(textCountOpt);
        var integerCountOpt = AddConditionalCellField(ma.IntegerCount, "IntegerCount",
            Cell.NewNumber(Convert.ToDecimal(profile.IntegerCount))).Invoke(numberCountOpt);
        var nonIntegerCountOpt = AddConditionalCellField(ma.NonIntegerCount, "NonIntegerCount",
            Cell.NewNumber(Convert.ToDecimal(profile.NonIntegerCount))).Invoke(integerCountOpt);
        // MinNumber and MaxNumber are Nothing when the column holds no numbers. For example, an
        // all-text column has NumCount 0, so both cells become Nothing instead of reading
        // profile.MinNumber.
        var minNumberOpt = AddConditionalCellField(ma.MinNumber, "MinNumber",
            profile.NumCount > 0 ? Cell.NewNumber(profile.MinNumber) : Cell.Nothing).Invoke(nonIntegerCountOpt);
        var maxNumberOpt = AddConditionalCellField(ma.MaxNumber, "MaxNumber",
            profile.NumCount > 0 ? Cell.NewNumber(profile.MaxNumber) : Cell.Nothing).Invoke(minNumberOpt);
        // Text-length bounds are guarded the same way by TextCount, so a purely numeric column
        // yields Nothing for both.
        var minTextLengthOpt = AddConditionalCellField(ma.MinTextLength, "MinTextLength",
            profile.TextCount > 0 ? Cell.NewNumber(Convert.ToDecimal(profile.MinTextLength)) : Cell.Nothing).Invoke(maxNumberOpt);
        return AddConditionalCellField(ma.MaxTextLength, "MaxTextLength",
            profile.TextCount > 0 ? Cell.NewNumber(Convert.ToDecimal(profile.MaxTextLength)) : Cell.Nothing).Invoke(minTextLengthOpt);
    }

    // Generates a dataset of the metadata for each column.
    internal static Field[] BuildMetadataFields(EvaluationContext ctx, MetadataAction ma)
    {
        // The properties tuple carries the dataset as Item1, the input fields as Item2 and the
        // total row count as Item3.
        var x = ma.Properties;
        var totalRows = x.Item3;
        Dataset ds = x.Item1;
        var inFields = x.Item2;

        // Parallel call to calculate the statistics if required. This is a side effect and
        // takes place prior to constructing the statistics table.
        bool requireCalculations = ma.DistinctCount || ma.AllUnique || ma.EmptyCount || ma.ErrorCount || ma.TextCount
            || ma.NumberCount || ma.IntegerCount || ma.NonIntegerCount || ma.MinNumber || ma.MaxNumber
            || ma.MinTextLength || ma.MaxTextLength
            ;
        // Only GetProfile's side effects matter here; the profile value is discarded, and
        // AddProfileStatistics calls GetProfile again for each field.
        if (requireCalculations)
            ArrayModule.Parallel.Iterate(
                FSharpFunc<Field, Unit>.FromConverter(f =>
              {
                  ColumnProfile profile = f.GetProfile(ctx.CancellationToken);
                  // Returning null is how a C# lambda returns F# unit.
                  return null;
              }),
                inFields);

        // Construct the metadata output table according to the user's instructions.
        var emptyList = ListModule.Empty<Field>();
        // RowCount, ColCount and TableName form the table-level prefix block, each a single-row
        // constant field. The table name text is read even when TableName is not requested.
        FSharpList<Field> lengthOpt = AddConditionalCellField(ma.TotalRows, "RowCount", Cell.NewNumber(Convert.ToDecimal(totalRows))).Invoke(emptyList);
        FSharpList<Field> widthOpt = AddConditionalCellField(ma.TotalColumns, "ColCount", Cell.NewNumber(Convert.ToDecimal(ds.Width))).Invoke(lengthOpt);
        var opts = AddConditionalCellField(ma.TableName, "TableName", Cell.NewText(ma.Table.Name)).Invoke(widthOpt);
        // Reversing the prepended list puts RowCount first, then ColCount, then TableName,
        // matching the call order.
        var tableNamePrefix = ListExt.toRevArray(opts);

        // Builds one row block per input field. The fields are added in this order: ColumnName,
        // the profile statistics, OriginalName, Format, Annotation, NumberOfSymbols,
        // IsVocabularyExact, HasNothing.
        FSharpFunc<Field, Field[]> fieldProfileRow = FSharpFunc<Field, Field[]>.FromConverter(f =>
        {
            // Each field starts from an empty list, so the blocks of different columns share no
            // fields.
            var accFields = ListModule.Empty<Field>();

            var colNameOpt = AddConditionalCellField(ma.ColumnNames, "ColumnName", Cell.NewText(f.Name)).Invoke(accFields);

            // Append the profile statistics when any of them is requested.
            var fields = requireCalculations ? AddProfileStatistics(ctx, ma, f, colNameOpt) : colNameOpt;

            // Apply formatting instructions, e.g metadata display format specified by the user.
            var r1 = AddConditionalCellField(ma.OriginalName, "OriginalName",
                Cell.NewText(f.MetaColumn.OriginalName)).Invoke(fields);
            // The format string is taken from the column's metadata, not from the data values.
            var r2 = AddConditionalCellField(ma.NumberFormat, "Format",
                Cell.NewText(Formatter.GetNumberFormatString(f.MetaColumn.Format))).Invoke(r1);
            var r3 = AddConditionalCellField(ma.Annotation, "Annotation", Cell.NewText(f.MetaColumn.Note)).Invoke(r2);

            // GetVocabulary is evaluated before the flag is checked, so its cost applies to every
            // field.
            var r4 = AddConditionalCellField(
                ma.VocabularySymbolCount, 
                "NumberOfSymbols",
                Cell.NewNumber(Convert.ToDecimal(f.Column.GetVocabulary().Length))).Invoke(
                r3);
            var r5 = AddConditionalCellField(ma.IsVocabularyExact,
                "IsVocabularyExact", GetVocabularyExactCell(f)).Invoke(r4);

            // Return an array from the list in reverse order.
            return ListExt.toRevArray(AddConditionalCellField(ma.HasNothing, "HasNothing",
                Cell.NewBoolean(f.Column.HasNothing)).Invoke(r5));
        });

        // With no input fields, one block of zero-length, named columns is used in place of the
        // per-column blocks. SeqModule.Map is lazy, so fieldProfileRow runs only as appendMany
        // enumerates the blocks.
        IEnumerable<Field[]> columnBlocks = inFields.Length > 0 ? 
            SeqModule.Map(fieldProfileRow, inFields) : ColumnMetadataSequence(ma);

        // The prefix block comes first in the chain, followed by the column blocks in input-field
        // order.
        return ma.NewFields(DatasetModule.appendMany(ctx.CancellationToken, FieldArrayChain(tableNamePrefix, columnBlocks)));
    }

    // Yields the head block followed by every block of the tail.
    static IEnumerable<Field[]> FieldArrayChain(Field[] head, IEnumerable<Field[]> tail)
    {
        // As an iterator, this method does no work until it is enumerated, and the tail is read
        // only once.
        yield return head;
        foreach (var block in tail)
            yield return block;
    }

    // Yields a single block of empty columns when the dataset has no columns.
    static IEnumerable<Field[]> ColumnMetadataSequence(MetadataAction ma)
    {
        // The flags are checked in a fixed order, and each one set adds a zero-length column under
        // the same name used for real rows.
        var fields = ListModule.Empty<Field>();
        fields = AddConditionalZeroLengthField(ma.ColumnNames, "ColumnName").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.VocabularySymbolCount, "NumberOfSymbols").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.IsVocabularyExact, "IsVocabularyExact").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.HasNothing, "HasNothing").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.DistinctCount, "DistinctCount").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.AllUnique, "AllUnique").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.EmptyCount, "EmptyCount").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.ErrorCount, "ErrorCount").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.TextCount, "TextCount").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.NumberCount, "NumberCount").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.IntegerCount, "IntegerCount").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.NonIntegerCount, "NonIntegerCount").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.MinNumber, "MinNumber").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.MaxNumber, "MaxNumber").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.MaxTextLength, "MaxTextLength").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.MinTextLength, "MinTextLength").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.OriginalName, "OriginalName").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.NumberFormat, "Format").Invoke(fields);
        fields = AddConditionalZeroLengthField(ma.Annotation, "Annotation").Invoke(fields);
        // One block is yielded, holding only the requested column names with no rows.
        yield return ListExt.toRevArray(fields);
    }
}
