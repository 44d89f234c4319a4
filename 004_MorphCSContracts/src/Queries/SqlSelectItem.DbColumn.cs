using Morph.CSContracts.Database;

namespace Morph.CSContracts.Queries
{
    public partial class SqlSelectItem
    {
        /// <summary>
        /// A table column, with the column's type.
        /// </summary>
        public SqlSelectItem(DbColumn column, SqlSortOrder sortOrder, SqlAggregationType aggregation)
            : this(SqlSelectItemType.Column, column.Name, 0, sortOrder, aggregation, column.DataType)
        {
        }
    }
}
