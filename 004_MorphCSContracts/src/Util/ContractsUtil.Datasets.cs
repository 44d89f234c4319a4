using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// True when dataset has a field named columnName; false for no dataset.
        /// </summary>
        public static bool ColumnExists(string columnName, IDataset dataset)
        {
            return dataset != null && dataset.FindField(columnName) != null;
        }

        /// <summary>
        /// True when both separators are the same character (a dot and a point, or a comma and a comma), which
        /// makes numbers unreadable.
        /// </summary>
        public static bool AreDecimalAndThousandSeparatorsEqual(DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator)
        {
            return (decimalSeparator == DecimalSeparator.Dot && thousandSeparator == ThousandSeparator.Point)
                || (decimalSeparator == DecimalSeparator.Comma && thousandSeparator == ThousandSeparator.Comma);
        }
    }
}
