/*
 * Supplies two F# function objects that each build a new empty Dictionary<int, List<int>>, one
 * pre-sized by a capacity argument and one taking unit.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Groupings {

   internal static class IntGroupFactories {
      [Serializable]
      internal sealed class CapacityDictionaryFactory : FSharpFunc<int, Dictionary<int, List<int>>> {
         [System.Diagnostics.DebuggerNonUserCode()]
         internal CapacityDictionaryFactory() {
         }
         public override Dictionary<int, List<int>> Invoke(int capacity) {
            // Capacity only pre-sizes storage; a negative value makes this constructor throw
            // ArgumentOutOfRangeException.
            return new Dictionary<int, List<int>>(capacity);
         }
      }
      [Serializable]
      internal sealed class EmptyDictionaryFactory : FSharpFunc<Unit, Dictionary<int, List<int>>> {
         [System.Diagnostics.DebuggerNonUserCode()]
         internal EmptyDictionaryFactory() {
         }
         /// <summary>
         /// The unit argument is ignored.
         /// </summary>
         public override Dictionary<int, List<int>> Invoke(Unit unit) {
            return new Dictionary<int, List<int>>();
         }
      }
   }
}
