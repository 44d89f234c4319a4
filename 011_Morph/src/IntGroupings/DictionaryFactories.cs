/*
 * Supplies two F# function objects that each build a new Dictionary mapping an int key to a
 * List<int> of values. One takes an int to presize the table, the other takes unit and starts
 * empty. Each Invoke returns a fresh dictionary, so callers get no shared state from these
 * factories.
 */
using System;
using System.Diagnostics;

namespace IntGroupings
{
    internal static class DictionaryFactories
    {
        internal partial class SizedGroupDictionaryFactory
        {
            /// <summary>
            /// The argument is an initial capacity, not an entry count. For example, Invoke(16)
            /// returns an empty dictionary that holds 16 keys before resizing, and a negative value
            /// makes the constructor throw ArgumentOutOfRangeException.
            /// </summary>
            public override System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> Invoke (int a)
            {
                return new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> (a);
            }

        }
        internal partial class EmptyGroupDictionaryFactory
        {
            /// <summary>
            /// Unit carries no data, so this is the zero-argument form. The dictionary starts at
            /// the default capacity and grows as keys are added.
            /// </summary>
            public override System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> Invoke (Microsoft.FSharp.Core.Unit a)
            {
                return new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> ();
            }

        }
        [Serializable]
        internal sealed partial class SizedGroupDictionaryFactory : Microsoft.FSharp.Core.FSharpFunc<int, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>>
        {
            [DebuggerNonUserCode]
            internal SizedGroupDictionaryFactory ()
            {
            }
        }

        [Serializable]
        internal sealed partial class EmptyGroupDictionaryFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>>
        {
            [DebuggerNonUserCode]
            internal EmptyGroupDictionaryFactory ()
            {
            }
        }
    }
}
