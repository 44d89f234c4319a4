/*
 * Builds empty Dictionary<int, List<int>> values through two F# function objects: one presizes the
 * table from an int argument, the other takes F# unit. Neither holds state, so each exposes one
 * shared Instance that callers can pass wherever an F# function value is expected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace DictionaryFactories
{
    internal static class DictionaryFactories2
    {
        [Serializable]
        internal sealed class CapacityDictionaryFactory : FSharpFunc<int, Dictionary<int, List<int>>>
        {
            [DebuggerNonUserCode]
            internal CapacityDictionaryFactory()
            {
            }

            internal static readonly CapacityDictionaryFactory Instance = new CapacityDictionaryFactory();

            public override Dictionary<int, List<int>> Invoke(int capacity)
            {
                // Capacity only presizes storage; Count starts at 0, and a negative capacity makes
                // the constructor throw ArgumentOutOfRangeException.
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

            internal static readonly EmptyDictionaryFactory Instance = new EmptyDictionaryFactory();

            public override Dictionary<int, List<int>> Invoke(Unit unit)
            {
                // The unit argument carries no data and is ignored.
                return new Dictionary<int, List<int>>();
            }
        }
    }
}
