using System;
using Morph.CSContracts.Analysis;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc.Items
{
    /// <summary>
    /// The table's analysis view (filters, sorting, layout) kept in a dataset file.
    /// </summary>
    public class TableMetadataItem : ItemBase
    {
        public static string ItemType = "TableMetadata";

        public TableMetadataItem(AnalysisView analysisView)
            : base(ItemType, analysisView)
        {
        }

        public override string Type => ItemType;

        public AnalysisView AnalysisView => (AnalysisView)Content;

        public override Field[] ToFields() => Array.Empty<Field>();
    }
}
