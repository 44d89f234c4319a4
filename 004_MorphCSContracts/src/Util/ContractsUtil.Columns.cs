using Morph.CSContracts.Actions;
using Morph.FSContracts;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The display format of a column of the action's first input; NoFormat while the input is not calculated
        /// or has no column of that name.
        /// </summary>
        public static ColumnFormat GetInputColumnFormat(ActionBase action, string columnName)
        {
            Dataset dataset = action?.FirstInput?.Dataset;
            if (dataset == null || columnName == null)
            {
                return ColumnFormat.NoFormat;
            }

            var field = dataset.FindField(columnName);
            return field == null ? ColumnFormat.NoFormat : field.Value.MetaColumn.Format;
        }

        /// <summary>
        /// The text of a cell as a column of the given format shows it, with no culture given (as the other
        /// callers pass null).
        /// </summary>
        public static string GetCellText(this Cell cell, ColumnFormat? format)
        {
            return GetCellText(cell, format, null);
        }
    }
}
