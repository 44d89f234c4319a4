/*
 * Supplies a reusable F# function value that tests a Cell by its Tag, returning true for tags 0
 * and 1 and false for every other tag.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Diagnostics;
using System.Numerics;
using Morph.FSContracts;

namespace FSharpClosures
{
    static class CellPredicates
    {
        [Serializable]
        internal sealed class CellPredicate : FSharpFunc<Cell, bool>
        {
            [DebuggerNonUserCode]
            internal CellPredicate() : base() { }
            /// <summary>
            /// Holds no state, so one shared instance serves every caller.
            /// </summary>
            internal static readonly CellPredicate Instance = new CellPredicate();
            public override bool Invoke(Cell a)
            {
                switch (a.Tag)
                {
                    // Tags 0 and 1 share one return; any other tag falls to false.
                    case 0:
                    case 1:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
