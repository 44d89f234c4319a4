// The Invoke body of the closure declared in DistributeTotal.cs.
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.Engine
{
    static partial class DistributeTotal
    {
        partial class SumWeights
        {
            /// <summary>
            /// Only number cells add their weight; any other cell adds nothing, as it gets no share.
            /// </summary>
            public override decimal Invoke(decimal sum, Cell weight)
            {
                this.token.ThrowIfCancellationRequested();
                if (weight.Tag == 4)
                {
                    return sum + ((Cell.Number)weight).Item;
                }
                return sum;
            }
        }
    }
}
