/*
 * Narrows the first input's columns to those whose names appear as values in one column of a
 * lookup table. The lookup column's cells become candidate names. Blank entries are dropped and
 * duplicates removed before the names go into a set. Each input field is kept when its name is in
 * that set, and the field order of the first input is preserved. The method throws when the lookup
 * yields no names, or when no field matches.
 */
using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.DataServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;


namespace Morph.Engine
{
    internal static class SelectLookup
    {
        internal static Field[] eval(EvaluationContext context, SelectColumnsWithLookupAction action)
        {
            // columns to keep
            var keepFields = action.FirstInput.Dataset.Fields;

            var lookupDataset = action.LookupInput;
            var lookupFields = lookupDataset.Item2;
            var ignoreCase = action.IgnoreCase;
            // Turns a lookup cell into a candidate name. A cell that is not significant becomes
            // the empty string, so the length filter below discards it. With IgnoreCase the
            // content is lowercased, to match the lowercased field names in the comparison further
            // down.
            Converter<Cell, string> toName = delegate(Cell cell)
            {
                var notNullOrWhitespace = Cell.IsSignificant(cell);
                if (notNullOrWhitespace)
                {
                    if (ignoreCase)
                    {
                        return cell.Content.ToLower();
                    }

                    return cell.Content;
                }

                return string.Empty;
            };
            var lookupColumnField = DatasetModule.TrySelectField(action.LookupColumnName, lookupFields);
            // Example with IgnoreCase: the cells "Age", "age", " " and "Name" map to "age", "age",
            // "", "name". The filter and Distinct then leave {age, name}.
            var names = FieldModule.mapToArray(FSharpFunc<Cell, string>.FromConverter(toName), context.CancellationToken, lookupColumnField).Where(name => (name.Length > 0)).Distinct();
            var names_cs = new FSharpSet<string>(names);
            if (names_cs.Count == 0)
            {
                var message = string.Format("The LookupTableName '{0}' is empty.", action.LookupTableName);
                throw new Exception(message);
            }

            Field[] keepFields_cs = null;
            // The field name is lowercased only in this branch, matching how toName lowercased the
            // lookup values. A field "AGE" therefore matches the value "Age" only when case is
            // ignored.
            if (action.IgnoreCase)
            {
                Func<Field, bool> containsLowerName = delegate(Field field)
                {
                    return (names_cs.Contains(field.Name.ToLower()));
                };
                keepFields_cs = keepFields.Where(containsLowerName).ToArray();
            }
            else
            {
                Func<Field, bool> containsName = delegate(Field field)
                {
                    return (names_cs.Contains(field.Name));
                };
                keepFields_cs = keepFields.Where(containsName).ToArray();
            }

            // Matching no field is treated as an error instead of returning an empty dataset.
            if (keepFields_cs.Length == 0)
            {
                throw new Exception("No columns selected after applying select lookup criteria.");
            }

            return (keepFields_cs);
        }
    }
}
