/*
 * Turns a string-keyed entry of a domain-record map into its record, as F# function values that F#
 * collection functions can take. There are three separate classes, and each keeps one shared
 * instance in a static field set by its static constructor. Every Invoke returns only the pair's
 * Value and ignores the key, so any of the three instances gives the same result for the same
 * entry.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;
using System.Collections.Generic;

namespace FunctionAdapters
{
    static class DomainRecordSelection
    {
        [Serializable]
        internal sealed class DomainRecordFromPair : FSharpFunc<KeyValuePair<string, WebSpaceDomainRecord>, WebSpaceDomainRecord>
        {
            /// <summary>
            /// One instance is built once and shared by all callers, since the class keeps no
            /// per-call state.
            /// </summary>
            internal static readonly DomainRecordFromPair SelectRecordValue;
            
            [DebuggerNonUserCode]
            internal DomainRecordFromPair()
            {
            }

            public override WebSpaceDomainRecord Invoke(KeyValuePair<string, WebSpaceDomainRecord> pair)
            {
                // Only the record is passed on; the string key plays no part in the result.
                return pair.Value;
            }

            static DomainRecordFromPair()
            {
                SelectRecordValue = new DomainRecordFromPair();
            }
        }
        [Serializable]
        internal sealed class DomainRecordFromEntry : FSharpFunc<KeyValuePair<string, WebSpaceDomainRecord>, WebSpaceDomainRecord>
        {
            /// <summary>
            /// This second shared instance belongs to a separate class whose Invoke reads the pair
            /// exactly as DomainRecordFromPair.Invoke does.
            /// </summary>
            internal static readonly DomainRecordFromEntry SelectRecordValueSecond;
            
            [DebuggerNonUserCode]
            internal DomainRecordFromEntry()
            {
            }

            public override WebSpaceDomainRecord Invoke(KeyValuePair<string, WebSpaceDomainRecord> pair)
            {
                return pair.Value;
            }

            static DomainRecordFromEntry()
            {
                SelectRecordValueSecond = new DomainRecordFromEntry();
            }
        }
        [Serializable]
        internal sealed class DomainRecordFromKeyValue : FSharpFunc<KeyValuePair<string, WebSpaceDomainRecord>, WebSpaceDomainRecord>
        {
            /// <summary>
            /// This third shared instance again returns just the entry's value, like the other two.
            /// </summary>
            internal static readonly DomainRecordFromKeyValue SelectRecordValueThird;
            
            [DebuggerNonUserCode]
            internal DomainRecordFromKeyValue()
            {
            }

            public override WebSpaceDomainRecord Invoke(KeyValuePair<string, WebSpaceDomainRecord> pair)
            {
                return pair.Value;
            }

            static DomainRecordFromKeyValue()
            {
                SelectRecordValueThird = new DomainRecordFromKeyValue();
            }
        }
    }
}
