/*
 * Marks a graph hub as failed and sends a failure notification to each element in its connection
 * list.
 */
using Ply;
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using CSub = Morph.CSContracts.Substitution;
using System.Collections.Concurrent;
using Morph.CSContracts.Actions;
using Morph.DataDrivers;

namespace Morph.Engine
{
    [Serializable]
    public class Hub : GraphElement
    {
        internal ActionBase action;
        internal FSharpList<GraphElement> _connections;
        internal int _depth;
        internal bool _isFailed;

        public void Fail()
        {
            var draw = this;
            draw._isFailed = true;
            var next = draw.Connections;

            // An empty F# list has a null TailOrNull, so the loop runs once per element and stops
            // at the list's end.
            while (next.TailOrNull != null) {
                var free = next.HeadOrDefault;
                Dispatch.Failure.Notify(free);
                next = next.TailOrNull;
            }
                
        }
    }
}
