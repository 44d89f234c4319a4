/// <summary>
/// Builds a parameter table's fields from the evaluation context's model parameters. BuildFields
/// maps each parameter through ParameterToField, which holds the action and asks it to create each
/// field. A parameter must already carry a result value; that value becomes a constant column. Its
/// label and note, each prefixed with a looked-up string when present, are joined into the field's
/// note, with IdentityOption used to drop the absent parts.
/// </summary>
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class MakeListParameters
{
    /// <summary>
    /// Marks two curried argument groups of one argument each, context then action.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
    {
        1,
        1
    })]
    internal static global::Morph.FSContracts.Field[] BuildFields(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ParameterTableAction action)
    {
        // The closure captures the action so every field is created by the same action.
        global::MakeListParameters.ParameterToField toField = new global::MakeListParameters.ParameterToField(action);
        global::Morph.CSContracts.Parameters.ParameterCollection parameters = context.Model.Parameters;
        // Seq.map is lazy; ToArray forces it, so a parameter lacking a result throws here and no
        // array is returned. An empty parameter collection yields an empty array. Output order
        // follows enumeration order.
        return global::Microsoft.FSharp.Collections.SeqModule.ToArray<global::Morph.FSContracts.Field>(global::Microsoft.FSharp.Collections.SeqModule.Map<global::Morph.CSContracts.Parameters.ParameterBase, global::Morph.FSContracts.Field>(toField, parameters));
    }

    [global::System.Serializable]
    internal sealed class ParameterToField : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.Parameters.ParameterBase, global::Morph.FSContracts.Field>
    {
        public global::Morph.CSContracts.Actions.ParameterTableAction action;

        [global::System.Diagnostics.DebuggerNonUserCode]
        internal ParameterToField(global::Morph.CSContracts.Actions.ParameterTableAction action)
        {
            this.action = action;
        }

        public override global::Morph.FSContracts.Field Invoke(global::Morph.CSContracts.Parameters.ParameterBase parameter)
        {
            // Size and format are never set here, so every field is created without them.
            int? sizeOpt = null;
            global::Morph.FSContracts.ColumnFormat? formatOpt = null;
            global::Microsoft.FSharp.Core.FSharpOption<global::Morph.FSContracts.Cell> result = parameter.Result;
            // An F# None option is null at runtime, so a missing result is detected here and
            // reported with a message formatted from the parameter name.
            if (result == null)
            {
                string message = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<global::Microsoft.FSharp.Core.FSharpFunc<string, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<string, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>(global::StringLookup.LookupString(-1667722336))).Invoke(parameter.Name);
                throw new global::System.Exception(message);
            }
            global::Morph.FSContracts.ConstantColumn labeledColumn = new global::Morph.FSContracts.ConstantColumn(1, result.Value);
            global::MakeListParameters.IdentityOption mapping = global::MakeListParameters.IdentityOption.Instance;
            string label = parameter.Label;
            global::Microsoft.FSharp.Core.FSharpOption<string> fsharpOption;
            // Null and empty labels are treated alike and contribute nothing to the note.
            if (label != null && label.Length != 0)
            {
                fsharpOption = global::Microsoft.FSharp.Core.FSharpOption<string>.Some(global::StringLookup.LookupString(-1667717574) + parameter.Label);
            }
            else
            {
                fsharpOption = null;
            }
            string note = parameter.Note;
            global::Microsoft.FSharp.Core.FSharpOption<string> fsharpOption2;
            // Same rule for the note: only a non-empty note is prefixed and kept.
            if (note != null && note.Length != 0)
            {
                fsharpOption2 = global::Microsoft.FSharp.Core.FSharpOption<string>.Some(global::StringLookup.LookupString(-1667717596) + parameter.Note);
            }
            else
            {
                fsharpOption2 = null;
            }
            // Choose with the identity keeps only present parts, label first then note; with both
            // absent the list is empty.
            global::Microsoft.FSharp.Collections.FSharpList<string> list = global::Microsoft.FSharp.Collections.ListModule.Choose<global::Microsoft.FSharp.Core.FSharpOption<string>, string>(mapping, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpOption<string>>.Cons(fsharpOption, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpOption<string>>.Cons(fsharpOption2, global::Microsoft.FSharp.Collections.FSharpList<global::Microsoft.FSharp.Core.FSharpOption<string>>.Empty)));
            // An F# empty list has a null tail, so this branch means neither label nor note
            // existed and the field gets a null note.
            if (list.TailOrNull == null)
            {
                return this.action.NewField(parameter.Name, labeledColumn, null, sizeOpt, formatOpt);
            }
            // Example: label and note both present give the prefixed label, a separator, then the
            // prefixed note; a label alone gives just the prefixed label.
            string noteOpt = string.Join(global::StringLookup.LookupString(-1667711762), list);
            return this.action.NewField(parameter.Name, labeledColumn, noteOpt, sizeOpt, formatOpt);
        }
    }

    [global::System.Serializable]
    internal sealed class IdentityOption : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<string>, global::Microsoft.FSharp.Core.FSharpOption<string>>
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal IdentityOption()
        {
        }

        /// <summary>
        /// One shared instance is enough because the function holds no state.
        /// </summary>
        internal static readonly global::MakeListParameters.IdentityOption Instance = new global::MakeListParameters.IdentityOption();

        /// <summary>
        /// Returns its input unchanged, letting Choose keep Some values and discard None.
        /// </summary>
        public override global::Microsoft.FSharp.Core.FSharpOption<string> Invoke(global::Microsoft.FSharp.Core.FSharpOption<string> option)
        {
            return option;
        }
    }
}
