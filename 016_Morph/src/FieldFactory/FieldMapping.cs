/*
 * Provides a stateless F# function object that turns a (name, cell) tuple into a Field named by
 * the string and built over a ConstantColumn of the cell.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System;
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace FieldFactory
{
    internal static class FieldMapping
    {
        [Serializable]
        internal sealed class CellToField : FSharpFunc<Tuple<string, Cell>, Field>
        {
            [DebuggerNonUserCode]
            internal CellToField() { }
            /// <summary>
            /// Shared instance; since the class keeps no state, callers can reuse it.
            /// </summary>
            internal static readonly FieldMapping.CellToField Instance = new FieldMapping.CellToField();
            public override Field Invoke(Tuple<string, Cell> input)
            {
                string name = input.Item1;
                Cell cell = input.Item2;
                
                // A new ConstantColumn is created on every call.
                return new Field(name, new ConstantColumn(1, cell));
            }
        }
    }
}
