using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The display format of the column of that name in the dataset; NoFormat while the dataset is not
        /// calculated or has no column of that name.
        /// </summary>
        public static ColumnFormat GetColumnFormat(this MetaDataset metaDataset, string columnName)
        {
            Dataset dataset = metaDataset?.Dataset;
            if (dataset == null || columnName == null)
            {
                return ColumnFormat.NoFormat;
            }

            var field = dataset.FindField(columnName);
            return field == null ? ColumnFormat.NoFormat : field.Value.MetaColumn.Format;
        }

        /// <summary>
        /// The display format of the column of that name in a calculated dataset (the chart's category dataset);
        /// NoFormat when it has no column of that name.
        /// </summary>
        public static ColumnFormat GetColumnFormat(IDataset dataset, string columnName)
        {
            var field = dataset == null || columnName == null ? null : dataset.FindField(columnName);
            return field == null ? ColumnFormat.NoFormat : field.Value.MetaColumn.Format;
        }

        /// <summary>
        /// The column of that name in the dataset; null while the dataset is not calculated or has no column of
        /// that name.
        /// </summary>
        public static MetaColumn GetMetaColumn(MetaDataset metaDataset, string columnName)
        {
            Dataset dataset = metaDataset?.Dataset;
            if (dataset == null || columnName == null)
            {
                return null;
            }

            var field = dataset.FindField(columnName);
            return field == null ? null : field.Value.MetaColumn;
        }
    }
}
