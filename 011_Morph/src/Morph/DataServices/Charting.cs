using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.ChartConfig;

namespace Morph.DataServices
{
    /// <summary>
    /// The table a chart shows: one row per value of the category column, with each series aggregated
    /// over the rows of that value. The category and series columns take their result names; when the
    /// category is sorted by another column, that column aggregated by its mode is added under the sort
    /// column name; the rows are sorted by the sort column in the category's order.
    /// </summary>
    public static class Charting
    {
        /// <summary>
        /// The chart's data from a dataset the views hold as IDataset (a built Dataset as it is, another one copied).
        /// </summary>
        public static Field[] Execute(IDataset dataset, ChartConfig config, CancellationToken token)
        {
            return Execute(dataset as Dataset ?? new Dataset(dataset.ToFields(token)), config, token);
        }

        public static Field[] Execute(Dataset dataset, ChartConfig config, CancellationToken token)
        {
            var category = config.Category;
            var series = config.Series.ToArray();
            var columns = series.Select(s => new Aggregate.AggregateColumn(s.ColumnName, ToAggregationMode(s.Aggregation))).ToList();
            var names = series.Select(s => s.ResultColumnName).ToList();
            if (category.SortType is ChartCategorySortType.Column sortColumn)
            {
                columns.Add(new Aggregate.AggregateColumn(sortColumn.Item1, sortColumn.Item2));
                names.Add(category.SortColumn);
            }

            var keepFormat = FSharpFunc<ColumnFormat, FSharpFunc<Field, Field>>.FromConverter(
                _ => FSharpFunc<Field, Field>.FromConverter(field => field));
            var aggregated = Aggregate.RunAggregate(dataset, columns.ToArray(), new[] { category.ColumnName }, token, keepFormat, true).Item2;

            var result = new Field[aggregated.Length];
            result[0] = Rename(aggregated[0], category.ResultColumnName);
            for (int i = 1; i < aggregated.Length; i++)
                result[i] = Rename(aggregated[i], names[i - 1]);

            if (string.IsNullOrEmpty(category.SortColumn))
                return result;
            return Sorting.Execute(token, new[] { Tuple.Create(category.SortColumn, category.SortOrder) }, result);
        }

        private static Field Rename(Field field, string name) => new Field(name, field.Column, field.MetaColumn);

        /// <summary>The aggregation of a series as the aggregate step names it; First takes the first cell that is not empty.</summary>
        private static AggregationMode ToAggregationMode(MetricAggregation aggregation)
        {
            switch (aggregation.Tag)
            {
                case MetricAggregation.Tags.Sum: return AggregationMode.Sum;
                case MetricAggregation.Tags.Count: return AggregationMode.NewCount(false);
                case MetricAggregation.Tags.CountDistinct: return AggregationMode.NewCount(true);
                case MetricAggregation.Tags.Average: return AggregationMode.Average;
                case MetricAggregation.Tags.Median: return AggregationMode.Median;
                case MetricAggregation.Tags.Min: return AggregationMode.Min;
                case MetricAggregation.Tags.Max: return AggregationMode.Max;
                case MetricAggregation.Tags.First:
                case MetricAggregation.Tags.Any: return AggregationMode.Any;
                default: throw new NotSupportedException("Unsupported chart series aggregation " + aggregation.Tag);
            }
        }
    }
}
