/*
 * Replaces substrings in text cells using pairs read from two columns of a lookup table.
 * replaceUsingLookupTable reads the substring and replacement columns into parallel arrays. It
 * then runs eval on every field or only on the named ones, and each eval maps the field's cells
 * through a substitution. A lookup table with no rows is reported as a problem rather than an
 * error.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.Engine.Types;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Morph.Engine
{
    static class LookupReplace
    {
        /// <summary>
        /// length is the number of pairs to apply, taken from the lookup row count; substrings and
        /// replacements are indexed together.
        /// </summary>
        internal static Field eval(int length, CancellationToken token, string[] substrings, string[] replacements, Field field)
        {
            FSharpFunc<Cell, Cell> substitute = FSharpFunc<Cell, Cell>.FromConverter(cell =>
            {
                switch(cell.Tag)
                {
                    case Cell.Tags.Text:
                        var text = ((Cell.Text)cell).Item;
                        // Non-text cells and empty text are returned unchanged.
                        if( text.Length > 0 )
                        {
                            text = ((Cell.Text)cell).Item;
                            string text2 = text;
                            // Pairs are applied in table order, each on the previous output, so
                            // earlier results can feed later pairs: with a→b then b→c, "a" becomes
                            // "c".
                            for( int j = 0, loopTo = length - 1; j <= loopTo; j++ )
                            {
                                token.ThrowIfCancellationRequested();
                                text2 = text2.Replace(substrings[j], replacements[j]);
                            }
                            return Cell.NewText(text2);
                        }
                        break;
                }
                return cell;
            });
            return FieldModule.map(token, true, substitute, field);
        }

        internal static ActionResult replaceUsingLookupTable(EvaluationContext context, LookupReplaceAction action)
        {
            int num;
            Field[] fieldsToUpdate, tmp3;
            Field[] field = action.Properties.Item2;
            var lookupProperties = action.Properties2;
            int lookupRowCount = lookupProperties.Item3;
            Field[] lookupFields = lookupProperties.Item2;
            var problems = new List<string>();
            var token = context.CancellationToken;
            // With no rows a problem is recorded but processing continues; eval's loop then runs
            // zero times and cells come back unchanged.
            if( lookupRowCount == 0 )
                problems.Add("There is no lookup table attached to this action");
            var trySelectField = DatasetModule.TrySelectField(action.SubstringsColumnName, lookupFields);
            // The row index is used only to report an empty substring, 1-based, so index 2 is
            // reported as row 3. Empty substrings are rejected because String.Replace throws on an
            // empty search string.
            string[] substrings = FieldModule.mapToArrayI(FSharpFunc<int, FSharpFunc<Cell, string>>.FromConverter(i =>
                FSharpFunc<Cell, string>.FromConverter(x =>
                {
                    token.ThrowIfCancellationRequested();
                    string text = x.Content;
                    switch(text.Length)
                    {
                        case 0:
                            string obj2 = string.Format("This lookup table has empty values in the SUBSTRINGS column of row {0}", i + 1);
                            throw new Exception(obj2);
                    }
                    return text;
                })), trySelectField);
            // Replacements may be empty, which deletes each matched substring.
            string[] replacements = FieldModule.mapToArray(
                FSharpFunc<Cell, string>.FromConverter(trySelectField2 => trySelectField2.Content), 
                token, DatasetModule.TrySelectField(action.ReplaceColumnName, lookupFields));
            // Every input field is processed, and the result holds all of them in their original
            // order.
            if( action.ReplaceInAllColumns )
            {
                if( field == null )
                    throw new ArgumentNullException("fields");
                tmp3 = new Field[field.Length];
                for( num = 0; num < tmp3.Length; num++ )
                    tmp3[num] = LookupReplace.eval(lookupRowCount, token, substrings, replacements, field[num]);
                fieldsToUpdate = tmp3;
            }
            else
            {
                // Otherwise at least one column name is required. The selected fields are
                // processed and then passed with the original fields to
                // DatasetModule.ReplaceFieldsIn to form the result.
                if( action.ColumnNames.Count == 0 )
                    throw new Exception("You must specify the columns you want to lookup on");
                var strs = action.ColumnNames;
                var source = DatasetModule.TrySelectFields(strs, field);
                if( source == null )
                    throw new ArgumentNullException("fields");
                tmp3 = new Field[source.Length];
                for( num = 0; num < tmp3.Length; num++ )
                    tmp3[num] = LookupReplace.eval(lookupRowCount, token, substrings, replacements, source[num]);
                fieldsToUpdate = tmp3;
                fieldsToUpdate = DatasetModule.ReplaceFieldsIn(field, fieldsToUpdate);
            }
            return new ActionResult(fieldsToUpdate, problems.ToArray(), new Warning[0], null);
        }
    }
}
