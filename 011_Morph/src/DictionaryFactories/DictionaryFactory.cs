/*
 * Two stateless F# function objects create dictionaries from int keys to int lists: one presized
 * by an int capacity, the other built from unit with default size. Each shares one static
 * Instance, yet every Invoke builds a new dictionary.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DictionaryFactories {
  internal static class DictionaryFactory {
    [Serializable]
    internal sealed class CapacityDictionaryFactory : FSharpFunc<int, Dictionary<int, List<int>>> {
      /// <summary>
      /// Set once by the static constructor; the class has no fields of its own, so one object
      /// serves every caller.
      /// </summary>
      internal static readonly DictionaryFactory.CapacityDictionaryFactory Instance;

      static CapacityDictionaryFactory() {
        DictionaryFactory.CapacityDictionaryFactory.Instance = new DictionaryFactory.CapacityDictionaryFactory();
      }

      [DebuggerNonUserCode]
      internal CapacityDictionaryFactory() {
      }

      /// <summary>
      /// A negative capacity makes the Dictionary constructor throw ArgumentOutOfRangeException.
      /// </summary>
      public override Dictionary<int, List<int>> Invoke(int capacity) {
        int num = capacity;
        return new Dictionary<int, List<int>>(num);
      }
    }

    [Serializable]
    internal sealed class EmptyDictionaryFactory : FSharpFunc<Unit, Dictionary<int, List<int>>> {
      internal static readonly DictionaryFactory.EmptyDictionaryFactory Instance;

      static EmptyDictionaryFactory() {
        DictionaryFactory.EmptyDictionaryFactory.Instance = new DictionaryFactory.EmptyDictionaryFactory();
      }

      [DebuggerNonUserCode]
      internal EmptyDictionaryFactory() {
      }

      /// <summary>
      /// The unit argument carries no data and is ignored.
      /// </summary>
      public override Dictionary<int, List<int>> Invoke(Unit unitArg) {
        return new Dictionary<int, List<int>>();
      }
    }
  }
}
