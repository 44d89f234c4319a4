/*
 * Produces a renamed copy of a dataset's field array. Each field whose name matches the old name
 * of a replacement pair is rebuilt by the action under the new name, keeping its column and meta
 * column. Every other field passes through unchanged. Pairs come either from a rename action's
 * name list or from two named columns of a lookup dataset, and both paths use the same per-field
 * substitution.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using Microsoft.FSharp.Collections;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    static class Rename
    {
        /// <summary>
        /// Uses the first pair whose old name equals the field's name exactly (ordinal,
        /// case-sensitive). An F# None arrives as null, so when nothing matches the original field
        /// object is returned.
        /// </summary>
        internal static Field subColumnName(IEnumerable<Tuple<string,string>> replacementPairs, ActionBase action, Field field) {
            FSharpOption<Tuple<string, string>> opt = SeqModule.TryFind<Tuple<string,string>>(FSharpFunc<Tuple<string,string>, bool>.FromConverter(field1 => String.Equals(field1.Item1, field.Name)), replacementPairs);
            if (opt == null) {
                return field;
            } else {
                return action.InvolvedField(opt.Value.Item2, field.Column, field.MetaColumn);
            }
        }

        internal static Field[] renameColumns(RenameColumnsAction a)
        {
            var fields = a.Properties.Item2;
            // Select is lazy, so the pair sequence is re-enumerated from a.Names once for each
            // field.
            var replacementPairs = (a.Names).Select(pair => new Tuple<string, string>(pair.Name1, pair.Name2));
            if (null == fields) throw new ArgumentNullException("fields");
            var results = new Field[fields.Length];
            for (var i = 0; i < results.Length; ++i)
            {
                results[i] = subColumnName(replacementPairs,a, fields[i]);
            }
            return results;
        }

        internal static Field[] renameColumns(LookupRenameAction a)
        {
            var fields = a.Properties.Item2;
            var lookupDs = a.Properties2;
            var length2 = lookupDs.Item3;
            var names2 = lookupDs.Item2;
            // An empty lookup returns the input array itself, before the null check further down
            // runs.
            if (length2 == 0) return fields; // nothing to replace

            // Both columns are read at the same row index i. Rows with an empty old name are
            // filtered out before de-duplication, so rows ('a','x'), ('','y'), ('a','z') yield
            // only a→x.
            var oldNames = DatasetModule.TrySelectField(a.OldColumnName, names2);
            var newNames = DatasetModule.TrySelectField(a.NewColumnName, names2);
            // so if there are duplicate old names, the first one will be the only replacement, as if a "bisect lookup" function was used
            var replacementPairs =
            SeqModule.DistinctBy(
            FSharpFunc<Tuple<string,string>, string>.FromConverter(t => t.Item1),
            SeqModule.ToList(
            from i in Enumerable.Range(0, length2)
            select new Tuple<string,string>(oldNames[i].Content, newNames[i].Content))
            .Where(t => t.Item1.Length > 0));
           
            if (null == fields) throw new ArgumentNullException("fields");
            var results = new Field[fields.Length];
            for (var i = 0; i < results.Length; ++i)
            {
                results[i] = subColumnName(replacementPairs,a, fields[i]);
            }
            return results;
        }
    }
}
