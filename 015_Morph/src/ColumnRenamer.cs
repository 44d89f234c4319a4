/*
 * Builds renamed field arrays for the rename and prefix/suffix actions. Both methods form a lazy
 * sequence of (old name, new name) pairs and pass every field through MapFieldName. MapFieldName
 * rebuilds a field under its new name, keeping its column and meta column, or returns it unchanged
 * when no pair names it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;

internal static class ColumnRenamer
{
    internal static Field MapFieldName(IEnumerable<Tuple<string, string>> namePairs, ActionBase action, Field field)
    {
        // The comparison is ordinal and case-sensitive, and the first matching pair wins, so any
        // later pair with the same old name is ignored.
        Tuple<string, string> match = namePairs.FirstOrDefault(pair => string.Equals(pair.Item1, field.Name));
        if (match == null)
        {
            return field;
        }
        return action.InvolvedField(match.Item2, field.Column, field.MetaColumn);
    }

    internal static Field[] RenameColumns(RenameColumnsAction action)
    {
        Field[] fields = action.Properties.Item2;
        // The pairs are not materialized, so the Select runs again for each field that
        // MapFieldName looks up.
        IEnumerable<Tuple<string, string>> namePairs = action.Names.Select(pair => new Tuple<string, string>(pair.Name1, pair.Name2));
        if (fields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        Field[] result = new Field[fields.Length];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = MapFieldName(namePairs, action, fields[i]);
        }
        return result;
    }

    internal static Field[] ModifyColumnNames(ModifyColumnNamesAction action)
    {
        Field[] fields = action.Properties.Item2;
        // The excluded names only apply when Mode is not its default value; in the default mode
        // every field is renamed.
        FSharpSet<string> excludedNames = new FSharpSet<string>(action.ExcludedColumnNames.Cast<string>());
        // collect old vs new names to feed them to MapFieldName()
        IEnumerable<Tuple<string, string>> namePairs = fields.Select(field =>
        {
            string name = field.Name;
            if (action.Mode != default(ModifyColumnNamesMode) && excludedNames.Contains(name))
            {
                // An excluded field maps to its own name, so MapFieldName still rebuilds it
                // through InvolvedField.
                return new Tuple<string, string>(name, name);
            }
            // For example, prefix "x_", suffix "_y" and both flags set turn "Age" into "x_Age_y";
            // with both flags off the name stays "Age".
            string prefixed = action.AddPrefix ? action.Prefix.GetTextValue(action) + name : name;
            string newName = action.AddSuffix ? prefixed + action.Suffix.GetTextValue(action) : prefixed;
            return new Tuple<string, string>(name, newName);
        });
        if (fields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        Field[] result = new Field[fields.Length];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = MapFieldName(namePairs, action, fields[i]);
        }
        return result;
    }
}
