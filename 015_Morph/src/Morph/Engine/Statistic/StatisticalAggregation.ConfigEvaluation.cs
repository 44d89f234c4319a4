// The Invoke of the statistical aggregation's ConfigEvaluation (declared in StatisticalAggregation.cs), which stood
// nowhere: the statistics of the column for the whole table or per group, each a new column after the group columns.
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;

namespace Morph.Engine.Statistic {
  public static partial class StatisticalAggregation {
    internal sealed partial class ConfigEvaluation {
      /// <summary>
      /// Grouped, one row per group with the group columns first; not grouped, one row (none for an empty column).
      /// Each result column is named unique against the columns before it.
      /// </summary>
      public override Field[] Invoke(StatisticalAggregationConfig config) {
        var grouped = config.GroupMode as GroupMode.Grouped;
        Tuple<Field[], List<Tuple<string, ColumnBase>>> aggregated = grouped != null
          ? aggregateGrouped(context.CancellationToken, grouped._groupFields, config)
          : aggregateAll<Field>(context.CancellationToken, config);
        var fields = aggregated.Item1;
        foreach (var resultColumn in aggregated.Item2) {
          fields = ArrayModule.Append(fields, new[] { newResultField(action, fields, resultColumn) });
        }
        return fields;
      }
    }
  }
}
