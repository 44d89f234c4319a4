// The Invoke body of the closure declared in StatisticalAggregation.cs.
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Engine.Statistic {
  public static partial class StatisticalAggregation {
    internal sealed partial class ConfigEvaluation {
      /// <summary>
      /// Grouped: one row per group, the group's key values first, then the result columns.
      /// Ungrouped: the result columns alone, one summary row (none for an empty column). Result
      /// names are made unique against the key fields that stand beside them.
      /// </summary>
      public override Field[] Invoke(StatisticalAggregationConfig config) {
        var token = context.CancellationToken;
        Tuple<Field[], List<Tuple<string, ColumnBase>>> aggregated;
        if (config.GroupMode is GroupMode.Grouped grouped) {
          aggregated = aggregateGrouped(token, grouped.groupFields, config);
        } else {
          aggregated = aggregateAll<Field>(token, config);
        }
        var keyFields = aggregated.Item1;
        var resultFields = aggregated.Item2.Select(resultColumn => newResultField(action, keyFields, resultColumn)).ToArray();
        return ArrayModule.Append(keyFields, resultFields);
      }
    }
  }
}
