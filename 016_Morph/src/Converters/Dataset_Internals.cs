/*
 * Wraps two operations as F# function objects: converting a ProtoColumn to a Field through its
 * ToField, and filling a Cell array from cell-to-index pairs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Control;

using Morph.FSContracts;

namespace Converters
{
    internal static class ProtoColumnConverters
    {
        [Serializable]
        internal sealed class ProtoColumnToField : FSharpFunc<Morph.FSContracts.ProtoColumn, Morph.FSContracts.Field>
        {
            [DebuggerNonUserCode]
            internal ProtoColumnToField()
            {
            }

            public override Morph.FSContracts.Field Invoke(Morph.FSContracts.ProtoColumn arg00)
            {
                return arg00.ToField();
            }
        }
    }
}

namespace Converters
{
    internal static class VocabularyBuilders
    {
        [Serializable]
        internal sealed class VocabularyEntrySetter : FSharpFunc<KeyValuePair<Morph.FSContracts.Cell, int>, Unit>
        {
            /// <summary>
            /// Filled in place, so the caller sees the results and must size it to cover every
            /// index.
            /// </summary>
            public Morph.FSContracts.Cell[] vocabulary;

            [DebuggerNonUserCode]
            internal VocabularyEntrySetter(
                Morph.FSContracts.Cell[] vocabulary
                )
            {
                this.vocabulary = vocabulary;
            }

            public override Unit Invoke(KeyValuePair<Morph.FSContracts.Cell, int> pair)
            {
                // Each pair's Value is the slot, so the pair (c, 3) stores c at vocabulary[3]. An
                // index outside the array throws, and a repeated index keeps the last cell
                // written.
                vocabulary[pair.Value] = pair.Key;
                // Null is how F# represents the unit result.
                return null;
            }
        }
    }
}
