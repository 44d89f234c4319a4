/*
 * Turns each parameter of the evaluation model into a table field that shows the parameter's
 * computed result. CreateFields maps the parameters through a ParameterToField instance, which
 * holds the ParameterTableAction and creates every field through that action's NewField. A
 * parameter without a result throws, which aborts the whole array. A parameter's non-empty label
 * and note, each given a prefix, become the field's description. IdentityChooser filters out the
 * missing parts.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class ParameterTable
    {
        /// <summary>
        /// Returns one field per parameter, in the order the model's parameter collection
        /// enumerates them.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal static Field[] CreateFields(EvaluationContext context, ParameterTableAction action)
        {
            FSharpFunc<ParameterBase, Field> toField = new ParameterTable.ParameterToField(action);
            ParameterCollection parameters = context.Model.Parameters;
            // The mapping is lazy, so no parameter is converted, and no exception for a missing
            // result is thrown, until ToArray enumerates it.
            IEnumerable<Field> fields = SeqModule.Map<ParameterBase, Field>(toField, parameters);
            return SeqModule.ToArray<Field>(fields);
        }

        [Serializable]
        internal sealed class IdentityChooser : FSharpFunc<FSharpOption<string>, FSharpOption<string>>
        {
            [DebuggerNonUserCode]
            internal IdentityChooser()
            {
            }

            /// <summary>
            /// Returns the option unchanged, so Choose keeps only the Some values.
            /// </summary>
            public override FSharpOption<string> Invoke(FSharpOption<string> value)
            {
                return value;
            }

            /// <summary>
            /// Has no state, so one shared instance is reused for every parameter.
            /// </summary>
            internal static readonly ParameterTable.IdentityChooser Instance = new ParameterTable.IdentityChooser();
        }

        [Serializable]
        internal sealed class ParameterToField : FSharpFunc<ParameterBase, Field>
        {
            [DebuggerNonUserCode]
            internal ParameterToField(ParameterTableAction action)
            {
                this.action = action;
            }

            public override Field Invoke(ParameterBase parameter)
            {
                FSharpOption<Cell> result = parameter.Result;
                // A None option is null here, meaning the parameter has no evaluated result.
                if (result == null)
                {
                    string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(fp.cja(-1604481920))).Invoke(parameter.Name);
                    throw new Exception(message);
                }

                ConstantColumn column = new ConstantColumn(1, result.Value);

                // A null or empty label contributes nothing, not just a bare prefix.
                FSharpOption<string> label = string.IsNullOrEmpty(parameter.Label)
                    ? null
                    : FSharpOption<string>.Some(fp.cja(-1604472280) + parameter.Label);
                FSharpOption<string> note = string.IsNullOrEmpty(parameter.Note)
                    ? null
                    : FSharpOption<string>.Some(fp.cja(-1604472262) + parameter.Note);

                FSharpList<string> descriptionParts = ListModule.Choose<FSharpOption<string>, string>(
                    ParameterTable.IdentityChooser.Instance,
                    FSharpList<FSharpOption<string>>.Cons(label, FSharpList<FSharpOption<string>>.Cons(note, FSharpList<FSharpOption<string>>.Empty)));

                // TailOrNull is null only on the empty list, so a parameter with neither label nor
                // note gets a null description.
                if (descriptionParts.TailOrNull == null)
                {
                    return this.action.NewField(parameter.Name, column, null, default(int?), default(ColumnFormat?));
                }

                // With only one part, Join returns that part without a separator. For example, a
                // label with an empty note gives just the prefixed label.
                string description = string.Join(fp.cja(-1604477765), descriptionParts);
                return this.action.NewField(parameter.Name, column, description, default(int?), default(ColumnFormat?));
            }

            /// <summary>
            /// Holds the action whose NewField creates every field.
            /// </summary>
            public ParameterTableAction action;
        }
    }
}
