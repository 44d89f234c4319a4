/*
 * Keeps the columns of one dataset whose names appear as values in a lookup column of a second
 * dataset, optionally ignoring case. It throws when the lookup column gives no usable values or
 * when no column matches.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

internal static class LookupFieldSelector
{
    internal static Field[] SelectLookupFields(EvaluationContext context, SelectColumnsWithLookupAction action)
    {
        Field[] fields = action.Properties.Item2;
        Field[] lookupFields = action.Properties2.Item2;

        // Cells that are not significant become empty strings, which the length filter below
        // drops.
        string[] cellValues = FieldModule.mapToArray<string>(
            FSharpFunc<Cell, string>.FromConverter(cell =>
            {
                if (Cell.IsSignificant(cell))
                {
                    return action.IgnoreCase ? cell.Content.ToLower() : cell.Content;
                }
                return string.Empty;
            }),
            context.CancellationToken,
            DatasetModule.TrySelectField(action.LookupColumnName, lookupFields));

        // For example, cells "A", "a" and "" with IgnoreCase set give the set {"a"}.
        FSharpSet<string> lookupValues = new FSharpSet<string>(cellValues.Where(value => value.Length > 0).Distinct());

        if (lookupValues.Count == 0)
        {
            string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
                new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667739954)))
                .Invoke(action.LookupTableName);
            throw new Exception(message);
        }

        // The result keeps the order of the original fields, not the order of the lookup values.
        Field[] selected = action.IgnoreCase
            ? fields.Where(field => lookupValues.Contains(field.Name.ToLower())).ToArray()
            : fields.Where(field => lookupValues.Contains(field.Name)).ToArray();

        if (selected.Length == 0)
        {
            throw new Exception(StringLookup.LookupString(-1667716581));
        }
        return selected;
    }
}
