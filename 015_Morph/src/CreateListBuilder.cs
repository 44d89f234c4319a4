/*
 * Creates one or two list columns from an action's items and appends them to the input properties.
 * The item values fill the first column, and in two-column mode the second values fill another.
 * Each name is sanitized against the names already in use before NewField builds the field. The
 * result goes to FieldPadding together with a copier for the input fields.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;

internal static class CreateListBuilder
{
    /// <summary>
    /// Builds one value column, or a value column plus a second column when the mode is
    /// TwoColumns, and appends them to copies of the input fields.
    /// </summary>
    internal static Field[] CreateList(EvaluationContext context, CreateListAction action)
    {
        Field[] props = action.Properties.Item2;
        CreateListItemCollection xl = action.Values;
        CancellationToken ct = context.CancellationToken;
        // The count is checked before any cell is built, so 1000 items pass and 1001 throw, with
        // the limit formatted into the message.
        if (xl.Count > 1000)
        {
            string e = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(
                new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>(StringLookup.LookupString(-1667695956)))
                .Invoke(1000);
            throw new Exception(e);
        }

        var cbf = new ColumnBuilder(xl.Count);
        foreach (CreateListItem x2 in xl)
        {
            // Cancellation is checked once per item, so a long list can be stopped between cells.
            ct.ThrowIfCancellationRequested();
            cbf.Add(Cell.New(x2.Value));
        }

        if (props == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        string[] propNames = new string[props.Length];
        for (int i = 0; i < propNames.Length; i++)
        {
            propNames[i] = props[i].Name;
        }
        string colname = MorphUtil.SanitizeColumnName(action.ColumnName, propNames);
        Field f1 = action.NewField(colname, cbf.ToColumn(), null, null, null);

        Field[] newfields;
        switch (action.Mode)
        {
            case CreateListMode.OneColumn:
                newfields = new[] { f1 };
                break;
            case CreateListMode.TwoColumns:
                string[] labels = propNames.Concat(new[] { colname }).ToArray();
                // The second name is checked against the input names plus the first column's name,
                // so it cannot match an input field or the first new column.
                string colname2 = MorphUtil.SanitizeColumnName(action.ColumnName2, labels);
                var cbf2 = new ColumnBuilder(xl.Count);
                foreach (CreateListItem x2 in xl)
                {
                    ct.ThrowIfCancellationRequested();
                    cbf2.Add(Cell.New(x2.Value2));
                }
                newfields = new[] { f1, action.NewField(colname2, cbf2.ToColumn(), null, null, null) };
                break;
            default:
                throw new Exception(StringLookup.LookupString(-1667696112));
        }

        return FieldPadding.AppendFieldsParallel(props, newfields, FSharpFunc<Field[], Field[]>.FromConverter(CopyFields), ct);
    }

    /// <summary>
    /// Returns a new array holding the same Field references, because Array.Clone copies the array
    /// and not the fields themselves.
    /// </summary>
    private static Field[] CopyFields(Field[] fields)
    {
        if (fields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        return (Field[])fields.Clone();
    }
}
