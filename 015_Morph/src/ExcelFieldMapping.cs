/*
 * Wraps an ExcelCommandAction as an F# function from a Field array to a Field array, so F# code
 * can call the action's NewFields on given input fields.
 */
using System;

using Microsoft.FSharp.Core;

using Morph.CSContracts.Actions;
using Morph.FSContracts;

internal static class ExcelFieldMapping
{
    [Serializable]
    internal sealed class ExcelFieldsMapper : FSharpFunc<Field[], Field[]>
    {
        public ExcelCommandAction Action;

        internal ExcelFieldsMapper(ExcelCommandAction action)
        {
            Action = action;
        }

        public override Field[] Invoke(Field[] input)
        {
            return Action.NewFields(input);
        }
    }
}
