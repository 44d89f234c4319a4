/*
 * Builds new copies of a sandbox action's dataset fields using the action's own field factory.
 * CopyFields uses the action's dataset, or the empty dataset when that is null. It marks the
 * action's table as skipped when that dataset has zero width, then copies each field in order
 * through CopyField.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;

internal static class FieldCopier
{
    internal static Field CopyField(SandboxAction action, Field source)
    {
        Field copy;
        ColumnFormat? format = default;
        // The field is created with no format. The source's format is then assigned to the copy's
        // meta column, so the copy ends up with the same format as the source.
        copy = action.NewField(source.Name, source.Column, source.MetaColumn.Note, source.MetaColumn.Width, format);
        copy.MetaColumn.Format = source.MetaColumn.Format;
        return copy;
    }

    internal static Field[] CopyFields<T>(T context, SandboxAction action)
    {
        Dataset selected;
        if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Dataset>(action.Dataset, null))
        {
            selected = DatasetModule.empty;
        }
        else
        {
            selected = action.Dataset;
        }
        Dataset dataset = selected;
        action.Table.IsSkipped = dataset.Width == 0;
        Field[] sourceFields = dataset.Fields;
        if (sourceFields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }
        else
        {
            Field[] copies = new Field[sourceFields.Length];
            int index = 0;
            for (; index < copies.Length; index = index + 1)
            {
                copies[index] = FieldCopier.CopyField(action, sourceFields[index]);
            }
            return copies;
        }
    }
}
