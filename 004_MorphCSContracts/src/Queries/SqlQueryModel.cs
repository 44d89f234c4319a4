using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// A query built in the query builder: one source table, its output columns and calculated
    /// fields, the WHERE and HAVING conditions (a condition tree, or given SQL text), DISTINCT and a
    /// row limit. The SQL dialects turn it into SQL text; values in conditions go in as parameters.
    /// </summary>
    public class SqlQueryModel
    {
        /// <summary>
        /// The row counts the query designers offer for a preview, in the order of their lists.
        /// </summary>
        public static readonly int[] PreviewRowsValues = { 100, 1000, 10000, 100000 };

        public const int DefaultPreviewRows = 1000;

        /// <summary>
        /// The source table or view; its text may hold parameters.
        /// </summary>
        public TypifiedText TableName { get; set; } = new TypifiedText();

        public SqlSelectItemCollection SelectItems { get; set; } = new SqlSelectItemCollection();

        public SqlExpressionCollection Expressions { get; set; } = new SqlExpressionCollection();

        public bool UseDistinct { get; set; }

        /// <summary>
        /// When set, every row is selected and <see cref="Rows"/> is not used.
        /// </summary>
        public bool SelectAllRows { get; set; } = true;

        /// <summary>
        /// The most rows to select when <see cref="SelectAllRows"/> is not set; 0 means no limit.
        /// </summary>
        public TypifiedNumber Rows { get; set; } = new TypifiedNumber(DefaultPreviewRows);

        public QueryConditionType WhereConditionType { get; set; } = QueryConditionType.ConditionBuilder;

        public ConditionTree WhereConditionTree { get; set; } = new ConditionTree();

        /// <summary>
        /// The kind of the WHERE condition; the same as <see cref="WhereConditionType"/>.
        /// </summary>
        public QueryConditionType ConditionType
        {
            get => WhereConditionType;
            set => WhereConditionType = value;
        }

        /// <summary>
        /// The given SQL text of the WHERE condition, used when the condition is custom.
        /// </summary>
        public string Where { get; set; } = string.Empty;

        public QueryConditionType HavingConditionType { get; set; } = QueryConditionType.ConditionBuilder;

        public ConditionTree HavingConditionTree { get; set; } = new ConditionTree();

        /// <summary>
        /// The given SQL text of the HAVING condition, used when the condition is custom.
        /// </summary>
        public string Having { get; set; } = string.Empty;

        /// <summary>
        /// The number of rows the designer previews.
        /// </summary>
        public int PreviewRows { get; set; } = DefaultPreviewRows;

        public bool AutoPreview { get; set; }

        /// <summary>
        /// True when the value lists of the designer's condition dialogs offer only the values left by the
        /// query's other conditions.
        /// </summary>
        public bool PreFilterColumnValues { get; set; }

        /// <summary>
        /// The database types of columns and calculated fields, by name.
        /// </summary>
        public KnownDataTypeCollection KnownDataTypes { get; set; } = new KnownDataTypeCollection();

        /// <summary>
        /// True while the types of the select items and condition columns are those the database
        /// gave; false when they must be read again (the model changed, or was just read).
        /// </summary>
        public bool AreColumnAndExpressionTypesValid { get; set; }

        /// <summary>
        /// The source table as written, without parameters resolved.
        /// </summary>
        public DbTable FullTableName => new DbTable(TableName.Value);

        /// <summary>
        /// The names of the table columns the query selects.
        /// </summary>
        public List<string> SelectedColumnNames => SelectItems.Where(i => i.Type == SqlSelectItemType.Column).Select(i => i.Name).ToList();

        /// <summary>
        /// The source table, with parameters resolved.
        /// </summary>
        public DbTable GetFullTableName(ParameterCollection parameters, MetaDataset metaDataset)
        {
            return new DbTable(TableName.GetTextValue(parameters, metaDataset));
        }

        /// <summary>
        /// Takes the database types of the table columns and of the calculated fields, sets them on
        /// the select items and on the columns of both condition trees, and marks the types valid.
        /// </summary>
        public void SetColumnAndExpressionTypes(IEnumerable<DbColumn> columns, IDictionary<string, DbColumnType> expressionTypes)
        {
            var types = new KnownDataTypeCollection();
            foreach (var column in columns)
                types[column.Name] = column.DataType;
            foreach (var pair in expressionTypes)
                types[pair.Key] = pair.Value;
            KnownDataTypes = types;

            foreach (var item in SelectItems)
            {
                if (types.TryGetValue(item.Name, out var type))
                    item.ColumnType = type;
            }
            foreach (var tree in new[] { WhereConditionTree, HavingConditionTree })
            {
                if (tree == null)
                    continue;
                foreach (var token in tree.GetAllTokens())
                {
                    if (token.Column != null && types.TryGetValue(token.Column.Name, out var type))
                        token.Column.Type = type;
                }
            }
            AreColumnAndExpressionTypesValid = true;
        }

        /// <summary>
        /// Sets the types of the aggregated values on the aggregated select items and on the HAVING
        /// condition columns that refer to them.
        /// </summary>
        public void SetAggregatedTypes(IDictionary<string, DbColumnType> aggregatedTypes)
        {
            foreach (var item in SelectItems.Where(i => i.Aggregation != SqlAggregationType.None))
            {
                if (aggregatedTypes.TryGetValue(item.Name, out var type))
                    item.ColumnType = type;
            }
            if (HavingConditionTree == null)
                return;
            foreach (var token in HavingConditionTree.GetAllTokens())
            {
                if (token.Column != null && aggregatedTypes.TryGetValue(token.Column.Name, out var type))
                    token.Column.Type = type;
            }
        }

        /// <summary>
        /// A HAVING condition may only test aggregated select items: one error for each condition
        /// column below the item (the whole HAVING tree when null) that is not one.
        /// </summary>
        public void ValidateAggregationsForHaving(ConditionTreeItem item, ErrorCollection errors)
        {
            var tokens = new List<ConditionToken>();
            CollectTokens(item ?? HavingConditionTree?.Root, tokens);
            foreach (var token in tokens)
            {
                var name = token.Column?.Name;
                if (string.IsNullOrEmpty(name))
                    continue;
                var selectItem = SelectItems.FindByName(name);
                if (selectItem == null || selectItem.Aggregation == SqlAggregationType.None)
                    errors.Add("Column '" + name + "' used in the HAVING condition is not aggregated.");
            }
        }

        private static void CollectTokens(ConditionTreeItem item, List<ConditionToken> tokens)
        {
            if (item is ConditionToken token)
            {
                tokens.Add(token);
            }
            else if (item is ConditionGroup group)
            {
                foreach (var child in group.Items)
                    CollectTokens(child, tokens);
            }
        }

        /// <summary>
        /// Checks that the conditions of the built WHERE and HAVING trees suit their column types.
        /// </summary>
        public void ValidateCompatibility(ErrorCollection errors)
        {
            if (WhereConditionType == QueryConditionType.ConditionBuilder)
                WhereConditionTree?.ValidateCompatibility(errors);
            if (HavingConditionType == QueryConditionType.ConditionBuilder)
                HavingConditionTree?.ValidateCompatibility(errors);
        }

        /// <summary>
        /// The row limit must be a whole number, 0 or more.
        /// </summary>
        public void ValidateRows(ErrorCollection errors, ParameterCollection parameters)
        {
            Rows.ValidateProperties(errors, nameof(Rows), true, parameters, null, 0, null, false);
        }

        public void ValidateProperties(ErrorCollection errors, ParameterCollection parameters, MetaDataset metaDataset)
        {
            TableName.ValidateProperties(errors, nameof(TableName), true, parameters, metaDataset);
            if (SelectItems.Count == 0)
                errors.AddError(new MissingPropertyValueError(nameof(SelectItems)));
            foreach (var item in SelectItems.Where(i => i.Type == SqlSelectItemType.Expression))
            {
                if (Expressions.FindByKey(item.Name) == null)
                    errors.AddError(new InvalidPropertyValueError(nameof(Expressions), "Expression '" + item.Name + "' not found"));
            }
            if (!SelectAllRows)
                ValidateRows(errors, parameters);
            if (WhereConditionType == QueryConditionType.ConditionBuilder)
                WhereConditionTree?.Validate(errors, parameters, metaDataset);
            if (HavingConditionType == QueryConditionType.ConditionBuilder)
                HavingConditionTree?.Validate(errors, parameters, metaDataset);
        }

        public void CollectParameterNames(List<string> names)
        {
            TableName.CollectParameterNames(names);
            if (!SelectAllRows)
                Rows.CollectParameterNames(names);
            foreach (var expression in Expressions)
                Query.CollectParameterNamesFromText(expression.Expression, names);
            if (WhereConditionType == QueryConditionType.ConditionBuilder)
                WhereConditionTree?.CollectParameterNames(names);
            else
                Query.CollectParameterNamesFromText(Where, names);
            if (HavingConditionType == QueryConditionType.ConditionBuilder)
                HavingConditionTree?.CollectParameterNames(names);
            else
                Query.CollectParameterNamesFromText(Having, names);
        }

        /// <summary>
        /// A deep copy (the condition trees are copied through their saved form).
        /// </summary>
        public SqlQueryModel Clone()
        {
            var res = (SqlQueryModel)MemberwiseClone();
            res.TableName = TableName.Clone();
            res.Rows = Rows.Clone();
            res.SelectItems = SelectItems.Clone();
            res.Expressions = Expressions.Clone();
            res.KnownDataTypes = KnownDataTypes.Clone();
            res.WhereConditionTree = CloneTree(WhereConditionTree);
            res.HavingConditionTree = CloneTree(HavingConditionTree);
            return res;
        }

        private static ConditionTree CloneTree(ConditionTree tree)
        {
            if (tree == null)
                return null;
            var res = new ConditionTree();
            res.Read(tree.Save("Tree"));
            return res;
        }

        #region Read, Save

        public void Read(XElement data)
        {
            TableName = new TypifiedText();
            TableName.Read(data.Element(nameof(TableName)));
            SelectItems.Read(data.Element(nameof(SelectItems)));
            Expressions.Read(data.Element(nameof(Expressions)));
            UseDistinct = (bool?)data.Attribute(nameof(UseDistinct)) ?? false;
            SelectAllRows = (bool?)data.Attribute(nameof(SelectAllRows)) ?? true;
            Rows = new TypifiedNumber(DefaultPreviewRows);
            if (data.Element(nameof(Rows)) != null)
                Rows.Read(data.Element(nameof(Rows)));
            WhereConditionType = Enum.TryParse((string)data.Attribute(nameof(WhereConditionType)), out QueryConditionType whereType) ? whereType : QueryConditionType.ConditionBuilder;
            WhereConditionTree = new ConditionTree();
            if (data.Element(nameof(WhereConditionTree)) != null)
                WhereConditionTree.Read(data.Element(nameof(WhereConditionTree)));
            Where = (string)data.Element(nameof(Where)) ?? string.Empty;
            HavingConditionType = Enum.TryParse((string)data.Attribute(nameof(HavingConditionType)), out QueryConditionType havingType) ? havingType : QueryConditionType.ConditionBuilder;
            HavingConditionTree = new ConditionTree();
            if (data.Element(nameof(HavingConditionTree)) != null)
                HavingConditionTree.Read(data.Element(nameof(HavingConditionTree)));
            Having = (string)data.Element(nameof(Having)) ?? string.Empty;
            PreviewRows = (int?)data.Attribute(nameof(PreviewRows)) ?? DefaultPreviewRows;
            AutoPreview = (bool?)data.Attribute(nameof(AutoPreview)) ?? false;
            PreFilterColumnValues = (bool?)data.Attribute(nameof(PreFilterColumnValues)) ?? false;
            // Types are not saved: they are read from the database again before the query runs.
            KnownDataTypes = new KnownDataTypeCollection();
            AreColumnAndExpressionTypesValid = false;
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute(nameof(UseDistinct), UseDistinct),
                new XAttribute(nameof(SelectAllRows), SelectAllRows),
                new XAttribute(nameof(WhereConditionType), WhereConditionType),
                new XAttribute(nameof(HavingConditionType), HavingConditionType),
                new XAttribute(nameof(PreviewRows), PreviewRows),
                new XAttribute(nameof(AutoPreview), AutoPreview),
                new XAttribute(nameof(PreFilterColumnValues), PreFilterColumnValues),
                TableName.Save(nameof(TableName)),
                Rows.Save(nameof(Rows)),
                SelectItems.Save(nameof(SelectItems)),
                Expressions.Save(nameof(Expressions)),
                (WhereConditionTree ?? new ConditionTree()).Save(nameof(WhereConditionTree)),
                new XElement(nameof(Where), Where ?? string.Empty),
                (HavingConditionTree ?? new ConditionTree()).Save(nameof(HavingConditionTree)),
                new XElement(nameof(Having), Having ?? string.Empty));
        }

        #endregion
    }
}
