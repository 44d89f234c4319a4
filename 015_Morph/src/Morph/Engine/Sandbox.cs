/*
 * Produces the output fields of a sandbox action whose parent must be a Table. A missing dataset
 * is treated as empty, and the table is marked skipped when the dataset has no columns. Each field
 * is re-created through the action so its lineage points at this action, keeping name, column,
 * note, width and format.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.DataServices;
using System;

namespace Morph.Engine
{
    public static class Sandbox
    {
        public static Field setLineage(SandboxAction action, Field field)
        {
            // NewField takes no format, so it is copied afterward; without that step the new field
            // would lose the source field's display format.
            var f = action.NewField(field.Name, field.Column, field.MetaColumn.Note, field.MetaColumn.Width);
            f.MetaColumn.Format = field.MetaColumn.Format;
            return f;
        }

        public static Field[] Run<TActionResult>(TActionResult _arg1, SandboxAction action)
        {
            // A null dataset becomes the empty dataset, whose width of zero then marks the table
            // as skipped.
            var dataset = object.ReferenceEquals(action.Dataset, null) ? DatasetModule.empty : action.Dataset;

            Table table = action.Parent as Table;
            if (table != null)
            {
                table.IsSkipped = dataset.Width == 0;
                // because sandbox may re-use previously defined output fields, ensure field lineage is valid in meta-data
                Field[] fields = dataset.Fields;
                if (fields == null)
                {
                    throw new ArgumentNullException("dataset.Fields");
                }
                else
                {
                    var result = new Field[fields.Length];
                    // Order is kept: three source fields give three new fields at the same
                    // indexes.
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = setLineage(action, fields[i]);
                    }
                    return result;
                }
            }
            else
            {
                // Any parent that is not a Table, including null, ends in systemfail with this
                // message.
                return Helper.systemfail<Field[]>("expected table");
            }
        }
    }
}
