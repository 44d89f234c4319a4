using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.FSContracts.AggregationTypes;

namespace Morph.FSContracts.Translation
{
    /// <summary>
    /// Translates the contracts' aggregation of a total into the aggregation mode the data
    /// services compute, the way the charts translate theirs (ChartCore.ToAggregationMode).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class AggregationTranslation
    {
        /// <summary>
        /// None aggregates nothing and has no mode; Concatenate has no mode without a separator.
        /// Both fail, as an aggregation the totals cannot compute.
        /// </summary>
        public static AggregationMode toAggregationMode(Aggregation aggregation)
        {
            switch (aggregation)
            {
                case Aggregation.Sum:
                    return AggregationMode.Sum;
                case Aggregation.Count:
                    return AggregationMode.NewCount(false);
                case Aggregation.CountDistinct:
                    return AggregationMode.NewCount(true);
                case Aggregation.Average:
                    return AggregationMode.Average;
                case Aggregation.Min:
                    return AggregationMode.Min;
                case Aggregation.Max:
                    return AggregationMode.Max;
                case Aggregation.Any:
                    return AggregationMode.Any;
                default:
                    throw new UnsupportedEnumValueException(aggregation);
            }
        }
    }
}
