/*
 * Moves columns of a dataset by an ordered list of position rules taken from the action.
 * ReorderColumns reads the current fields and rules. ApplyPositionRules passes the field array
 * through the rules one at a time. ApplyPositionRule takes the named column out and places it
 * rightmost, leftmost or after another column, using InsertFieldAt for the last case.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;

internal static class ColumnReorder
{
    /// <summary>
    /// Returns fields[0..p], then field, then fields[p+1..], so the new field lands just after
    /// index p; for [A,B,C] and p = 1 the result is [A,B,X,C], and for p = 2 it is [A,B,C,X]. The
    /// index must be Some, since its Value is read directly.
    /// </summary>
    internal static Field[] InsertFieldAt(Field field, Field[] fields, FSharpOption<int> index, Unit unit)
    {
        int position = index.Value;

        int tailStart = Math.Max(position + 1, 0);
        var tail = new Field[Math.Max(fields.Length - tailStart, 0)];
        for (int i = 0; i < tail.Length; i++)
        {
            tail[i] = fields[tailStart + i];
        }
        Field[] fieldAndTail = ArrayModule.Append(new[] { field }, tail);

        int headEnd = Math.Min(position, fields.Length - 1);
        var head = new Field[Math.Max(headEnd + 1, 0)];
        for (int i = 0; i < head.Length; i++)
        {
            head[i] = fields[i];
        }

        return ArrayModule.Append(head, fieldAndTail);
    }

    internal static Field[] ApplyPositionRule(ReorderColumnsAction action, Field[] fields, ColumnPositionRule rule)
    {
        Field field = action.InvolvedField(DatasetModule.TrySelectField(rule.ColumnName, fields));
        // Drops every field with the rule's column name, so the moved column appears once and
        // AfterColumn indices count positions in the array without it.
        Field[] others = ArrayModule.Filter(
            FSharpFunc<Field, bool>.FromConverter(f => !string.Equals(f.Name, rule.ColumnName)),
            fields);

        switch (rule.Position)
        {
            case ColumnPosition.Rightmost:
                return DatasetModule.AppendField(field, others);
            case ColumnPosition.Leftmost:
                return DatasetModule.AppendFields(others, new[] { field });
            case ColumnPosition.AfterColumn:
                // If the anchor column is not found, including when it names the moved column
                // itself (already filtered out), an error is raised whose message carries the
                // anchor name.
                FSharpOption<int> index = ArrayModule.TryFindIndex(
                    FSharpFunc<Field, bool>.FromConverter(f => string.Equals(f.Name, rule.AfterColumnName)),
                    others);
                if (index == null)
                {
                    string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
                        new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(
                            StringLookup.LookupString(-1667707413)))
                        .Invoke(rule.AfterColumnName);
                    throw new Exception(message);
                }
                return InsertFieldAt(field, others, index, null);
            default:
                throw new Exception(StringLookup.LookupString(-1667707611));
        }
    }

    internal static Field[] ApplyPositionRules(ReorderColumnsAction action, Field[] fields, FSharpList<ColumnPositionRule> rules)
    {
        // Rules run in list order, each on the previous result, so a later rule can move a column
        // that an earlier rule placed; an empty list returns the fields unchanged.
        foreach (ColumnPositionRule rule in rules)
        {
            fields = ApplyPositionRule(action, fields, rule);
        }
        return fields;
    }

    internal static Field[] ReorderColumns(ReorderColumnsAction action)
    {
        Field[] fields = action.Properties.Item2;
        FSharpList<ColumnPositionRule> rules = SeqModule.ToList<ColumnPositionRule>(action.PositionRules);
        return ApplyPositionRules(action, fields, rules);
    }
}
