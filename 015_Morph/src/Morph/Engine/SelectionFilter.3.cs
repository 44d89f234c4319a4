/*
 * Declares two serializable int-to-bool function types that each hold a cell set and a field, and
 * a set of feature values that can be combined bitwise.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Entities;
using Morph.FSContracts;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class SelectionFilter
    {
        [Serializable]
        internal sealed class FieldValuePredicate : FSharpFunc<int, bool>
        {
            public CellSet values;

            public Field @field;

            internal FieldValuePredicate(CellSet values, Field field)
            {
                this.values = values;
                this.@field = field;
            }
        }

        [Serializable]
        internal sealed class FieldValuePredicateAlt : FSharpFunc<int, bool>
        {
            public CellSet values;

            public Field @field;

            internal FieldValuePredicateAlt(CellSet values, Field field)
            {
                this.values = values;
                this.@field = field;
            }
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    internal enum Features
    {
        /// <summary>
        /// Each value after None is a distinct power of two, so values can be OR-ed together, and
        /// None (zero) means no bit is set.
        /// </summary>
        None = 0,
        UnlimitedTransformations = 1,
        UnlimitedIterations = 2,
        ExecutePrograms = 4,
        CommandLineMode = 8,
        FileSplitter = 16,
        /// <summary>
        /// Plus and Professional use bits 29 and 30, well away from bits 0–4 used above, so all of
        /// them fit in one combined value without overlap.
        /// </summary>
        Plus = 536870912,
        Professional = 1073741824
    }
}
