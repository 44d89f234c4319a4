/*
 * Supplies two F# function values that each build an empty dictionary from int keys to lists of
 * ints. One presizes the dictionary from a given capacity; the other takes the unit value. Each
 * call returns a new instance, so callers share no state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Collections.Factories
{
    internal static class DictionaryFactory
    {
        [Serializable]
        internal sealed class CapacityDictionaryFactory : FSharpFunc<int, Dictionary<int, List<int>>>
        {
            [DebuggerNonUserCode]
            internal CapacityDictionaryFactory()
            {
            }

            public override Dictionary<int, List<int>> Invoke(int capacity)
            {
                // Capacity only presizes storage, and zero is allowed; a negative value makes the
                // Dictionary constructor throw ArgumentOutOfRangeException.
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

            public override Dictionary<int, List<int>> Invoke(Unit unit)
            {
                return new Dictionary<int, List<int>>();
            }
        }
    }
}
