// The Invoke bodies of the closures declared in DistributeTotal.cs.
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

        partial class DistributeGroup
        {
            /// <summary>
            /// Spreads the total of totals row pair.Key over the weights rows in pair.Value, as
            /// DistributeOne does for a single total, and writes each share at its own weights row.
            /// An empty or zero total leaves the rows Cell.Nothing; the other errors fail the run.
            /// </summary>
            public override Unit Invoke(KeyValuePair<int, List<int>> pair)
            {
                this.token.ThrowIfCancellationRequested();
                var rows = pair.Value;
                var total = SumTable(this.input.totalsColumn[pair.Key]);
                if (total.IsError)
                {
                    return MapErrors<Unit>(total.ErrorValue);
                }
                if (total.ResultValue == null)
                {
                    return null;
                }
                var weights = rows.Select(row => this.input.weightsColumn[row]).ToArray();
                var distributed = DistributeToOneOrMore(this.token, total.ResultValue.Value, weights);
                if (distributed.IsError)
                {
                    return MapErrors<Unit>(distributed.ErrorValue);
                }
                int i = 0;
                foreach (var cell in distributed.ResultValue)
                {
                    this.distributedCells[rows[i]] = cell;
                    i++;
                }
                return null;
            }
        }
    }
}
