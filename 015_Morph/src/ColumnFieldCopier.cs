/*
 * Builds copies of the default dataset's fields through an input action, so each copy keeps the
 * source's name, column, note, width and format but is created by that action. CopyInputFields
 * walks the fields in order, and CopyField copies one of them.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;

internal static class ColumnFieldCopier
{
    internal static Field CopyField(ActionBase defaultAction, Field dataField)
    {
        Field newField = defaultAction.NewField(dataField.Name, dataField.Column,
                                                dataField.MetaColumn.Note,
                                                new int?(dataField.MetaColumn.Width), null);
        // Format is not among NewField's arguments, so it is set on the new field's meta column
        // after the field is created.
        newField.MetaColumn.Format = dataField.MetaColumn.Format;
        return newField;
    }

    internal static Field[] CopyInputFields(EvaluationContext context, InputAction defaultAction)
    {
        FSharpOption<Dataset> dataset = context.DefaultDataset.Dataset;
        // An F# None option is null here, so a context with no default dataset yields an empty
        // array rather than an error.
        if (dataset == null)
        {
            return Array.Empty<Field>();
        }
        Field[] fields = dataset.Value.Fields;
        if (fields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        var newFields = new Field[fields.Length];
        for (int i = 0; i < newFields.Length; i++)
        {
            newFields[i] = CopyField(defaultAction, fields[i]);
        }
        return newFields;
    }
}
