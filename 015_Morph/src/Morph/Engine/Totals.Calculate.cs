using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.FSContracts.Translation;

namespace Morph.Engine
{
    public static partial class Totals
    {
        /// <summary>
        /// The total of the field by the total's aggregation: all rows of the field aggregated as
        /// one group, as the aggregate action aggregates a group. An aggregation with no value
        /// (no number to sum, for instance) gives Nothing.
        /// </summary>
        internal static Cell calculateTotal(Morph.CSContracts.PdfReporting.ColumnTotal total, Field field, Unit unitArg)
        {
            int[] rows = new int[field.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = i;
            }
            AggregationType function = Morph.DataServices.Aggregate.getAggregationFunction(CancellationToken.None, AggregationTranslation.toAggregationMode(total.Aggregation), field);
            return Morph.DataServices.Aggregate.aggregateGroups(CancellationToken.None, function, new int[][] { rows })[0];
        }
    }
}
