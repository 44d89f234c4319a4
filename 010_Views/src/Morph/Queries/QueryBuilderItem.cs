using System.ComponentModel;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Queries;

/// <summary>
/// One row of the query builder: a table column or a calculated field (an expression), whether it
/// is part of the query, its place in the select list (ModelOrdinal), its sort order, aggregation
/// and column width. The query builder panels load the items from the query model's select items
/// and write them back as SqlSelectItems; QueryBuilderItemCollection keys them by name and type.
/// </summary>
internal sealed class QueryBuilderItem : INotifyPropertyChanged, DragColumn
{
    private string name = string.Empty;
    private SqlSelectItemType type = SqlSelectItemType.Column;
    private string expression = string.Empty;
    private int ordinal;
    // -1 until the item gets a place among the included items (the collection then moves a newly
    // included item with -1 to the end).
    private int modelOrdinal = -1;
    private bool isIncluded;
    private bool isMissing;
    private DbColumnType columnType = DbColumnType.Other;
    private string columnNativeType = string.Empty;
    private DbColumnType aggregatedType = DbColumnType.Unknown;
    private SqlSortOrder sortOrder = SqlSortOrder.None;
    private SqlAggregationType aggregation = SqlAggregationType.None;
    private int columnWidth;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The column name, or the name of the calculated field.</summary>
    public string Name
    {
        get => name;
        set => Set(ref name, value ?? string.Empty, nameof(Name));
    }

    public SqlSelectItemType Type
    {
        get => type;
        set => Set(ref type, value, nameof(Type));
    }

    /// <summary>The formula of a calculated field (empty for a table column).</summary>
    public string Expression
    {
        get => expression;
        set => Set(ref expression, value ?? string.Empty, nameof(Expression));
    }

    /// <summary>The place of the item among the items of its type (table order for columns).</summary>
    public int Ordinal
    {
        get => ordinal;
        set => Set(ref ordinal, value, nameof(Ordinal));
    }

    /// <summary>The place of the item in the query's select list.</summary>
    public int ModelOrdinal
    {
        get => modelOrdinal;
        set => Set(ref modelOrdinal, value, nameof(ModelOrdinal));
    }

    public bool IsIncluded
    {
        get => isIncluded;
        set => Set(ref isIncluded, value, nameof(IsIncluded));
    }

    /// <summary>A column of the saved select list that the table no longer has.</summary>
    public bool IsMissing
    {
        get => isMissing;
        set => Set(ref isMissing, value, nameof(IsMissing));
    }

    public DbColumnType ColumnType
    {
        get => columnType;
        set => Set(ref columnType, value, nameof(ColumnType));
    }

    /// <summary>The column's type as the database names it.</summary>
    public string ColumnNativeType
    {
        get => columnNativeType;
        set => Set(ref columnNativeType, value ?? string.Empty, nameof(ColumnNativeType));
    }

    /// <summary>The type of the item's result column once its aggregation is applied.</summary>
    public DbColumnType AggregatedType
    {
        get => aggregatedType;
        set => Set(ref aggregatedType, value, nameof(AggregatedType));
    }

    public SqlSortOrder SortOrder
    {
        get => sortOrder;
        set => Set(ref sortOrder, value, nameof(SortOrder));
    }

    public SqlAggregationType Aggregation
    {
        get => aggregation;
        set => Set(ref aggregation, value, nameof(Aggregation));
    }

    /// <summary>The width of the item's column in the preview grid (0 or less: not set yet).</summary>
    public int ColumnWidth
    {
        get => columnWidth;
        set => Set(ref columnWidth, value, nameof(ColumnWidth));
    }

    public bool IsExpression => Type == SqlSelectItemType.Expression;

    public bool HasAggregation => Aggregation != SqlAggregationType.None;

    public bool IsIncludedAndHasAggregation => IsIncluded && HasAggregation;

    public ImageSource Image => Global.GetDbColumnTypeImage(ColumnType);

    public ImageSource AggregatedImage => Global.GetDbColumnTypeImage(AggregatedType);

    /// <summary>The type's description, with the native type in parentheses when there is one.</summary>
    public string ColumnTypeName
    {
        get
        {
            string text = EnumUtil.GetEnumDescription(ColumnType);
            if (!string.IsNullOrEmpty(ColumnNativeType))
            {
                text += " " + ColumnNativeType.InParentheses();
            }
            return text;
        }
    }

    public string AggregatedTypeName => EnumUtil.GetEnumDescription(AggregatedType);

    /// <summary>The format the preview shows the item's values in.</summary>
    public ColumnFormat GetColumnFormat() => Morph.CSContracts.DataConnectors.TypeConverter.DbColumnTypeToFormat(ColumnType);

    /// <summary>
    /// The column a condition on this item filters on. With updateFunctionTypes (the conditions on
    /// aggregated values) an aggregated item takes the type of its aggregated result.
    /// </summary>
    public ConditionColumn ToConditionColumn(bool updateFunctionTypes)
    {
        DbColumnType conditionType = updateFunctionTypes && HasAggregation ? AggregatedType : ColumnType;
        if (IsExpression)
        {
            return new ConditionColumn(Name, Name, Expression, conditionType);
        }
        return new ConditionColumn(Name, Name, conditionType, IsMissing, ColumnNativeType);
    }

    public QueryBuilderItem Clone()
    {
        return new QueryBuilderItem
        {
            name = name,
            type = type,
            expression = expression,
            ordinal = ordinal,
            modelOrdinal = modelOrdinal,
            isIncluded = isIncluded,
            isMissing = isMissing,
            columnType = columnType,
            columnNativeType = columnNativeType,
            aggregatedType = aggregatedType,
            sortOrder = sortOrder,
            aggregation = aggregation,
            columnWidth = columnWidth,
        };
    }

    public DbColumnType GetColumnType() => ColumnType;

    public string GetTypeName() => ColumnTypeName;

    public override string ToString() => Name;

    private void Set<T>(ref T field, T value, string propertyName)
    {
        if (Equals(field, value))
        {
            return;
        }
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
