using Morph.CSContracts.DataConnectors;
using Morph.DataServices;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The 1010data column type for a detected column type. Dates and mixed columns are Text, as the
        /// export writes the cells with their formatting preserved.
        /// </summary>
        public static TenTenDataColumnType GetTenTenDataColumnType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Integer:
                    return TenTenDataColumnType.Integer;
                case ColumnType.Number:
                    return TenTenDataColumnType.Float;
                default:
                    return TenTenDataColumnType.Text;
            }
        }
    }
}
