using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.SortTypes;

namespace Morph.FSContracts.PivotingConfig
{
    /// <summary>
    /// What a pivot needs: how the values are aggregated (None: no aggregation), the row count, the
    /// fields the rows are grouped by, the field whose values fill the new columns, the field whose
    /// values name them, the order of the new columns, and whether the value format is kept.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PivotingConfig
    {
        public PivotingConfig(FSharpOption<MetricAggregation> aggregation, int datasetLength, Field[] groupFields, FSharpOption<Field> dataField, FSharpOption<Field> labelsField, FSharpOption<SortOrderEx> columnOrder, bool preserveFormatting)
        {
            Aggregation = aggregation;
            DatasetLength = datasetLength;
            GroupFields = groupFields;
            DataField = dataField;
            LabelsField = labelsField;
            ColumnOrder = columnOrder;
            PreserveFormatting = preserveFormatting;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpOption<MetricAggregation> Aggregation { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int DatasetLength { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public Field[] GroupFields { get; }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<Field> DataField { get; }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<Field> LabelsField { get; }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<SortOrderEx> ColumnOrder { get; }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public bool PreserveFormatting { get; }
    }
}
