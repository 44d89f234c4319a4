/*
 * Builds a metadata result describing a dataset: one array of fields for the table as a whole,
 * followed by one array per column. GetMetadata reads the dataset, its fields and its row count
 * from the action. When any profile statistic is selected, it first requests every column's
 * profile in parallel. It then builds the table array and lazily maps each column through
 * ColumnMetadata, which adds profile statistics via AddProfileFields when needed. AddField and
 * AddEmptyField return functions that prepend a field only when its action flag is set, so each
 * array holds just the selected properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using Field = Morph.FSContracts.Field;

namespace Morph.Engine
{
    static class TableMetadata
    {
        /// <summary>
        /// Thin wrapper over Formatter.GetNumberFormatString; ColumnMetadata calls the formatter
        /// directly rather than going through this method.
        /// </summary>
        internal static string NumberFormatString(ColumnFormat format)
        {
            return Formatter.GetNumberFormatString(format);
        }

        /// <summary>
        /// Returns a function rather than a list, so calls can be chained with Invoke. When include
        /// is true, the function prepends a field whose column is ConstantColumn(1, cell); when
        /// false, it returns the list unchanged. Because fields are prepended, the list holds them
        /// in reverse call order: adding A then B gives [B; A].
        /// </summary>
        internal static FSharpFunc<FSharpList<Field>, FSharpList<Field>> AddField(bool include, string name, Cell cell)
        {
            return FSharpFunc<FSharpList<Field>, FSharpList<Field>>.FromConverter(fields =>
            {
                if (include)
                {
                    return FSharpList<Field>.Cons(new Field(name, new ConstantColumn(1, cell)), fields);
                }
                return fields;
            });
        }

        /// <summary>
        /// Same as AddField, but the prepended field holds ConstantColumn.empty. It is used when
        /// there are no columns, so the selected property names still appear in the output.
        /// </summary>
        internal static FSharpFunc<FSharpList<Field>, FSharpList<Field>> AddEmptyField(bool include, string name)
        {
            return FSharpFunc<FSharpList<Field>, FSharpList<Field>>.FromConverter(fields =>
            {
                if (include)
                {
                    return FSharpList<Field>.Cons(new Field(name, ConstantColumn.empty), fields);
                }
                return fields;
            });
        }

        /// <summary>
        /// Only a CompressedColumn carries a vocabulary-exactness flag; any other column kind
        /// yields Cell.Nothing rather than false.
        /// </summary>
        internal static Cell IsVocabularyExactCell(Field field)
        {
            if (field.Column is CompressedColumn compressed)
            {
                return Cell.NewBoolean(compressed.IsVocabularyExact);
            }

            return Cell.Nothing;
        }

        /// <summary>
        /// Adds one column's profile statistics in the order of the calls below, each gated by its
        /// own action flag. The profile is fetched even when only one statistic is selected.
        /// </summary>
        internal static FSharpList<Field> AddProfileFields(EvaluationContext context, MetadataAction action, Field field,
            FSharpList<Field> fields)
        {
            // This method runs only when needProfiling is true, and in that case GetMetadata has
            // already requested every column's profile in its parallel pass.
            var profile = field.GetProfile(context.CancellationToken);
            fields = AddField(action.DistinctCount, fp.cja(-1604497101), Cell.NewNumber(Convert.ToDecimal(profile.UniqueCount))).Invoke(fields);
            fields = AddField(action.AllUnique, fp.cja(-1604496948), Cell.NewBoolean(profile.IsUnique)).Invoke(fields);
            fields = AddField(action.EmptyCount, fp.cja(-1604496931), Cell.NewNumber(Convert.ToDecimal(profile.NullCount))).Invoke(fields);
            fields = AddField(action.ErrorCount, fp.cja(-1604496917), Cell.NewNumber(Convert.ToDecimal(profile.ErrorCount))).Invoke(fields);
            fields = AddField(action.TextCount, fp.cja(-1604496903), Cell.NewNumber(Convert.ToDecimal(profile.TextCount))).Invoke(fields);
            fields = AddField(action.NumberCount, fp.cja(-1604497002), Cell.NewNumber(Convert.ToDecimal(profile.NumCount))).Invoke(fields);
            fields = AddField(action.IntegerCount, fp.cja(-1604496987), Cell.NewNumber(Convert.ToDecimal(profile.IntegerCount))).Invoke(fields);
            fields = AddField(action.NonIntegerCount, fp.cja(-1604496975), Cell.NewNumber(Convert.ToDecimal(profile.NonIntegerCount))).Invoke(fields);

            // With NumCount 0, for example an all-text column, both number bounds report Nothing
            // instead of whatever MinNumber and MaxNumber hold.
            var minNumber = profile.NumCount > 0 ? Cell.NewNumber(profile.MinNumber) : Cell.Nothing;
            fields = AddField(action.MinNumber, fp.cja(-1604496823), minNumber).Invoke(fields);
            var maxNumber = profile.NumCount > 0 ? Cell.NewNumber(profile.MaxNumber) : Cell.Nothing;
            fields = AddField(action.MaxNumber, fp.cja(-1604496794), maxNumber).Invoke(fields);

            // Likewise, text lengths need at least one text value; a purely numeric column gets
            // Nothing for both.
            var minTextLength = profile.TextCount > 0 ? Cell.NewNumber(Convert.ToDecimal(profile.MinTextLength)) : Cell.Nothing;
            fields = AddField(action.MinTextLength, fp.cja(-1604496895), minTextLength).Invoke(fields);
            var maxTextLength = profile.TextCount > 0 ? Cell.NewNumber(Convert.ToDecimal(profile.MaxTextLength)) : Cell.Nothing;
            return AddField(action.MaxTextLength, fp.cja(-1604496777), maxTextLength).Invoke(fields);
        }

        internal static Field[] GetMetadata(EvaluationContext context, MetadataAction action)
        {
            // Properties is a tuple of the dataset, its fields and its row count.
            var properties = action.Properties;
            var dataset = properties.Item1;
            var fields = properties.Item2;
            var rowCount = properties.Item3;

            // Profiling is needed only for profile-derived statistics; name, format, note,
            // vocabulary and HasNothing properties come without it.
            bool needProfiling = action.DistinctCount
                || action.AllUnique
                || action.EmptyCount
                || action.ErrorCount
                || action.TextCount
                || action.NumberCount
                || action.IntegerCount
                || action.NonIntegerCount
                || action.MinNumber
                || action.MaxNumber
                || action.MaxTextLength
                || action.MinTextLength;

            // Requests each column's profile in parallel and discards the results. ColumnMetadata
            // later calls GetProfile again for each column as the lazy sequence is consumed.
            if (needProfiling)
            {
                ArrayModule.Parallel.Iterate(FSharpFunc<Field, Unit>.FromConverter(column =>
                {
                    column.GetProfile(context.CancellationToken);
                    return null;
                }), fields);
            }

            // Fields are added in the order TotalRows, TotalColumns, TableName, so TableName is
            // the list head when the list is handed to toRevArray. TotalColumns uses the dataset's
            // Width, not fields.Length.
            var tableFields = FSharpList<Field>.Empty;
            tableFields = AddField(action.TotalRows, fp.cja(-1604496869), Cell.NewNumber(Convert.ToDecimal(rowCount))).Invoke(tableFields);
            tableFields = AddField(action.TotalColumns, fp.cja(-1604496856), Cell.NewNumber(Convert.ToDecimal(dataset.Width))).Invoke(tableFields);
            var tableMetadata = ListExt.toRevArray(AddField(action.TableName, fp.cja(-1604500366), Cell.NewText(action.Table.Name)).Invoke(tableFields));

            IEnumerable<Field[]> columnMetadata;
            // With no columns, one placeholder array of empty fields is produced so the selected
            // column properties still appear; otherwise each column maps to its own array.
            if (fields.Length > 0)
            {
                // SeqModule.Map is lazy, so ColumnMetadata runs for a column only when the
                // sequence is enumerated downstream.
                columnMetadata = SeqModule.Map(FSharpFunc<Field, Field[]>.FromConverter(column =>
                    ColumnMetadata(context, action, needProfiling, column)), fields);
            }
            else {
                columnMetadata = EmptyColumnMetadata(action);
            }

            // AllMetadata supplies the table array first and the column arrays after it; the
            // cancellation token is passed on to appendMany.
            return action.NewFields(DatasetModule.appendMany(context.CancellationToken, AllMetadata(tableMetadata, columnMetadata)));
        }

        /// <summary>
        /// Enumerating this iterator is what drives the lazy per-column mapping built in
        /// GetMetadata.
        /// </summary>
        private static IEnumerable<Field[]> AllMetadata(Field[] tableMetadata, IEnumerable<Field[]> columnMetadata)
        {
            yield return tableMetadata;
            foreach (var columnFields in columnMetadata)
            {
                yield return columnFields;
            }
        }

        /// <summary>
        /// Builds one column's array: the column name, then profile statistics when needProfiling
        /// is set, then original name, number format, note, vocabulary size, vocabulary exactness
        /// and HasNothing.
        /// </summary>
        private static Field[] ColumnMetadata(EvaluationContext context, MetadataAction action, bool needProfiling, Field field)
        {
            var fields = AddField(action.ColumnNames, fp.cja(-1604497242), Cell.NewText(field.Name)).Invoke(FSharpList<Field>.Empty);
            if (needProfiling)
            {
                fields = AddProfileFields(context, action, field, fields);
            }
            fields = AddField(action.OriginalName, fp.cja(-1604497228), Cell.NewText(field.MetaColumn.OriginalName)).Invoke(fields);
            fields = AddField(action.NumberFormat, fp.cja(-1604497088), Cell.NewText(Formatter.GetNumberFormatString(field.MetaColumn.Format))).Invoke(fields);
            fields = AddField(action.Annotation, fp.cja(-1604497060), Cell.NewText(field.MetaColumn.Note)).Invoke(fields);
            // The symbol count is the length of the array returned by GetVocabulary.
            var symbolCount = field.Column.GetVocabulary().Length;
            fields = AddField(action.VocabularySymbolCount, fp.cja(-1604497043), Cell.NewNumber(Convert.ToDecimal(symbolCount))).Invoke(fields);
            fields = AddField(action.IsVocabularyExact, fp.cja(-1604497147), IsVocabularyExactCell(field)).Invoke(fields);
            return ListExt.toRevArray(AddField(action.HasNothing, fp.cja(-1604497128), Cell.NewBoolean(field.Column.HasNothing)).Invoke(fields));
        }

        /// <summary>
        /// Uses its own property order: the vocabulary and HasNothing entries follow the column
        /// name, and the profile statistics come after them.
        /// </summary>
        private static IEnumerable<Field[]> EmptyColumnMetadata(MetadataAction action)
        {
            var fields = FSharpList<Field>.Empty;
            fields = AddEmptyField(action.ColumnNames, fp.cja(-1604497242)).Invoke(fields);
            fields = AddEmptyField(action.VocabularySymbolCount, fp.cja(-1604497043)).Invoke(fields);
            fields = AddEmptyField(action.IsVocabularyExact, fp.cja(-1604497147)).Invoke(fields);
            fields = AddEmptyField(action.HasNothing, fp.cja(-1604497128)).Invoke(fields);
            fields = AddEmptyField(action.DistinctCount, fp.cja(-1604497101)).Invoke(fields);
            fields = AddEmptyField(action.AllUnique, fp.cja(-1604496948)).Invoke(fields);
            fields = AddEmptyField(action.EmptyCount, fp.cja(-1604496931)).Invoke(fields);
            fields = AddEmptyField(action.ErrorCount, fp.cja(-1604496917)).Invoke(fields);
            fields = AddEmptyField(action.TextCount, fp.cja(-1604496903)).Invoke(fields);
            fields = AddEmptyField(action.NumberCount, fp.cja(-1604497002)).Invoke(fields);
            fields = AddEmptyField(action.IntegerCount, fp.cja(-1604496987)).Invoke(fields);
            fields = AddEmptyField(action.NonIntegerCount, fp.cja(-1604496975)).Invoke(fields);
            fields = AddEmptyField(action.MinNumber, fp.cja(-1604496823)).Invoke(fields);
            fields = AddEmptyField(action.MaxNumber, fp.cja(-1604496794)).Invoke(fields);
            fields = AddEmptyField(action.MaxTextLength, fp.cja(-1604496777)).Invoke(fields);
            fields = AddEmptyField(action.MinTextLength, fp.cja(-1604496895)).Invoke(fields);
            fields = AddEmptyField(action.OriginalName, fp.cja(-1604497228)).Invoke(fields);
            fields = AddEmptyField(action.NumberFormat, fp.cja(-1604497088)).Invoke(fields);
            // The only yield, so this sequence always has exactly one element.
            yield return ListExt.toRevArray(AddEmptyField(action.Annotation, fp.cja(-1604497060)).Invoke(fields));
        }
    }
}
