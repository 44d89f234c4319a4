/*
 * Translates aggregate and text-concatenation actions into column specifications for
 * AggregateService.Execute, then wraps its output fields in an ActionResult. RunAggregate sends
 * each configured column through ToAggregateColumns and ToAggregateColumn to pick an
 * AggregationMode. RunConcatenateText builds Concatenate modes directly, using
 * ConcatenationSeparator. Both read the dataset from the action's first input. Both pass
 * NewFieldFormatter, so each output field is rebuilt by FormattedField through the action's
 * NewField, using whatever format Execute supplies.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ActionResult = Morph.Engine.Types.ActionResult;
using AggregateService = Morph.DataServices.Aggregate;
using Aggregation = Morph.CSContracts.Aggregation;
using AggregationMode = Morph.FSContracts.AggregationTypes.AggregationMode;
using ColumnFormat = Morph.FSContracts.ColumnFormat;
using Dataset = Morph.FSContracts.Dataset;
using Field = Morph.FSContracts.Field;
using MetaDataset = Morph.CSContracts.MetaDataset;
using SeparatorType = Morph.CSContracts.TextSeparatorType;
using Warning = Morph.CSContracts.Errors.Warning;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class Aggregate
    {
        internal static AggregateService.AggregateColumn[] ToAggregateColumns(AggregateColumnCollection columns)
        {
            // Keeps the collection's order and produces one AggregateService column per input
            // column, so an empty collection gives an empty array.
            return columns.Select(column => ToAggregateColumn(column)).ToArray();
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
        internal static Field[] AggregateFields(Dataset dataset, AggregateColumnCollection columns, IEnumerable<string> groupColumns, CancellationToken token, FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>> newField)
        {
            AggregateService.AggregateColumn[] aggregateColumns = ToAggregateColumns(columns);
            // Execute returns a tuple. Only its second item, the output fields, is kept; the first
            // item is dropped here.
            return AggregateService.Execute(dataset, aggregateColumns, groupColumns, token, newField).Item2;
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static Field FormattedField(ActionBase action, ColumnFormat format, Field field)
        {
            // Only the name and column are read from the incoming field. The third and fourth
            // NewField arguments are null and an empty int?, and the given format is passed
            // instead of anything taken from the field.
            return action.NewField(field.Name, field.Column, null, default(int?), format);
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static ActionResult RunAggregate(EvaluationContext context, AggregateAction action)
        {
            // The first input must be a MetaDataset; any other input type makes this cast throw
            // InvalidCastException.
            Dataset dataset = ((MetaDataset)action.FirstInput).Dataset;
            Field[] fields = AggregateFields(dataset, action.AggregateColumns, action.GroupColumns, context.CancellationToken, NewFieldFormatter(action));
            // The result carries the computed fields, an empty string array, an empty Warning
            // array and a null last argument.
            return new ActionResult(fields, new string[0], new Warning[0], null);
        }

        internal static FSharpOption<string> ConcatenationSeparator(ConcatenateTextColumn column)
        {
            TextSeparator separator = column.Separator;
            // NoSeparator maps to null, which F# treats as None. Custom passes the user's
            // CustomSeparator text. Every other type passes string.Empty as the custom text
            // alongside its separator type.
            switch (separator.SeparatorType)
            {
                case SeparatorType.Custom:
                    return FSharpOption<string>.Some(TextSeparator.TextSeparatorToString(separator.SeparatorType, separator.CustomSeparator));
                case SeparatorType.NoSeparator:
                    return null;
                default:
                    return FSharpOption<string>.Some(TextSeparator.TextSeparatorToString(separator.SeparatorType, string.Empty));
            }
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static ActionResult RunConcatenateText(EvaluationContext context, ConcatenateTextAction action)
        {
            // Text joining reuses the general aggregate path, with each column mapped straight to
            // a Concatenate mode that carries its separator, distinct flag and empty-values flag.
            AggregateService.AggregateColumn[] columns = action.ConcatenateRowsSettings.Columns
                .Select(column => new AggregateService.AggregateColumn(column.ColumnName, AggregationMode.NewConcatenate(ConcatenationSeparator(column), column.IsDistinct, column.IgnoreEmptyValues)))
                .ToArray();
            Dataset dataset = ((MetaDataset)action.FirstInput).Dataset;
            // As in RunAggregate, only the second item of Execute's tuple is returned, with empty
            // messages and warnings.
            return new ActionResult(AggregateService.Execute(dataset, columns, action.ConcatenateRowsSettings.GroupColumns, context.CancellationToken, NewFieldFormatter(action)).Item2, new string[0], new Warning[0], null);
        }

        private static FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>> NewFieldFormatter(ActionBase action)
        {
            // Builds a curried F# function. Given a format, it returns a function that takes a
            // field and calls FormattedField with the captured action. A partially applied format
            // can therefore be reused across many fields.
            return FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>>.FromConverter(
                format => FSharpFunc<Field, Field>.FromConverter(field => FormattedField(action, format, field)));
        }

        private static AggregateService.AggregateColumn ToAggregateColumn(AggregateColumn column)
        {
            AggregationMode mode;
            // Count and CountDistinct share the NewCount case and differ only by its flag: false
            // for Count and true for CountDistinct.
            switch (column.Aggregation)
            {
                case Aggregation.Sum:
                    mode = AggregationMode.Sum;
                    break;
                case Aggregation.Count:
                    mode = AggregationMode.NewCount(false);
                    break;
                case Aggregation.CountDistinct:
                    mode = AggregationMode.NewCount(true);
                    break;
                case Aggregation.Average:
                    mode = AggregationMode.Average;
                    break;
                case Aggregation.Min:
                    mode = AggregationMode.Min;
                    break;
                case Aggregation.Max:
                    mode = AggregationMode.Max;
                    break;
                case Aggregation.Any:
                    mode = AggregationMode.Any;
                    break;
                case Aggregation.Concatenate:
                    FSharpOption<string> separator;
                    // Unlike ConcatenationSeparator, the Custom case here reads no custom text;
                    // its value comes from Helper.systemfail. NoSeparator becomes null (None), and
                    // other types become Some of the converted text, with string.Empty as the
                    // custom part.
                    switch (column.Separator)
                    {
                        case SeparatorType.Custom:
                            separator = Morph.FSContracts.Helper.systemfail<FSharpOption<string>>(fp.cja(-1604462929));
                            break;
                        case SeparatorType.NoSeparator:
                            separator = null;
                            break;
                        default:
                            separator = FSharpOption<string>.Some(TextSeparator.TextSeparatorToString(column.Separator, string.Empty));
                            break;
                    }
                    // This Concatenate case is built from the separator and the distinct flag
                    // only.
                    mode = AggregationMode.NewConcatenate(separator, column.IsDistinct);
                    break;
                default:
                    // Any Aggregation value not listed above also takes its value from
                    // Helper.systemfail instead of getting a mode.
                    mode = Morph.FSContracts.Helper.systemfail<AggregationMode>(fp.cja(-1604462963));
                    break;
            }
            return new AggregateService.AggregateColumn(column.ColumnName, mode);
        }
    }
}
