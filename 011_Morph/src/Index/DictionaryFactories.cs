/*
 * Provides two F# function objects that each return a new empty dictionary from int keys to int
 * lists, one presized by its argument and one taking unit.
 */
namespace Index;

using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;

static class DictionaryFactories
{
    [Serializable]
    internal sealed class CapacityDictionaryFactory : FSharpFunc<int, Dictionary<int, List<int>>>
    {
        [DebuggerNonUserCode]
        internal CapacityDictionaryFactory()
        {
        }

        /// <summary>
        /// Capacity only presizes storage; a negative value makes the Dictionary constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override Dictionary<int, List<int>> Invoke(int capacity) =>
            new Dictionary<int, List<int>>(capacity);
    }

    [Serializable]
    internal sealed class EmptyDictionaryFactory : FSharpFunc<Unit, Dictionary<int, List<int>>>
    {
        [DebuggerNonUserCode]
        internal EmptyDictionaryFactory()
        {
        }

        /// <summary>
        /// The unit argument is ignored, and each call returns a fresh dictionary.
        /// </summary>
        public override Dictionary<int, List<int>> Invoke(Unit unit) =>
            new Dictionary<int, List<int>>();
    }
}
