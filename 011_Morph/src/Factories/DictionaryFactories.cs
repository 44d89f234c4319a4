/*
 * Provides two reusable F# function values that each build a new, empty dictionary from int keys
 * to lists of ints: one sized by a capacity argument, one taking unit.
 */
namespace Factories
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    internal static class DictionaryFactories
    {
        [Serializable]
        internal sealed class CapacityDictionaryFactory : FSharpFunc<int, Dictionary<int, List<int>>>
        {
            [DebuggerNonUserCode]
            internal CapacityDictionaryFactory()
            {
            }

            /// <summary>
            /// This shared instance holds no state, so every Invoke still returns a separate new
            /// dictionary.
            /// </summary>
            internal static readonly DictionaryFactories.CapacityDictionaryFactory Instance = new DictionaryFactories.CapacityDictionaryFactory();

            public override Dictionary<int, List<int>> Invoke(int capacity)
            {
                // Capacity only presizes storage. A negative value makes the Dictionary
                // constructor throw ArgumentOutOfRangeException.
                return new Dictionary<int, List<int>>(capacity);
            }
        }

        [Serializable]
        internal sealed class EmptyDictionaryFactory : FSharpFunc<Unit, Dictionary<int, List<int>>>
        {
            [DebuggerNonUserCode]
            internal EmptyDictionaryFactory()
            {
            }

            internal static readonly DictionaryFactories.EmptyDictionaryFactory Instance = new DictionaryFactories.EmptyDictionaryFactory();

            /// <summary>
            /// The unit argument carries no data and is ignored. It exists only to match the
            /// FSharpFunc&lt;Unit, ...&gt; shape.
            /// </summary>
            public override Dictionary<int, List<int>> Invoke(Unit unit)
            {
                return new Dictionary<int, List<int>>();
            }
        }
    }
}
