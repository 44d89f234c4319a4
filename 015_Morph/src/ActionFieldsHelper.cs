/*
 * Returns the field array held as the second item of a text-generation action's properties; the
 * evaluation context is not read.
 */
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class ActionFieldsHelper
{
    internal static Field[] GetActionFields(EvaluationContext context, GenerateTextAction action)
    {
        return action.Properties.Item2;
    }
}
