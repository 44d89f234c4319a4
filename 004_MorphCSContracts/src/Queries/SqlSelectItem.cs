using System;
using System.Xml.Linq;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// One output column of a query model: a table column or a calculated field (named after its
    /// expression), with its sort order and aggregation. The name is also the column alias in the
    /// result.
    /// </summary>
    public partial class SqlSelectItem : IXmlPersistable
    {
        public SqlSelectItem()
        {
        }

        /// <summary>
        /// A table column, unsorted and not aggregated.
        /// </summary>
        public SqlSelectItem(string column)
            : this(SqlSelectItemType.Column, column)
        {
        }

        public SqlSelectItem(string column, SqlSortOrder sortOrder, SqlAggregationType aggregation)
            : this(SqlSelectItemType.Column, column, 0, sortOrder, aggregation)
        {
        }

        /// <summary>
        /// A calculated field; the item takes the expression's name.
        /// </summary>
        public SqlSelectItem(SqlExpression expression, SqlSortOrder sortOrder, SqlAggregationType aggregation)
            : this(SqlSelectItemType.Expression, expression.Name, 0, sortOrder, aggregation)
        {
        }

        public SqlSelectItem(SqlSelectItemType type, string name, SqlSortOrder sortOrder)
            : this(type, name, 0, sortOrder)
        {
        }

        public SqlSelectItem(SqlSelectItemType type, string name, int columnWidth, SqlSortOrder sortOrder, DbColumnType columnType)
            : this(type, name, columnWidth, sortOrder, SqlAggregationType.None, columnType)
        {
        }

        public SqlSelectItem(SqlSelectItemType type, string name, int columnWidth = 0, SqlSortOrder sortOrder = SqlSortOrder.None,
            SqlAggregationType aggregation = SqlAggregationType.None, DbColumnType columnType = DbColumnType.Other)
        {
            Type = type;
            Name = name;
            ColumnWidth = columnWidth;
            SortOrder = sortOrder;
            Aggregation = aggregation;
            ColumnType = columnType;
        }

        public SqlSelectItemType Type { get; set; }

        /// <summary>
        /// The column name, or the name of the calculated field.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The name of the item's column in the result, which is its name.
        /// </summary>
        public string Alias => Name;

        /// <summary>
        /// The width the column had in the query designer (0 = not set).
        /// </summary>
        public int ColumnWidth { get; set; }

        public SqlSortOrder SortOrder { get; set; }

        public SqlAggregationType Aggregation { get; set; }

        /// <summary>
        /// The type of the column or expression as the database gives it (with aggregation, the
        /// type of the aggregated value), as far as it is known.
        /// </summary>
        public DbColumnType ColumnType { get; set; }

        /// <summary>
        /// True for a table column (not a calculated field).
        /// </summary>
        public bool IsPlainColumn => Type == SqlSelectItemType.Column;

        public SqlSelectItem Clone()
        {
            return (SqlSelectItem)MemberwiseClone();
        }

        public void Read(XElement data)
        {
            Type = Enum.TryParse((string)data.Attribute("Type"), out SqlSelectItemType type) ? type : SqlSelectItemType.Column;
            Name = (string)data.Attribute("Name") ?? string.Empty;
            ColumnWidth = (int?)data.Attribute("ColumnWidth") ?? 0;
            SortOrder = Enum.TryParse((string)data.Attribute("SortOrder"), out SqlSortOrder sortOrder) ? sortOrder : SqlSortOrder.None;
            Aggregation = Enum.TryParse((string)data.Attribute("Aggregation"), out SqlAggregationType aggregation) ? aggregation : SqlAggregationType.None;
            ColumnType = Enum.TryParse((string)data.Attribute("ColumnType"), out DbColumnType columnType) ? columnType : DbColumnType.Other;
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("Type", Type),
                new XAttribute("Name", Name ?? string.Empty),
                new XAttribute("ColumnWidth", ColumnWidth),
                new XAttribute("SortOrder", SortOrder),
                new XAttribute("Aggregation", Aggregation),
                new XAttribute("ColumnType", ColumnType));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
