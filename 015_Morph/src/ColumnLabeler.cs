/*
 * Names each column of a dataset after the contents of its first rows. LabelColumns checks the row
 * count, turns the action's separator into text, and maps every input field through LabelField,
 * which joins the trimmed cells of the first rows into a new name. When RenameAllColumns is false,
 * only fields whose current name appears in ColumnNames are renamed. Every field, renamed or not,
 * then passes through FieldModule.trim with the row count and the last row index.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Collections;
using Morph.Engine;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts;
using static Morph.FSContracts.Helper;

/// <summary>
/// Helper methods used by core library actions.
/// </summary>
static class ColumnLabeler
{
    /// <summary>
    /// Returns a <c>String</c> containing the separator character.
    /// </summary>
    /// <param name="ts">Which separator character to convert.</param>
    internal static string GetSeparatorText(TextSeparator ts)
    {
        // Each listed separator type is turned into text with the separator's own ToString. Any
        // other value falls through to the systemfail call.
        switch(ts.SeparatorType)
        {
            case TextSeparatorType.Comma:
            case TextSeparatorType.Semicolon:
            case TextSeparatorType.Tab:
            case TextSeparatorType.Pipe:
            case TextSeparatorType.Tilde:
            case TextSeparatorType.Space:
            case TextSeparatorType.LineBreak:
            case TextSeparatorType.Custom:
            case TextSeparatorType.NoSeparator:
                return ts.ToString();
        }

        return systemfail<string>("Unexpected case in " + nameof(GetSeparatorText));
    }

    /// <summary>
    /// Yields the cells of the first rows of a field.
    /// </summary>
    static IEnumerable<Cell> FieldCellSequence(int rows, Field field)
    {
        // Yields exactly rows cells, indexes 0 to rows-1. The caller makes sure rows does not
        // exceed the dataset length.
        for (int i = 0; i <= rows - 1; i++)
            yield return field[i];
    }

    /// <summary>
    /// Names a field with the trimmed values of its first rows.
    /// </summary>
    static Field LabelField(int rows, string separator, Field field)
    {
        // Reduce needs at least one cell, which holds because RowCount is at least 1. For example,
        // the cells " A " and "B" with separator "_" give the name "A_B".
        string label = SeqModule.Reduce<string>(
            FuncConvert.FromFunc<string, string, string>((str, str2) => str + separator + str2),
            SeqModule.Map<Cell, string>(
                FuncConvert.FromFunc((Cell cell) => cell.Content.Trim()),
                FieldCellSequence(rows, field)));

        // Only the name changes; the column and its meta column are carried over.
        return new Field(label, field.Column, field.MetaColumn);
    }

    /// <summary>
    /// Performs the "LabelColumns" action, which names columns after the values in their first rows.
    /// </summary>
    internal static Field[] LabelColumns(EvaluationContext ctxt, LabelColumnsAction act)
    {
        // FirstInput must be a MetaDataset; any other type fails the cast.
        var md = (MetaDataset)act.FirstInput;
        var inputLen = md.Dataset.Length;
        var inputs = md.Dataset.Fields;

        // Valid row counts run from 1 to 10 inclusive.
        if (act.RowCount < 1 || act.RowCount > 10)
            throw new ArgumentException("Row-count out of range [1,10]");

        int rows = act.RowCount;

        if (rows == 0)
            return inputs;
        else if (rows > inputLen)
        {
            // A row count larger than the dataset length is rejected before any field is read.
            var txt = string.Format(
                "Attempted to read from {0} metadata rows while all the input had was", rows);
            throw new Exception(txt);
        }
        else if (rows > 10)
        {
            var txt = "The Label Columns Action does not accept row-count > 10";
            throw new Exception(txt);
        }
        else
        {
            var sep = GetSeparatorText(act.Separator);
            // Cancellation is checked once, before any field is processed.
            ctxt.CancellationToken.ThrowIfCancellationRequested();

            FSharpFunc<Field, Field> lab = FuncConvert.FromFunc((Field field) => LabelField(rows, sep, field));

            // Names are compared with string.Equals, which is ordinal and case-sensitive.
            FSharpFunc<Field, Field> labifs = act.RenameAllColumns ?
                lab :
                FuncConvert.FromFunc((Field field) =>
                    SeqModule.Exists(FuncConvert.FromFunc((string n) => string.Equals(n, field.Name)), act.ColumnNames) ?
                        LabelField(rows, sep, field) : field);

            // For example, rows=2 on a 10-row input calls trim(2, 9, ...) on the field after any
            // renaming.
            var trim = FuncConvert.FromFunc((Field f) => FieldModule.trim(rows, inputLen - 1, labifs.Invoke(f)));

            return ArrayModule.Map(trim, inputs);
        }
    }
}
