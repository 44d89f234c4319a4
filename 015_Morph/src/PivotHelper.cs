using System;
using System.Collections;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;
using AggregationTypes = Morph.FSContracts.AggregationTypes;
using SortTypes = Morph.FSContracts.SortTypes;

[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class PivotHelper
{
    internal static Field[] PivotFields(EvaluationContext context, PivotAction action)
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        int rowCount = properties.Item3;
        Field[] fields = properties.Item2;
        CancellationToken token = context.CancellationToken;

        FSharpOption<AggregationTypes.MetricAggregation> aggregation;
        if (action.UseAggregation)
        {
            AggregationTypes.MetricAggregation metric;
            switch (action.Aggregation)
            {
                case PivotAggregation.Sum:
                    metric = AggregationTypes.MetricAggregation.Sum;
                    break;
                case PivotAggregation.Count:
                    metric = AggregationTypes.MetricAggregation.Count;
                    break;
                case PivotAggregation.CountDistinct:
                    metric = AggregationTypes.MetricAggregation.CountDistinct;
                    break;
                case PivotAggregation.Min:
                    metric = AggregationTypes.MetricAggregation.Min;
                    break;
                case PivotAggregation.Max:
                    metric = AggregationTypes.MetricAggregation.Max;
                    break;
                case PivotAggregation.Any:
                    metric = AggregationTypes.MetricAggregation.Any;
                    break;
                case PivotAggregation.Avg:
                    metric = AggregationTypes.MetricAggregation.Avg;
                    break;
                // Any aggregation value not listed here fails the whole pivot instead of choosing
                // a default.
                default:
                    metric = Helper.systemfail<AggregationTypes.MetricAggregation>(StringLookup.LookupString(-1667707837));
                    break;
            }
            aggregation = FSharpOption<AggregationTypes.MetricAggregation>.Some(metric);
        }
        else
        {
            // A null option means no aggregation, leaving Pivoting to handle rows without
            // combining them.
            aggregation = null;
        }

        SortTypes.SortOrderEx columnOrder;
        switch (action.ColumnOrder)
        {
            case PivotColumnOrder.FirstMention:
                columnOrder = SortTypes.SortOrderEx.FirstMention;
                break;
            case PivotColumnOrder.Ascending:
                columnOrder = SortTypes.SortOrderEx.Ascending;
                break;
            // Every order other than FirstMention and Ascending falls through to Descending.
            default:
                columnOrder = SortTypes.SortOrderEx.Descending;
                break;
        }

        // The data and label columns are removed from the kept fields so they appear only through
        // the pivoted output.
        string[] pivotColumns = new string[] { action.DataColumnName, action.LabelsColumnName };
        // TrySelectField yields an option, so a missing data or label column name is passed on as
        // absent instead of failing here.
        Morph.FSContracts.PivotingConfig.PivotingConfig config = new Morph.FSContracts.PivotingConfig.PivotingConfig(
            aggregation,
            rowCount,
            DatasetModule.RemoveFields(pivotColumns, fields),
            DatasetModule.TrySelectField(action.DataColumnName, fields),
            DatasetModule.TrySelectField(action.LabelsColumnName, fields),
            FSharpOption<SortTypes.SortOrderEx>.Some(columnOrder),
            action.PreserveFormatting);

        var result = Pivoting.Execute(config, token);
        Field[] pivotedFields = result.Item4;
        Field[] keptFields = result.Item3;
        // A null pivot result is treated as an error rather than as zero new columns.
        if (pivotedFields == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }

        Field[] newFields = new Field[pivotedFields.Length];
        for (int i = 0; i < newFields.Length; i++)
        {
            Field field = pivotedFields[i];
            // New fields take only name and column; the three nulls leave the remaining field
            // properties unset.
            newFields[i] = action.NewField(field.Name, field.Column, null, null, null);
        }
        // Pivoted columns come first, followed by the kept columns.
        return DatasetModule.AppendFields(newFields, keptFields);
    }
}
