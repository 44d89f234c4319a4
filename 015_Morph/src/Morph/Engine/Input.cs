/*
 * Builds an input step's output fields by recreating each field of the current dataset through the
 * action, keeping name, column, note, width and format. Run calls setLineage once per field, in
 * order, so output positions match the dataset's.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// Micro-kernel "Input"
    /// This implements the F\# kernel for the Input operation in the core engine. 
    /// </summary>
    public static class Input
    {
        public static Morph.FSContracts.Field setLineage(CSContracts.Actions.ActionBase action, Field field)
        {
            var fld = action.NewField(field.Name, field.Column, field.MetaColumn.Note, field.MetaColumn.Width, null);
            // NewField is not given the format, so it is copied onto the new field's metadata
            // afterwards.
            fld.MetaColumn.Format = field.MetaColumn.Format;
            return fld;
        }
        public static Morph.FSContracts.Field[] Run(EvaluationContext context, CSContracts.Actions.InputAction action)
        {
            var ds = context.current.dataset;
            if (ds == null)
            {
                // No current dataset gives an empty field list rather than an error.
                return new Field[0];
            }
            var flds = ds.Value.Fields;
            if (flds != null)
            {
                var dsfld = new Field[flds.Length];
                for (var i = 0; i < dsfld.Length; i = i + 1)
                {
                    dsfld[i] = setLineage(action, flds[i]);
                };
                return dsfld;
            }
            else
            {
                // A dataset whose field array is null is rejected.
                throw new System.ArgumentNullException(Strings.input_op_null_records.str());
            }
        }
    }
}
