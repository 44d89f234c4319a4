/*
 * Builds SQL text for a family of database dialects: quoting of names and literals, SELECT clauses
 * from a query model, DDL, INSERT/UPDATE/DELETE, key-matching queries and column-type mapping.
 * Subclasses supply the abstract capability flags, the name quoting and the core SELECT assembly
 * (_GenerateSql), and may override the virtual defaults here. The SELECT path starts at
 * GenerateSql, which validates the model, calls the subclass's _GenerateSql, and optionally
 * inlines parameter values as literals. That assembly is expected to call the protected Get*
 * helpers, each of which returns an empty string when its clause is absent. Cell values become
 * literals through CellToLiteral in Strict mode, and NULL handling depends on
 * SelectUnionNullsHandling.
 */
namespace Morph.CSContracts.Database.SqlDialects;

using QueryType = Morph.CSContracts.SqlQueryType;
using ConditionType = Morph.CSContracts.QueryConditionType;
using Morph.CSContracts.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.FSContracts;

public abstract partial class SqlDialectBase : ISqlDialect {

    /// <summary>
    /// Exact text that CastLiteralIfNull and the literal-based UPDATE overload test against; only
    /// this upper-case spelling is recognized as NULL.
    /// </summary>
    public const string NULL_LITERAL = "NULL";
    public const string LIKE_WILDCARD_SYMBOL = "%";

    /// <summary>
    /// Settable set of schema names kept per dialect instance; it starts empty.
    /// </summary>
    public HashSet<string> SystemSchemas { get; set; } = new();

    /// <summary>
    /// Controls how untyped NULLs in a SELECT ... UNION ALL inline table are typed: left as is,
    /// cast only in the first SELECT, cast in every SELECT, or given a typed leading zero-row
    /// SELECT instead.
    /// </summary>
    public enum SelectUnionNullsHandlingMode {
        None,
        CastNullsInFirstRow,
        CastNullsInAllRows,
        AddZeroLengthResult
    }

    /// <summary>
    /// Capability flags that each dialect must state; the generators below test them and throw
    /// rather than emit clauses the dialect cannot run.
    /// </summary>
    public abstract bool IsCreateTableIfNotExistsSupported { get; }
    public abstract bool IsDropTableIfExistsSupported { get; }
    public abstract bool IsTruncateSupported { get; }
    public abstract bool IsNullAllowedInMatching { get; }
    public abstract string TrueLiteral { get; }
    public abstract string FalseLiteral { get; }
    public abstract string LikeEscapeSymbol { get; }
    public abstract string TempTableKeyword { get; }
    public abstract bool IsNotNullColumnConstraintSupported { get; }
    public abstract bool IsUniqueColumnConstraintSupported { get; }
    public abstract bool IsTransactionAbortedByError { get; }
    public abstract bool IsRollbackToSavepointSupported { get; }
    public abstract bool IsReleaseSavepointSupported { get; }

    /// <summary>
    /// .NET format strings used by the decimal overloads of DateLiteral and DateTimeLiteral; the
    /// second keeps seven fractional-second digits.
    /// </summary>
    public virtual string DateLiteralFormat { get { return "yyyy-MM-dd"; } }
    public virtual string DateTimeLiteralFromat { get { return "yyyy-MM-dd HH:mm:ss.fffffff"; } }
    public virtual bool TreatTimestampsWithZeroTimeAsDate { get { return false; } }
    public virtual bool IsLikeWildcardsEscapingSupported { get { return true; } }

    /// <summary>
    /// Prefix of the numbered placeholders made by _GenerateInsertCommandRowsWithPlaceholders when
    /// ODBC '?' placeholders are not requested.
    /// </summary>
    public virtual string ParameterPlaceholderPrefix { get { return "@"; }}
    public virtual string TableKeyword { get { return "TABLE"; } }

    /// <summary>
    /// When non-null, GenerateSelectConstantsQuery appends " FROM " plus this text, for dialects
    /// where a SELECT needs a table even when it only returns literals.
    /// </summary>
    public virtual string? SelectConstantsTable             { get { return null; } }
    /// <summary>
    /// When true, _GenerateInsertCommandRowsWithLiterals applies SelectUnionNullsHandling to insert
    /// rows, and AddZeroLengthResult is rejected there.
    /// </summary>
    public virtual bool IsInsertUsesSelectUnionQuery        { get { return false; } }
    public virtual SelectUnionNullsHandlingMode SelectUnionNullsHandling { get { return SelectUnionNullsHandlingMode.None; } }
    public virtual bool IsInsertOfMultipleRowsSupported     { get { return true; } }
    public virtual bool IsTransactionsSupported             { get { return true; } }
    public virtual bool IsColumnAliasMayBeEqualToColumnName { get { return true; } }
    /// <summary>
    /// Read by GetGroupBy: when true, expression items are grouped by their wrapped alias instead
    /// of the expression text.
    /// </summary>
    public virtual bool IsExpressionAliasInGroupByAndHavingRequired { get { return false; }}
    /// <summary>
    /// Read by GetOrderByColumns: when true, every sorted item is ordered by its wrapped name, so
    /// expression and aggregation text is never repeated.
    /// </summary>
    public virtual bool IsExpressionAliasInOrderBySupported { get { return true; }}
    public virtual bool IsColumnNamesShouldBeQualifiedInWhere { get { return false; }}
    
    // abstract methods

    public abstract string WrapName(string name);
    
    /// <summary>
    /// Called on every part of a parsed table name and on every column name in CREATE TABLE before
    /// the name is wrapped.
    /// </summary>
    public abstract void ValidateQuotedIdentifier(string identifier);

    /// <summary>
    /// Subclass hook that assembles the full statement; GenerateSql calls it only after the
    /// empty-list and row-validation checks, then inserts parameters itself if asked.
    /// </summary>
    protected abstract string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters);

    public abstract DataTypeDefinition GetTableColumnDefaultType(Morph.DataServices.ColumnType columnType);

    protected abstract DataType[] _GetDataTypes();

    protected abstract string _GetExtendedColumnType(
        DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null,
        int? datetimePrecision = null);

    public string GetDisplayName() {
        return ContractsUtil.GetDisplayName(GetType());
    }

    /// <summary>
    /// Doubles any close delimiter inside the name before wrapping, so the delimiter can't end the
    /// identifier early; with delimiter '"', a"b becomes "a""b". A null closeDelimiter reuses
    /// openDelimiter.
    /// </summary>
    public string WrapNameWith(string name, bool escapeDelimiters, string openDelimiter, string? closeDelimiter = null) {
        closeDelimiter ??= openDelimiter;
        if (escapeDelimiters) {
            name = name.Replace(closeDelimiter, closeDelimiter + closeDelimiter);
        }
        return openDelimiter + name + closeDelimiter;
    }

    /// <summary>
    /// Schema-qualifies only when the schema is non-empty; both parts go through WrapName
    /// separately, so a table with schema s and name t becomes wrapped(s).wrapped(t).
    /// </summary>
    public string WrapDbTableName(DbTable table) {
        var result = WrapName(table.Name);
        if (! string.IsNullOrEmpty(table.Schema)) {
            result = WrapName(table.Schema) + "." + result;
        }
        return result;
    }

    /// <summary>
    /// Returns only the wrapped column name, with no table prefix; the key-matching WHERE builders
    /// rely on this unqualified form.
    /// </summary>
    public string WrapColumnName(DbColumn column) {
        return WrapName(column.Name);
    }

    public string WrapColumnName(DbTable table, string columnName) {
        return WrapDbTableName(table) + "." + WrapName(columnName);
    }

    /// <summary>
    /// Splits on '.' and accepts one or two non-blank parts: "dbo.Orders" gives schema dbo and name
    /// Orders, "Orders" gives an empty schema, while "a.b.c", ".x" or "x." throw. Each part is
    /// checked with ValidateQuotedIdentifier before the DbTable is built.
    /// </summary>
    public DbTable ParseTableName(string tableName) {
        if (tableName == null) {
            throw new NullReferenceException("tableName");
        }
        if (string.IsNullOrWhiteSpace(tableName)) {
            throw new Exception("tableName can not be empty string");
        }
        var parts = tableName.Split('.');
        if (parts.Length > 2 || string.IsNullOrWhiteSpace(parts[0]) 
                             || parts.Length > 1 && string.IsNullOrWhiteSpace(parts[1])) {
            throw new Exception($"Table name \"{tableName}\" is incorrect (too many parts or empty part)");
        }
        string tableSchema, tableNameWithoutSchema;
        for(var i = 0; i < parts.Length; i++) ValidateQuotedIdentifier(parts[i]);
        if (parts.Length == 2) {
            tableSchema            = parts[0];
            tableNameWithoutSchema = parts[1];
        }
        else {
            tableSchema            = string.Empty;
            tableNameWithoutSchema = parts[0];
        }
        return new DbTable(tableSchema, tableNameWithoutSchema);
    }

    /// <summary>
    /// Doubles embedded single quotes unless escapeQuotes is false, then wraps the text with
    /// StringUtil.InQuotes; O'Brien becomes O''Brien before wrapping.
    /// </summary>
    public virtual string TextLiteral(string text, bool escapeQuotes = true) {
        if (escapeQuotes) {
            text = text.Replace("'", "''");
        }
        return StringUtil.InQuotes(text);
    }

    /// <summary>
    /// Escapes LIKE pattern characters by putting them in brackets. '[' must be escaped first: "5%"
    /// gives "5[%]" only in this order, while the reverse order would turn the new bracket into
    /// "[[]%]". The '_' wildcard is not changed here.
    /// </summary>
    public virtual string EscapeForLike(string text) {
        return text
            .Replace("[", "[[]") // characters must stay in this order
            .Replace("%", "[%]")
            ;
    }

    /// <summary>
    /// Formats the number with DateLiteralFormat through ContractsUtil.FormatNumberAsDateUnsafe;
    /// when that gives null, no literal is built and null is returned.
    /// </summary>
    public string? DateLiteral(decimal oadate) {
        var date = ContractsUtil.FormatNumberAsDateUnsafe(oadate, DateLiteralFormat);
        return date != null ? DateLiteral(date) : null;
    }

    /// <summary>
    /// Same as the date overload, but uses DateTimeLiteralFromat and the string DateTimeLiteral, so
    /// fractional seconds are kept.
    /// </summary>
    public string? DateTimeLiteral(decimal oadate) {
        var date = ContractsUtil.FormatNumberAsDateUnsafe(oadate, DateTimeLiteralFromat);
        return date != null ? DateTimeLiteral(date) : null; 
    }

    /// <summary>
    /// Base form just puts the preformatted text in single quotes with no escaping; dialects that
    /// need typed date literals override it.
    /// </summary>
    public virtual string DateLiteral(string date) {
        return "'" + date + "'";
    }

    public virtual string DateTimeLiteral(string date) {
        return "\'" + date + "'";
    }

    // evaluates to date with hh:mm:ss part cut off
    public virtual string CastDateTimeWithTruncation(string expression) {
        // Keeps the date part of the expression by casting it to DATE.
        return "CAST(" + expression + " AS DATE)";
    }

    /// <summary>
    /// Adds half a day before casting to DATETIME, which assumes the expression is a day-based
    /// number; for example 45000.75 becomes 45001.25 before the cast.
    /// </summary>
    public virtual string CastDateTimeWithRounding(string expression) {
        return "CAST((" + expression + " + 0.5) AS DATETIME)";
    }

    /// <summary>
    /// All cell-to-literal conversion in this class goes through here, always in LiteralsGenerator
    /// Strict mode and with this dialect passed in for its literal rules.
    /// </summary>
    public string CellToLiteral(Cell cell, DbColumnType columnType) {
        return LiteralsGenerator.CellToLiteral(this, cell, columnType, LiteralsGenerator.Mode.Strict);
    }

    /// <summary>
    /// Base dialect returns a plain NULL; overrides can return a NULL cast to the column's type,
    /// which CastLiteralIfNull and the union-table builder use.
    /// </summary>
    public virtual string CastedNullLiteral(DbColumnType columnType) {
        return "NULL";
    }

    /// <summary>
    /// Only the exact text "NULL" is replaced; every other literal, including lower-case null, is
    /// returned unchanged.
    /// </summary>
    public virtual string CastLiteralIfNull(string literal, DbColumnType columnType) {
        if (literal == "NULL") {
            return CastedNullLiteral(columnType);
        }
        return literal;
    }

    // SELECT 

    #region --- SELECT ---

    public string GenerateExpression(SqlQueryModel model, SqlSelectItem selectItem) {
        // Only Expression items carry SQL text; the text is looked up in model.Expressions by the
        // item's Name, and a missing entry throws instead of producing an empty expression.
        if (selectItem.Type != SqlSelectItemType.Expression) {
            throw new ArgumentException("Expected Expression select item type");
        }
        var expressionObj = model.Expressions.FindByKey(selectItem.Name);
        if (expressionObj == null) {
            throw new Exception($"Expression {selectItem.Name} not found in model.Expressions");
        }
        return expressionObj.Expression;
    }

    // may use model if aggregated column is an expression
    public string GenerateAggregationExpression(SqlQueryModel model, SqlSelectItem selectItem) {
        // Rejects items with no aggregation, then wraps either the wrapped column name or the
        // looked-up expression text in the aggregate function; an item Price with Sum gives
        // SUM(wrapped Price).
        if (selectItem.Aggregation == SqlAggregationType.None) {
            throw new Exception((selectItem.Type == SqlSelectItemType.Column ? "Plain column" : "Calculated field")
                + " " + WrapName(selectItem.Name) + " should have non-null SqlAggregationType.");
        }
        if (selectItem.Type == SqlSelectItemType.Column) {
            return GenerateAggregationExpression(WrapName(selectItem.Name), selectItem.Aggregation);
        }
        if (selectItem.Type == SqlSelectItemType.Expression) {
            return GenerateAggregationExpression(GenerateExpression(model, selectItem), selectItem.Aggregation);
        }
        throw new UnsupportedEnumValueException(selectItem.Type);
    }

    /// <summary>
    /// Maps each aggregation to its SQL function around the given text; None returns the text
    /// unchanged, and any value not listed throws UnsupportedEnumValueException.
    /// </summary>
    public virtual string GenerateAggregationExpression(string aggregatedExpression, SqlAggregationType aggregationType) {
        switch (aggregationType) {
            case SqlAggregationType.None:
                return aggregatedExpression;
            case SqlAggregationType.Count:
                return "COUNT(" + aggregatedExpression + ")";
            case SqlAggregationType.CountDistinct:
                return "COUNT(DISTINCT " + aggregatedExpression + ")";
            case SqlAggregationType.Sum:
                return "SUM(" + aggregatedExpression + ")";
            case SqlAggregationType.Avg:
                return "AVG(" + aggregatedExpression + ")";
            case SqlAggregationType.Min:
                return "MIN(" + aggregatedExpression + ")";
            case SqlAggregationType.Max:
                return "MAX(" + aggregatedExpression + ")";
            default:
                throw new UnsupportedEnumValueException(aggregationType);
        }
    }

    // may use model
    public string GenerateColumnExpression(SqlQueryModel model, SqlSelectItem selectItem) {
        // Aggregates and expressions are aliased with their own wrapped name, so the result column
        // keeps the item's name: a Sum over Price gives SUM(wrapped Price) AS wrapped Price. Plain
        // columns are emitted without an alias.
        if (selectItem.Aggregation != SqlAggregationType.None) {
            return GenerateAggregationExpression(model, selectItem) + " AS " + WrapName(selectItem.Name);
        }
        if (selectItem.Type == SqlSelectItemType.Column) {
            return WrapName(selectItem.Name);
        }
        if (selectItem.Type == SqlSelectItemType.Expression) {
            return GenerateExpression(model, selectItem) + " AS " + WrapName(selectItem.Name);
        }
        throw new UnsupportedEnumValueException(selectItem.Type);
    }

    /// <summary>
    /// Hook that lets a dialect rewrite a batch of several statements in place; the base leaves the
    /// builder unchanged.
    /// </summary>
    public virtual void WrapMultipleSqlStatementsIfRequired(System.Text.StringBuilder sb) {
        // do nothing by default
    }

    public string GenerateSql(Query query, ParameterCollection parameters, MetaDataset metadataset, bool insertParameters) {
        // Query-builder queries are rendered from their model; any other query type keeps its
        // stored Statement, and parameter values are inlined only when insertParameters is true.
        if (query.QueryType == QueryType.QueryBuilder) {
            return GenerateSql(new SqlQueryModelWrapper(query.Model, parameters, metadataset), insertParameters);
        }
        if (insertParameters) {
            return InsertParameters(parameters, query.Statement);
        }
        else {
            return query.Statement;
        }
    }

    public string GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters) {
        // A model with no select items yields an empty string rather than an invalid "SELECT FROM
        // ...".
        if (modelWrapper.Model.SelectItems.Count == 0) {
            return string.Empty;
        }
        // Row validation runs only when the model does not select all rows, and only the first
        // collected error is reported as the exception message.
        if (!modelWrapper.Model.SelectAllRows) {
            var errors = new ErrorCollection();
            modelWrapper.Model.ValidateRows(errors, modelWrapper.Parameters);
            if (errors.Any()) {
                throw new Exception(errors.First().Message);
            }
        }
        var sql = this._GenerateSql(modelWrapper, insertParameters);
        if (insertParameters) {
            // Inlining runs on the complete SQL from _GenerateSql, so placeholders in any clause
            // are replaced.
            sql = InsertParameters(modelWrapper.Parameters, sql);
        }
        return sql;
    }

    public string InsertParameters(ParameterCollection parameters, string sql) {
        // Each parameter's value is turned into a literal of this dialect by
        // LiteralsGenerator.ParameterToLiteralValue and placed into the text by the collection's
        // InsertInText.
        return parameters.InsertInText(sql, true, p => LiteralsGenerator.ParameterToLiteralValue(this, p));
    }

    protected string GetTableName(SqlQueryModelWrapper modelWrapper) {
        // The table comes from the wrapper's full name, so schema qualification follows
        // WrapDbTableName.
        var table = modelWrapper.GetFullTableName();
        return WrapDbTableName(table);
    }

    protected string GetFrom(SqlQueryModelWrapper modelWrapper) {
        // Leading space lets the clause be appended directly after the column list.
        return " FROM " + GetTableName(modelWrapper);
    }

    protected string GetSelect(SqlQueryModel model) {
        var result = "SELECT ";
        // DISTINCT is added right after SELECT; the trailing space leaves room for an optional TOP
        // clause or the column list.
        if (model.UseDistinct) {
            result += "DISTINCT ";
        }
        return result;
    }

    protected string GetSelectColumns(SqlQueryModel model) {        
        // Items are joined with ", " in model order, each rendered by GenerateColumnExpression; no
        // items gives an empty string.
        if (model.SelectItems.Any()) {
            var result = string.Empty;
            foreach (var selectItem in model.SelectItems) {
                if (!string.IsNullOrWhiteSpace(result)) {
                    result += ", ";
                }
                result += GenerateColumnExpression(model, selectItem);
            }
            return result;
        }
        else {
            return string.Empty;
        }
    }

    protected string GetSelectColumns(SqlQueryModelWrapper modelWrapper, string additionalColumns) {
        var model = modelWrapper.Model;
        if (string.IsNullOrEmpty(additionalColumns)) {
            return GetSelectColumns(model);
        }
        // Extra columns need a base list: with no select items it becomes wrappedTable.* so that
        // wrappedTable.*, extra is still valid SQL.
        var list = model.SelectItems.Any() ? GetSelectColumns(model) : GetTableName(modelWrapper) + ".*"; 
        return list + ", " + additionalColumns;
    }

    public string GetWhereConditions(SqlQueryModelWrapper modelWrapper, bool insertParameters, bool indentFirstLevel) {
        // A condition type other than ConditionBuilder means Where holds ready SQL text, which is returned
        // verbatim without the generator.
        if (modelWrapper.Model.WhereConditionType != ConditionType.ConditionBuilder) {
            return modelWrapper.Model.Where;
        }
        // Builds WHERE text from the condition tree; generateForHaving false selects the WHERE
        // side of ConditionsGenerator.
        var conditionsGenerator = new ConditionsGenerator(
            this, modelWrapper, generateForHaving: false, insertParameters: insertParameters, indentFirstLevel);
        return conditionsGenerator.Generate();
    }

    public string GetWhere(SqlQueryModelWrapper model, bool insertParameters) {
        // The " WHERE " keyword is added only for non-empty conditions, so a model without
        // conditions adds nothing to the statement.
        var conditions = GetWhereConditions(model, insertParameters, true);
        if (string.IsNullOrEmpty(conditions)) {
            return string.Empty;
        }
        return " WHERE " + conditions;
    }

    protected string GetGroupBy(SqlQueryModel model) {
        // GROUP BY is emitted only when at least one item is aggregated, and then lists every
        // non-aggregated item. With Region plain and SUM(Sales), the result is " GROUP BY wrapped
        // Region". If every item is aggregated, nothing is emitted.
        if (model.SelectItems.Any(si => si.Aggregation != SqlAggregationType.None)) {
            var columnsToGroupBy = model.SelectItems.Where(si => si.Aggregation == SqlAggregationType.None);
            if (columnsToGroupBy.Any()) {
                var groupByColumns = string.Empty;
                foreach (var selectItem in columnsToGroupBy) {
                    if (!string.IsNullOrEmpty(groupByColumns)) {
                        groupByColumns += ", ";
                    }
                    switch (selectItem.Type) {
                        case SqlSelectItemType.Column:
                            groupByColumns += WrapName(selectItem.Name);
                            break;
                        case SqlSelectItemType.Expression:
                            if (IsExpressionAliasInGroupByAndHavingRequired) {
                                groupByColumns += WrapName(selectItem.Name);
                            }
                            else {
                                groupByColumns += GenerateExpression(model, selectItem);
                            }
                            break;
                        default:
                            throw new UnsupportedEnumValueException(selectItem.Type);
                    }
                }
                return " GROUP BY " + groupByColumns;
            }
        }
        return string.Empty;
    }

    public string GetHavingConditions(SqlQueryModelWrapper modelWrapper, bool insertParameters, bool indentFirstLevel) {
        // Same split as GetWhereConditions: non-builder HAVING text is returned verbatim,
        // otherwise ConditionsGenerator runs in HAVING mode.
        if (modelWrapper.Model.HavingConditionType != ConditionType.ConditionBuilder) {
            return modelWrapper.Model.Having;
        }
        var conditionsGenerator = new ConditionsGenerator(
            this, modelWrapper, generateForHaving: true, insertParameters: insertParameters, indentFirstLevel);
        return conditionsGenerator.Generate();
    }

    public string GetHaving(SqlQueryModelWrapper modelWrapper, bool insertParameters) {
        var conditions = GetHavingConditions(modelWrapper, insertParameters, true);
        if (string.IsNullOrEmpty(conditions)) {
            return string.Empty;
        }
        return " HAVING " + conditions;
    }

    protected string GetOrderByColumns(SqlQueryModel model) {
        // Sorted items appear in model order, not in a separate sort-priority order.
        var columnsToOrderBy = model.SelectItems.Where(si => si.SortOrder != SqlSortOrder.None);
        if (columnsToOrderBy.Any()) {
            var orderByColumns = string.Empty;
            foreach (var selectItem in columnsToOrderBy) {
                if (!string.IsNullOrEmpty(orderByColumns)) {
                    orderByColumns += ", ";
                }
                // Plain columns, or any item when the dialect accepts aliases, are ordered by
                // wrapped name; otherwise the aggregate or expression SQL is repeated because the
                // alias can't be referenced.
                if (selectItem.IsPlainColumn || IsExpressionAliasInOrderBySupported) {
                    orderByColumns += WrapName(selectItem.Name);
                }
                else if (selectItem.Aggregation != SqlAggregationType.None) {
                    orderByColumns += GenerateAggregationExpression(model, selectItem);
                }
                else {
                    orderByColumns += GenerateExpression(model, selectItem);
                }
                // Any sort order other than Ascending is written as DESC.
                orderByColumns += " " + (selectItem.SortOrder == SqlSortOrder.Ascending ? "ASC" : "DESC");
            }
            return " ORDER BY " + orderByColumns;
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Three row-limit syntaxes for subclasses to choose from. For a limit of 10 this gives "
    /// OFFSET 0 ROWS FETCH FIRST 10 ROWS ONLY"; GetLimit gives " LIMIT 10"; GetTop gives "TOP 10 ".
    /// A null limit gives an empty string.
    /// </summary>
    protected string GetFetchFirstRows(SqlQueryModelWrapper modelWrapper) {
        var rows = modelWrapper.GetRowsLimit();
        if (rows != null) {
            return " OFFSET 0 ROWS FETCH FIRST " + rows + " ROWS ONLY";
        }
        else {
            return string.Empty;
        }
    }

    protected string GetLimit(SqlQueryModelWrapper modelWrapper) {
        var rows = modelWrapper.GetRowsLimit();
        if (rows != null) {            
            return " LIMIT " + rows;
        }
        else {
            return string.Empty;
        }
    }

    protected string GetTop(SqlQueryModelWrapper modelWrapper) {
        var rows = modelWrapper.GetRowsLimit();
        if (rows != null) {            
            // Unlike the other two, this fragment has no leading space and ends with one, so the
            // column list can follow it directly.
            return "TOP " + rows + " ";
        }
        else {
            return string.Empty;
        }
    } 

    #endregion

    public string GenerateRowsCountQuery(DbTable table) {
        // Counts every row with no filter; the table name is wrapped and schema-qualified as in
        // WrapDbTableName.
        return "SELECT COUNT(*) FROM " + WrapDbTableName(table);
    }

    public string GenerateSelectConstantsQuery(string[] literals) {
        var sb = new System.Text.StringBuilder();
        this.GenerateSelectConstantsQuery(sb, literals);
        return sb.ToString();
    }

    /// <summary>
    /// Writes SELECT lit1, lit2 ...; when columnNames is given, each literal gets AS with the
    /// wrapped name at the same index, so columnNames must be at least as long as literals.
    /// SelectConstantsTable, when set, adds a FROM clause.
    /// </summary>
    public void GenerateSelectConstantsQuery(System.Text.StringBuilder sb, string[] literals, string[]? columnNames = null) {
        
        sb.Append("SELECT ");
        for (var i = 0; i < literals.Length; i++) {
            if (i > 0) {
                sb.Append(", ");
            }
            sb.Append(literals[i]);
            if (columnNames != null) {
                sb.Append(" AS ");
                sb.Append(WrapName(columnNames[i]));
            }
        }
        if (SelectConstantsTable != null) {
            sb.Append(" FROM ");
            sb.Append(SelectConstantsTable);
        }
    }

    /// <summary>
    /// Builds an inline table as SELECTs of literal rows joined by UNION ALL. Column aliases are
    /// written only on the first SELECT, which names the result columns. With CastNullsInFirstRow
    /// and rows [1, NULL] and [2, NULL], only the first row's NULL becomes CastedNullLiteral(type).
    /// </summary>
    public string GenerateSelectUnionTable(string[] columnNames, DbColumnType[] columnTypes, string[][] rows) {
        var sb = new System.Text.StringBuilder();
        if (SelectUnionNullsHandling == SelectUnionNullsHandlingMode.AddZeroLengthResult) {
            // The zero-length mode writes a typed all-NULL row with the column names and WHERE
            // false, so the column types and names come from this row instead of the data rows.
            var nullLiterals = Array.ConvertAll(
                columnTypes, columnType => CastLiteralIfNull("NULL", columnType));
            GenerateSelectConstantsQuery(sb, nullLiterals, columnNames);
            sb.Append(" WHERE false");
        }
        for (var i = 0; i < rows.Length; i++) {
            var isFirstRow = i == 0;
            var castNulls = SelectUnionNullsHandling == SelectUnionNullsHandlingMode.CastNullsInFirstRow &&  isFirstRow
                            || SelectUnionNullsHandling == SelectUnionNullsHandlingMode.CastNullsInAllRows;
            var row = rows[i];
            if (castNulls) {
                // Each NULL literal is cast with the type of its column index; columnTypes must be
                // as long as every row.
                row = row.Select((string literal, int col) => CastLiteralIfNull(literal, columnTypes[col])).ToArray();
            }
            string[]? columnNamesNotNull = null;
            if (isFirstRow && SelectUnionNullsHandling != SelectUnionNullsHandlingMode.AddZeroLengthResult) {
                columnNamesNotNull = columnNames;
            }
            if (!isFirstRow) {
                sb.Append(" UNION ALL ");
            }
            this.GenerateSelectConstantsQuery(sb, row, columnNamesNotNull);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Produces CREATE [TempTableKeyword] TableKeyword [IF NOT EXISTS] table (name type, ...).
    /// Asking for IF NOT EXISTS on a dialect without it throws instead of emitting the clause.
    /// </summary>
    public string GenerateCreateTableCommand(DbTableDefinition tableDefinition, bool ifNotExists, bool temporary = false) {
        if (ifNotExists && !IsCreateTableIfNotExistsSupported) {
            throw new ArgumentException("ifNotExists:true provided for " + GetType().Name 
                    + " which does not support IF NOT EXISTS.", nameof(ifNotExists));
        }
        var sb = new System.Text.StringBuilder("CREATE ");
        if (temporary) {
            sb.Append(TempTableKeyword); sb.Append(' ');
        }
        sb.Append(TableKeyword); sb.Append(' ');
        if (ifNotExists) {
            sb.Append("IF NOT EXISTS ");
        }
        sb.Append(WrapDbTableName(tableDefinition.Name)); sb.Append(' ');
        // Each column is a (name, SQL type text) pair. The name is validated and wrapped, while
        // the type text is written as given. Validation runs lazily when string.Join enumerates
        // the sequence.
        var columns = tableDefinition.Columns.Select((column) => {
            ValidateQuotedIdentifier(column.Item1);
            return WrapName(column.Item1) + " " + column.Item2;
        });
        sb.Append("(");
        sb.Append(string.Join(", ", columns));
        sb.Append(")");
        return sb.ToString();
    }

    /// <summary>
    /// Builds a query model that selects the listed columns from the source table and renders it
    /// without parameter inlining as the view body.
    /// </summary>
    public virtual string GenerateCreateViewCommand(DbTable view, DbTable sourceTable, List<string> columns) {
        var query = new SqlQueryModel();
        query.TableName = new(sourceTable.ToString());
        query.SelectItems.AddRange(columns.Select((column) => new SqlSelectItem(column)));
        var modelWrapper = new SqlQueryModelWrapper(query);
        return "CREATE VIEW " + WrapDbTableName(view) + " AS " + this.GenerateSql(modelWrapper, false);
    }

    public virtual string GenerateDropTableCommand(DbTable table, bool ifExists) {        
        // Throws before writing any SQL when IF EXISTS is requested from a dialect that lacks it;
        // the result ends with a space after the table name.
        if (ifExists && !IsDropTableIfExistsSupported) {
            throw new ArgumentException("ifExisits:true provided for " + GetType().Name 
                    + " which does not support IF EXISTS.", nameof(ifExists));
        }
        var sb = new System.Text.StringBuilder("DROP TABLE ");
        if (ifExists) {
            sb.Append("IF EXISTS ");
        }
        sb.Append(WrapDbTableName(table)); sb.Append(' ');
        return sb.ToString();
    }

    public virtual string GenerateDropViewCommand(DbTable view) {
        return "DROP VIEW " + WrapDbTableName(view);
    }

    /// <summary>
    /// Each column comment becomes its own statement ending in ";" and a newline; an empty
    /// dictionary gives an empty string.
    /// </summary>
    public virtual string GenerateAddCommentsToColumnsCommand(DbTable table, Dictionary<string, string> comments) {
        var sb = new System.Text.StringBuilder();
        foreach (var pair in comments) {
            sb.Append(this.GenerateAddCommentToColumnCommand(table, pair.Key, pair.Value));
            sb.AppendLine(";");
        }
        return sb.ToString();
    }

    /// <summary>
    /// The comment text is quoted through TextLiteral, so single quotes inside it are doubled.
    /// </summary>
    public virtual string GenerateAddCommentToColumnCommand(DbTable table, string columnName, string comment) {
        var sb = new System.Text.StringBuilder("COMMENT ON COLUMN ");
        sb.Append(WrapColumnName(table, columnName));
        sb.Append(" IS ");
        sb.Append(TextLiteral(comment));
        return sb.ToString();
    }

    /// <summary>
    /// The literals go into VALUES in the given order with no column list, so they must match the
    /// table's column order and count.
    /// </summary>
    public string GenerateInsertRowCommand(DbTable table, params string[] literals) {
        return "INSERT INTO " + WrapDbTableName(table) + " VALUES (" + string.Join(", ", literals) + ")";
    }

    /// <summary>
    /// Converts the inclusive row range to literal rows, then joins them with the dialect's
    /// _GenerateInsertCommand, which a subclass may override.
    /// </summary>
    public string GenerateInsertCommand(InsertCommandData insertData, int firstRow, int lastRow) {
        var rows = _GenerateInsertCommandRowsWithLiterals(insertData, firstRow, lastRow);
        return _GenerateInsertCommand(insertData.QuotedTableName, insertData.QuotedColumnList, rows);
    }

    /// <summary>
    /// Same INSERT shape as GenerateInsertCommand, but rows hold placeholders numbered across the
    /// whole command instead of literals.
    /// </summary>
    public string GenerateParametrizedInsertCommand(string tableName, string columnsList, int rowsNumber, int colsNumber, bool useOdbcPlaceholder) {
        var rows = _GenerateInsertCommandRowsWithPlaceholders(rowsNumber, colsNumber, useOdbcPlaceholder);
        return _GenerateInsertCommand(tableName, columnsList, rows);
    }

    /// <summary>
    /// The base dialect sets no limit on parameters per command.
    /// </summary>
    public virtual int MaxParametersPerCommand { get { return int.MaxValue; } }

    public virtual bool IsInsertIfAbsentSupported { get { return false; } }

    /// <summary>
    /// Returns whatever the dialect's _GenerateInsertIfAbsentCommand returns; the base version
    /// always throws NotSupportedException.
    /// </summary>
    public string? GenerateParametrizedInsertIfAbsentCommand(string tableName, string columnsList, int rowsNumber, int colsNumber, bool useOdbcPlaceholder, string keyColumn) {
        var rows = _GenerateInsertCommandRowsWithPlaceholders(rowsNumber, colsNumber, useOdbcPlaceholder);
        return _GenerateInsertIfAbsentCommand(tableName, columnsList, rows, keyColumn);
    }

    protected virtual string? _GenerateInsertIfAbsentCommand(string tableName, string columnsList, string[] rows, string keyColumn) {
        throw new NotSupportedException(GetType().Name + " does not support InsertIfAbsent (upsert). Column " + keyColumn);
    }

    /// <summary>
    /// Helper for dialects that support ON CONFLICT: a normal multi-row INSERT followed by ON
    /// CONFLICT (keyColumn) DO NOTHING. keyColumn is written as given, without wrapping.
    /// </summary>
    protected string? _GenerateInsertOnConflictDoNothingCommand(string tableName, string columnsList, string[] rows, string keyColumn) {
        var sb = new System.Text.StringBuilder();
        sb.Append(this._GenerateInsertCommand(tableName, columnsList, rows));
        sb.Append(" ON CONFLICT (");
        sb.Append(keyColumn);
        sb.Append(") DO NOTHING");
        return sb.ToString();
    }

    /// <summary>
    /// Writes INSERT INTO t (cols) VALUES (r1), (r2), ... with each row already joined by commas;
    /// an empty rows array leaves "VALUES ()".
    /// </summary>
    protected virtual string _GenerateInsertCommand(string tableName, string columnsList, string[] rows) {
        var sb = new System.Text.StringBuilder("INSERT INTO ");
        sb.Append(tableName);
        sb.Append(" (");
        sb.Append(columnsList);
        sb.Append(") VALUES (");
        for (var i = 0; i < rows.Length; i++) {
            if (i > 0) {
                sb.Append("), (");
            }
            sb.Append(rows[i]);
        }
        sb.Append(')');
        return sb.ToString();
    }

    /// <summary>
    /// Form for dialects that insert from SELECT ... UNION ALL: every row becomes SELECT r plus the
    /// optional suffix padded with spaces; a null or blank suffix is skipped.
    /// </summary>
    protected static string _GenerateInsertCommandWithUnion(string tableName, string columnsList, string[] rows, string? selectSuffix) {
        var selectSuffixWithParentheses = !string.IsNullOrWhiteSpace(selectSuffix) ? " " + selectSuffix + " " : null;
        var sb = new System.Text.StringBuilder("INSERT INTO ");
        sb.Append(tableName);
        sb.Append(" (");
        sb.Append(columnsList);
        sb.Append(") ");
        for (var i = 0; i < rows.Length; i++) {
            if (i > 0) {
                sb.Append(" UNION ALL ");
            }
            sb.Append("SELECT ");
            sb.Append(rows[i]);
            if (selectSuffixWithParentheses != null) {
                sb.Append(selectSuffixWithParentheses);
            }
        }
        return sb.ToString();
    }

    protected string[] _GenerateInsertCommandRowsWithLiterals(InsertCommandData insertData, int firstRow, int lastRow) {
        // The range is inclusive, so rows 5..7 produce three strings stored at indexes 0..2;
        // firstRow greater than lastRow throws.
        if (firstRow > lastRow) {
            throw new ArgumentException("First row should be <= last row.");
        }
        var dataset = insertData.Dataset;
        var columnMappings = insertData.ColumnMappings;
        var rows = new string[lastRow - firstRow + 1];
        var sb = new System.Text.StringBuilder();
        // The zero-length helper row doesn't fit an INSERT row list, so that mode is refused when
        // inserts use SELECT UNION.
        if (IsInsertUsesSelectUnionQuery && SelectUnionNullsHandling == SelectUnionNullsHandlingMode.AddZeroLengthResult) {
            throw new NotSupportedException("Option \"Add zero length result\" not supported for insert queries.");
        }
        for (var row = firstRow; row <= lastRow; row++) {
            var isFirstRow = row == firstRow;
            // NULL casting applies only when inserts are built as SELECT UNION, and then follows
            // the same first-row or all-rows rule as GenerateSelectUnionTable.
            var castNulls = IsInsertUsesSelectUnionQuery 
                            && (SelectUnionNullsHandling == SelectUnionNullsHandlingMode.CastNullsInFirstRow && isFirstRow 
                                || SelectUnionNullsHandling == SelectUnionNullsHandlingMode.CastNullsInAllRows);
            sb.Clear();
            for (var col = 0; col < columnMappings.Length; col++) {
                if (col > 0) {
                    sb.Append(", ");
                }
                // Each target column reads the dataset field named by its mapping's FieldIndex and
                // converts it with the mapping's column type.
                var cell = dataset.RefCell(columnMappings[col].FieldIndex, row);
                string literal = this.CellToLiteral(cell, columnMappings[col].DbColumnType);
                if (castNulls) {
                    literal = CastLiteralIfNull(literal, columnMappings[col].DbColumnType);
                }
                sb.Append(literal);
            }
            rows[row - firstRow] = sb.ToString();
        }
        return rows;
    }

    protected string[] _GenerateInsertCommandRowsWithPlaceholders(int rowsNumber, int colsNumber, bool useOdbcPlaceholder) {
        var rows = new string[rowsNumber];
        var sb = new System.Text.StringBuilder();
        for (var row = 0; row < rowsNumber; row++) {
            sb.Clear();
            for (var col = 0; col < colsNumber; col++) {
                if (col > 0) {
                    sb.Append(", ");
                }
                if (useOdbcPlaceholder) {
                    sb.Append('?');
                }
                else {
                    sb.Append(this.ParameterPlaceholderPrefix);
                    sb.Append(row * colsNumber + col + 1);
                }
            }
            rows[row] = sb.ToString();
        }
        return rows;
    }

    /// <summary>
    /// The target table gets the alias temp, which is passed as the qualifier to
    /// GenerateSubqueryForExistsCondition; the final ')' closes the EXISTS opened there.
    /// </summary>
    public string GenerateSelectWhereExistsQuery(DbTable targetTable, DbTable secondTable,
        IList<string> columnsToSelect, Dictionary<string, DbColumn> columnsToMatch, bool matchNulls
    ) {
        var targetTableWrapped = WrapDbTableName(targetTable);
        var secondTableWrapped = WrapDbTableName(secondTable);

        var sb = new System.Text.StringBuilder("SELECT ");
        sb.Append(string.Join(", ", columnsToSelect.Select(this.WrapName)));
        sb.Append(" FROM ");
        sb.Append(targetTableWrapped);
        sb.AppendLine(" temp WHERE ");
        sb.Append(GenerateSubqueryForExistsCondition("temp", secondTableWrapped, columnsToMatch, matchNulls));
        sb.Append(')');
        return sb.ToString();
    }

    /// <summary>
    /// Turns rows firstRow..lastRow of the dataset into an inline UNION ALL table and matches the
    /// target against it with EXISTS. Every dataset field name must be a key of columnsToMatch, or
    /// the dictionary indexer throws.
    /// </summary>
    public string GenerateSelectWhereExistsWithUnionQuery(DbTable targetTable, Dataset secondTable, int firstRow, int lastRow,
        Dictionary<string, DbColumn> columnsToMatch, IList<string> columnsToSelect, bool matchNulls
    ) {
        var targetTableWrapped = WrapDbTableName(targetTable);

        var sb = new System.Text.StringBuilder("SELECT ");
        sb.Append(string.Join(", ", columnsToSelect.Select(this.WrapName)));
        sb.Append(" FROM ");
        sb.Append(targetTableWrapped);
        sb.AppendLine(" temp WHERE ");

        var columnNames = new string[secondTable.Width];
        var columnTypes = new DbColumnType[secondTable.Width];
        var rowsNo = lastRow - firstRow + 1;
        var rows = new string[rowsNo][];
        for (var row = 0; row < rowsNo; row++) {
            rows[row]      = new string[secondTable.Width];
            for (var col = 0; col < secondTable.Width; col++) {
                var cell = secondTable.RefCell(col, firstRow + row);
    
                var columnName   = secondTable.Fields[col].Name;
                var columnToMatch = columnsToMatch[columnName];
                // Column names and types are taken once, from the first generated row, and drive
                // aliasing and NULL casting in GenerateSelectUnionTable.
                if (row == 0) {
                    columnNames[col] = columnName;
                    columnTypes[col] = columnToMatch.DataType;
                }
                rows[row][col] = CellToLiteral(cell, columnToMatch.DataType);
            }
        }
        var subqueryTable = GenerateSelectUnionTable(columnNames, columnTypes, rows);
        var subquery = GenerateSubqueryForExistsCondition("temp", "(" + subqueryTable + ")", columnsToMatch, matchNulls);

        sb.Append(subquery);
        sb.Append(')');
        return sb.ToString();
    }

    /// <summary>
    /// Writes EXISTS (SELECT * FROM second aux WHERE ((t.a = aux.k) AND ...)) without the last ')',
    /// which callers append. Each dictionary key is the second table's column and its value's Name
    /// is the target column.
    /// </summary>
    protected string GenerateSubqueryForExistsCondition(string wrappedTargetTableName, string wrappedSecondTableName,
            Dictionary<string, DbColumn> columnsToMatch, bool matchNulls) {
        // Null-safe matching is refused for dialects whose IsNullAllowedInMatching is false,
        // before any SQL is written.
        if (matchNulls && !IsNullAllowedInMatching) {
            throw new Exception($"Dialect {GetType().Name} does not allow NULLs in such matching.");
        }
        var sb = new System.Text.StringBuilder();
        var wrappedSecondTableAlias = WrapName("aux_v_temp");
        sb.AppendLine($"EXISTS (SELECT * FROM {wrappedSecondTableName} {wrappedSecondTableAlias}");
        sb.Append("WHERE (");
        bool isFirstColumn = true;
        foreach (var column in columnsToMatch) {
            string wrappedTargetTableColumnName = wrappedTargetTableName + "." + WrapName(column.Value.Name),
                   wrappedMatchingColumnName    = wrappedSecondTableAlias + "." + WrapName(column.Key);
            
            // For this one dialect and a BIT native type, the second table's side is cast with
            // ::INTEGER before comparing.
            if (column.Value.NativeType == "BIT" && this is PostgreSqlDialect) { 
                wrappedMatchingColumnName += "::INTEGER";
            }

            if (isFirstColumn) {
                isFirstColumn = false;
            }
            else {
                sb.Append(" AND ");
            }
            sb.Append('(');
            if (matchNulls) {
                // GenerateNullSafeComparison supplies the form where two NULLs count as equal; the
                // plain branch uses '=', which never matches NULL.
                sb.Append(GenerateNullSafeComparison(wrappedTargetTableColumnName, wrappedMatchingColumnName));
            }
            else {
                sb.Append(wrappedTargetTableColumnName);
                sb.Append(" = ");
                sb.AppendLine(wrappedMatchingColumnName);
            }
            sb.Append(')');
        }
        sb.Append(')');
        return sb.ToString();
    }

    /// <summary>
    /// WHERE false returns the selected columns' shape with no rows.
    /// </summary>
    public string GenerateSelectZeroRowsQuery(DbTable targetTable, ICollection<string> columnsToSelect) {
        var sb = new System.Text.StringBuilder("SELECT ");
        sb.Append(string.Join(", ", columnsToSelect.Select(this.WrapName)));
        sb.Append(" FROM ");
        sb.AppendLine(WrapDbTableName(targetTable));
        sb.AppendLine(" WHERE false");
        return sb.ToString();
    }

    /// <summary>
    /// Selects target rows whose key columns match any of the key rows in the range, using the
    /// OR-of-AND clause from GenerateKeyRowsWhereClause.
    /// </summary>
    public string GenerateSelectMatchingRowsWithWhereQuery(DbTable targetTable, Dataset keys, ICollection<string> columnsToSelect,
        int firstRow, int lastRow, DbColumn[] columnsToMatch
    ) {
        var sb = new System.Text.StringBuilder("SELECT ");
        sb.Append(string.Join(", ", columnsToSelect.Select(this.WrapName)));
        sb.Append(" FROM ");
        sb.AppendLine(WrapDbTableName(targetTable));
        sb.AppendLine(" WHERE ");
        sb.Append(this.GenerateKeyRowsWhereClause(keys, firstRow, lastRow, columnsToMatch));
        return sb.ToString();
    }

    /// <summary>
    /// Deletes with the same key-row WHERE clause as the matching SELECT above, so both act on the
    /// same rows.
    /// </summary>
    public string GenerateDeleteMatchingRowsWithWhereQuery(DbTable targetTable, Dataset keys,
        int firstRow, int lastRow, DbColumn[] columnsToMatch
    ) {
        var sb = new System.Text.StringBuilder("DELETE FROM ");
        sb.AppendLine(WrapDbTableName(targetTable));
        sb.AppendLine(" WHERE ");
        sb.Append(this.GenerateKeyRowsWhereClause(keys, firstRow, lastRow, columnsToMatch));
        return sb.ToString();
    }

    /// <summary>
    /// Builds one parenthesized AND group per key row, joined by OR. Keys (1, null) and (2, 'x')
    /// over columns a and b give (a = 1 AND b IS NULL) OR (a = 2 AND b = 'x'). Column i of keys
    /// pairs with columnsToMatch[i], so the widths must be equal.
    /// </summary>
    private string GenerateKeyRowsWhereClause(Dataset keys, int firstRow, int lastRow, DbColumn[] columnsToMatch) {
        if (firstRow > lastRow) {
            throw new ArgumentException("First row should be <= last row.");
        }
        if (keys.Width != columnsToMatch.Length) {
            throw new ArgumentException("Mismatch between columnToMatch.Length and keys.Width.");
        }
        // Names are wrapped without a table prefix, so the clause refers to the statement's only
        // table.
        var columnNamesWrapped = Array.ConvertAll(columnsToMatch, c => this.WrapColumnName(c));
        var sb = new System.Text.StringBuilder();

        for (var row = firstRow; row <= lastRow; row++) {
            if (row > firstRow) {
                sb.AppendLine(" OR ");
                sb.AppendLine();
            }
            sb.Append('(');
            for (var col = 0; col < keys.Width; col++) {
                if (col > 0) {
                    sb.Append(" AND ");
                }
                sb.Append(columnNamesWrapped[col]);
                var cell = keys.RefCell(col, row);
                // A missing cell matches with IS NULL because '= NULL' never matches.
                if (cell.IsNothing) {
                    sb.Append(" IS NULL");
                    continue;
                }
                sb.Append(" = ");
                sb.Append(CellToLiteral(cell, columnsToMatch[col].DataType));
            }
            sb.Append(')');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Single-key version that matches with an IN list instead of OR groups; nulls in the key field
    /// are handled by an IS NULL branch.
    /// </summary>
    public string GenerateSelectMatchingRowsWithWhereInQuery(DbTable targetTable, Field keys,
            ICollection<string> columnsToSelect, int firstRow, int lastRow, DbColumn columnToMatch) {
        if (firstRow > lastRow) {
            throw new ArgumentException("First row should be <= last row.");
        }
        if (keys == null) {
            throw new ArgumentNullException(nameof(keys));
        }
        if (columnToMatch == null) {
            throw new ArgumentNullException(nameof(columnToMatch));
        }
        var sb = new System.Text.StringBuilder("SELECT ");
        sb.Append(string.Join(", ", columnsToSelect.Select(this.WrapName)));
        sb.Append(" FROM ");
        sb.AppendLine(WrapDbTableName(targetTable));
        sb.AppendLine(" WHERE ");
        sb.Append(this.GenerateKeyRowsWhereClause(keys, firstRow, lastRow, columnToMatch));
        return sb.ToString();
    }

    public string GenerateDeleteMatchingRowsWithWhereInQuery(DbTable targetTable, Field keys,
        int firstRow, int lastRow, DbColumn columnToMatch) {
        if (firstRow > lastRow) {
            throw new ArgumentException("First row should be <= last row.");
        }
        if (keys == null) {
            throw new ArgumentNullException(nameof(keys));
        }
        if (columnToMatch == null) {
            throw new ArgumentNullException(nameof(columnToMatch));
        }
        var sb = new System.Text.StringBuilder("DELETE FROM ");
        sb.AppendLine(WrapDbTableName(targetTable));
        sb.AppendLine(" WHERE ");
        sb.Append(this.GenerateKeyRowsWhereClause(keys, firstRow, lastRow, columnToMatch));
        return sb.ToString();
    }

    /// <summary>
    /// Collects non-null cells into one IN list and adds IS NULL if any cell is missing. Cells 1,
    /// null, 3 give (col IN (1, 3) OR col IS NULL). All-null cells give (col IS NULL). The IN list
    /// is opened at the first non-null cell, so no empty IN () is written.
    /// </summary>
    internal string GenerateKeyRowsWhereClause(Field keys, int firstRow, int lastRow, DbColumn columnToMatch) {
        if (firstRow > lastRow) {
            throw new ArgumentException("First row should be <= last row.");
        }
        if (keys == null) {
            throw new ArgumentNullException(nameof(keys));
        }
        if (columnToMatch == null) {
            throw new ArgumentNullException(nameof(columnToMatch));
        }
        var sb = new System.Text.StringBuilder();

        bool hasNonNullCells = false, hasNullCells = false;

        sb.Append('(');
        for (var row = firstRow; row <= lastRow; row++) {
            var cell = keys[row];
            if (cell.IsNothing) {
                hasNullCells = true;
                continue;
            }
            if (!hasNonNullCells) { // first non-null cell
                sb.Append(this.WrapColumnName(columnToMatch));
                sb.Append(" IN (");
                hasNonNullCells = true;
            }
            else {
                sb.Append(", ");
            }
            sb.Append(CellToLiteral(cell, columnToMatch.DataType));
        }
        if (hasNonNullCells) {
            sb.Append(')');
        }
        if (hasNullCells) {
            if (hasNonNullCells) {
                sb.Append(" OR ");
            }            
            sb.Append(this.WrapColumnName(columnToMatch));
            sb.Append(" IS NULL");
        }
        sb.Append(')');
        return sb.ToString();
    }

    /// <summary>
    /// Builds one VALUES list straight from the dataset, without the select-union NULL casting that
    /// GenerateInsertCommand applies.
    /// </summary>
    public virtual string GenerateInsertCommandOld(InsertCommandData insertData, int firstRow, int lastRow) {
        return this._GenerateInsertCommandWithMultipleValueRows(insertData, firstRow, lastRow);
    }

    protected virtual string _GenerateInsertCommandWithMultipleValueRows(InsertCommandData insertData, int firstRow, int lastRow) {
        if (firstRow > lastRow) {
            throw new ArgumentException("First row should be <= last row.");
        }
        var sb = new System.Text.StringBuilder();
        for (var row = firstRow; row <= lastRow; row++) {
            if (row > firstRow) {
                sb.Append(", ");
            }
            sb.Append('(');
            this._GenerateInsertCommandRowValues(insertData, row, sb);
            sb.Append(')');
        }
        return "INSERT INTO " + insertData.QuotedTableName + " (" + insertData.QuotedColumnList + ") VALUES " + sb.ToString();
    }

    /// <summary>
    /// Appends the comma-separated literals of one dataset row into the caller's builder, using
    /// each mapping's field index and column type.
    /// </summary>
    protected void _GenerateInsertCommandRowValues(InsertCommandData insertData, int rowNo, System.Text.StringBuilder sb) {
        var dataset = insertData.Dataset;
        var columnMappings = insertData.ColumnMappings;
        for (var colNo = 0; colNo < columnMappings.Length; colNo++) {
            if (colNo > 0) {
                sb.Append(", ");
            }
            var cell = dataset.RefCell(columnMappings[colNo].FieldIndex, rowNo);
            var literal = this.CellToLiteral(cell, columnMappings[colNo].DbColumnType);
            sb.Append(literal);
        }
    }

    /// <summary>
    /// Values come from a single dataset row. Each pair is (column name, dataset column index), and
    /// that index also selects the entry in dbColumnTypes. Empty key or update lists throw, so an
    /// UPDATE is never produced without a SET list or a WHERE clause.
    /// </summary>
    public string GenerateUpdateCommand(DbTable targetTable, Dataset dataset, DbColumnType[] dbColumnTypes, int rowIndex,
            IList<(string, int)> valuesToMatch, IList<(string, int)> valuesToUpdate
    ) {
        if (valuesToMatch.Count == 0) {
            throw new ArgumentException("No keys provided", nameof(valuesToMatch));
        }
        if (valuesToUpdate.Count == 0) {
            throw new ArgumentException("No columns provided", nameof(valuesToUpdate));
        }

        var sb = new System.Text.StringBuilder("UPDATE ");
        sb.Append(WrapDbTableName(targetTable));
        sb.Append(" SET ");

        for (var i = 0; i < valuesToUpdate.Count; i++) {
            var (columnName, columnNo) = valuesToUpdate[i];
            if (i > 0) {
                sb.Append(", ");
            }
            sb.Append(WrapName(columnName));
            sb.Append(" = ");
            sb.Append(CellToLiteral(dataset.RefCell(columnNo, rowIndex), dbColumnTypes[columnNo]));
        }

        sb.Append(" WHERE ");
        for (var i = 0; i < valuesToMatch.Count; i++) {
            var (columnName, columnNo) = valuesToMatch[i];
            if (i > 0) {
                sb.Append(" AND ");
            }
            sb.Append(WrapName(columnName));
            var cell = dataset.RefCell(columnNo, rowIndex);
            // Missing key values are matched with IS NULL; SET values stay as literals, so an
            // update can still assign NULL.
            if (cell.IsNothing) {
                sb.Append(" IS ");
                sb.Append("NULL");
                continue;
            }
            sb.Append(" = ");
            sb.Append(CellToLiteral(cell, dbColumnTypes[columnNo]));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Same statement, but each entry carries its own name, type and cell instead of indexing into
    /// a dataset.
    /// </summary>
    public string GenerateUpdateCommand(DbTable targetTable, (string, DbColumnType, Cell)[] valuesToMatch, (string, DbColumnType, Cell)[] valuesToUpdate) {
        if (valuesToMatch.Length == 0) {
            throw new ArgumentException("No keys provided", nameof(valuesToMatch));
        }
        if (valuesToUpdate.Length == 0) {
            throw new ArgumentException("No columns provided", nameof(valuesToUpdate));
        }
        var sb = new System.Text.StringBuilder("UPDATE ");
        sb.Append(WrapDbTableName(targetTable));
        sb.Append(" SET ");
        for (var i = 0; i < valuesToUpdate.Length; i++) {
            var (columnName, columnType, cell) = valuesToUpdate[i];
            if (i > 0) {
                sb.Append(", ");
            }
            sb.Append(WrapName(columnName));
            sb.Append(" = ");
            sb.Append(CellToLiteral(cell, columnType));
        }

        sb.Append(" WHERE ");
        for (var i = 0; i < valuesToMatch.Length; i++) {
            var (columnName, columnType, cell) = valuesToMatch[i];
            if (i > 0) {
                sb.Append(" AND ");
            }
            sb.Append(WrapName(columnName));
            if (cell.IsNothing) {
                sb.Append(" IS ");
                sb.Append("NULL");
                continue;
            }
            sb.Append(" = ");
            sb.Append(CellToLiteral(cell, columnType));
        }
        return sb.ToString();
    }
    
    /// <summary>
    /// String-returning wrapper over the builder overload, for callers that already have literals.
    /// </summary>
    public string GenerateUpdateCommand(DbTable targetTable, (string, string)[] valuesToMatch, (string, string)[] valuesToUpdate) {
        var sb = new System.Text.StringBuilder();
        this.GenerateUpdateCommand(sb, targetTable, valuesToMatch, valuesToUpdate);
        return sb.ToString();
    }

    /// <summary>
    /// Takes ready literals. A key literal equal to "NULL" becomes IS NULL, while any other text,
    /// even lower-case null, is compared with '='.
    /// </summary>
    public void GenerateUpdateCommand(System.Text.StringBuilder sb, DbTable targetTable,
                IList<(string, string)> valuesToMatch, IList<(string, string)> valuesToUpdate) {
        if (valuesToMatch.Count == 0) {
            throw new ArgumentException("No keys provided", nameof(valuesToMatch));
        }
        if (valuesToUpdate.Count == 0) {
            throw new ArgumentException("No columns provided", nameof(valuesToUpdate));
        }

        sb.Append("UPDATE ");
        sb.Append(WrapDbTableName(targetTable));
        sb.Append(" SET ");

        for (var i = 0; i < valuesToUpdate.Count; i++) {
            var (columnName, literal) = valuesToUpdate[i];
            if (i > 0) {
                sb.Append(", ");
            }
            sb.Append(WrapName(columnName));
            sb.Append(" = ");
            sb.Append(literal);
        }

        sb.Append(" WHERE ");
        for (var i = 0; i < valuesToMatch.Count; i++) {
            var (columnName, literal) = valuesToMatch[i];
            if (i > 0) {
                sb.Append(" AND ");
            }
            sb.Append(WrapName(columnName));
            if (literal == "NULL") {
                sb.Append(" IS ");
                sb.Append("NULL");
                continue;
            }
            sb.Append(" = ");
            sb.Append(literal);
        }
    }

    /// <summary>
    /// Refuses to build a DELETE when the model yields no WHERE clause, so a model without
    /// conditions cannot delete every row; GenerateDeleteAllCommand is the explicit form.
    /// Parameters are inlined into the whole statement at the end.
    /// </summary>
    public string GenerateDeleteCommand(SqlQueryModelWrapper modelWrapper) {
        var table = modelWrapper.GetFullTableName();
        var where = GetWhere(modelWrapper, true);
        if (string.IsNullOrWhiteSpace(where)) {
            throw new Exception("WHERE clause is empty (non-empty clause expected)");
        }
        var sql = $"DELETE FROM {WrapDbTableName(table)} {where}";
        return this.InsertParameters(modelWrapper.Parameters, sql);
    }

    public virtual string GenerateDeleteAllCommand(DbTable table) {
        // WHERE 1 = 1 keeps the statement in DELETE ... WHERE form while matching every row.
        return "DELETE FROM " + WrapDbTableName(table) + " WHERE 1 = 1";
    }

    /// <summary>
    /// Unlike the select variant, the target is referenced by its full wrapped name instead of an
    /// alias; notExists deletes rows that have no match instead of rows that do.
    /// </summary>
    public string GenerateDeleteWhereExistsCommand(DbTable targetTable, DbTable secondTable,
            Dictionary<string, DbColumn> columnsToMatch, bool matchNulls, bool notExists = false
    ) {
        var targetTableWrapped = WrapDbTableName(targetTable);
        var secondTableWrapped = WrapDbTableName(secondTable);

        var sb = new System.Text.StringBuilder("DELETE FROM ");
        sb.Append(targetTableWrapped);
        sb.AppendLine(notExists ? " WHERE NOT " : " WHERE ");

        sb.Append(GenerateSubqueryForExistsCondition(targetTableWrapped, secondTableWrapped, columnsToMatch, matchNulls));
        sb.Append(')');
        return sb.ToString();
    }

    public virtual string GenerateTruncateTableCommand(DbTable table) {
        // Throws instead of emitting TRUNCATE when the dialect reports no support; callers can
        // check IsTruncateSupported first.
        if (!IsTruncateSupported) {
            throw new NotSupportedException($"{GetType().Name} does not implement 'TRUNCATE' command.");
        }
        return $"TRUNCATE TABLE {WrapDbTableName(table)}";
    }

    /// <summary>
    /// Nullable return lets dialects without the command return null; the base returns a bare
    /// VACUUM and ignores tableName.
    /// </summary>
    public virtual string? GenerateVacuumCommand(string? tableName = null) {
        return "VACUUM";
    }

    /// <summary>
    /// Savepoint names are placed as given, without WrapName; overrides may return null when the
    /// command doesn't exist.
    /// </summary>
    public virtual string? GenerateSavepointCommand(string savepointName) {
        return "SAVEPOINT " + savepointName;
    }

    public virtual string? GenerateRollbackToSavepointCommand(string savepointName) {
        return "ROLLBACK TO SAVEPOINT " + savepointName;
    }

    public virtual string? GenerateReleaseSavepointCommand(string savepointName) {
        return "RELEASE SAVEPOINT " + savepointName;
    }

    /// <summary>
    /// Splits "TYPE(args)" into name and size: "VARCHAR(255)" gives VARCHAR and 255, and
    /// "DECIMAL(10, 2)" gives DECIMAL and "10, 2". Text that doesn't fit, such as "DOUBLE
    /// PRECISION", is passed through whole with no size.
    /// </summary>
    public virtual DbColumnType GetColumnType(string columnType) {
        // long dataType has length specifier
        Match m = Regex.Match(columnType, @"^(\w+)\s*(?:\(\s*([^""]*)\s*\))?$", RegexOptions.IgnoreCase);
        if (! m.Success) {
            return GetColumnType(columnType, null!);
        }
        return GetColumnType(m.Groups[1].Value.Trim(), m.Groups[2].Value);
    }

    public DbColumnType GetColumnType(string dataType, string columnSize) {
        // The type name is canonized by DbColumn.CanonzieDataTypeName before lookup, so the sets
        // compare against its canonical spelling.
        return this._GetColumnTypeInternal(DbColumn.CanonzieDataTypeName(dataType), columnSize);
    }

    protected virtual DbColumnType _GetColumnTypeInternal(string canonizedColumnType, string columnSize) {
        // Boolean is checked first: BOOL, BOOLEAN, and BIT only with size 1 or no size, so BIT(8)
        // goes on to the set lookups. After that come number, text, date, timestamp and UUID, in
        // that order, with Other as the fallback.
        if (canonizedColumnType == "BOOL" || canonizedColumnType == "BOOLEAN" ||
                (canonizedColumnType == "BIT" && (columnSize == "1" || string.IsNullOrWhiteSpace(columnSize)))) {
            return DbColumnType.Boolean;
        }
        if (this.NumberTypes.Contains(canonizedColumnType)) {
            return DbColumnType.Number;
        }
        if (this.TextTypes.Contains(canonizedColumnType)) {
            return DbColumnType.Text;
        }
        if (this.DateTypes.Contains(canonizedColumnType)) {
            return DbColumnType.Date;
        }
        if (this.TimestampTypes.Contains(canonizedColumnType)) {
            return DbColumnType.DateTime;
        }
        if (this.UuidTypes.Contains(canonizedColumnType)) {
            return DbColumnType.UUID;
        }
        return DbColumnType.Other;
    }

    protected HashSet<string> NumberTypes { get; set; }
    protected HashSet<string> DateTypes { get; set; }
    protected HashSet<string> TimestampTypes { get; set; }
    /// <summary>
    /// UuidTypes is the only set with an initializer here and starts empty, so no type maps to UUID
    /// until it has entries.
    /// </summary>
    protected HashSet<string> UuidTypes { get; set; } = new();
    protected HashSet<string> TextTypes { get; set; }

    /// <summary>
    /// A mapping item overrides the dialect default. Number and Date use their own entry when it is
    /// non-empty, and every other case, including Number or Date with an empty entry, takes
    /// TypeText. If that is null too, or no mapping is given, GetTableColumnDefaultType supplies
    /// the SQL.
    /// </summary>
    public string GetTableColumnType(Morph.DataServices.ColumnType columnType, DataTypesMapItem? dataTypes) {
        string? result = null;
        if (dataTypes != null) {
            if (columnType == ColumnType.Number && ! string.IsNullOrEmpty(dataTypes.TypeNumber)) {
                result = dataTypes.TypeNumber;
            }
            else if (columnType == ColumnType.Date && ! string.IsNullOrEmpty(dataTypes.TypeDate)) {
                result = dataTypes.TypeDate;
            }
            else {
                result = dataTypes.TypeText;
            }
        }
        if (result == null) {
            result = GetTableColumnDefaultType(columnType).GetSqlExpression();
        }
        return result;
    }

    protected DataType[] DataTypes;
    protected Dictionary<string, DataType> DataTypesDict;

    /// <summary>
    /// Builds the name-sorted type array and its name dictionary once, on first use. Duplicate
    /// names among the types make ToDictionary throw.
    /// </summary>
    private void _InitDataTypesDicts() {
        DataTypes = 
            LazyInitializer.EnsureInitialized(ref DataTypes, () => _GetDataTypes().OrderBy(x => x.Name).ToArray());
        DataTypesDict = 
            LazyInitializer.EnsureInitialized(ref DataTypesDict, () => DataTypes.ToDictionary(key => key.Name!));
    }

    /// <summary>
    /// The array is returned by reference, not copied, so callers share the cached instance.
    /// </summary>
    public DataType[] GetDataTypes() {
        this._InitDataTypesDicts();
        return DataTypes;
    }

    public Dictionary<string, DataType> GetDataTypesDict() {
        this._InitDataTypesDicts();
        return DataTypesDict;
    }

    public bool TryGetDataType(string dataTypeName, out DataType? dataType) {
        return this.GetDataTypesDict().TryGetValue(dataTypeName, out dataType);
    }

    /// <summary>
    /// Number and Other allow every aggregation; Text, Date and DateTime allow only counts and
    /// MIN/MAX; Boolean and UUID allow only the two counts. Any other value throws.
    /// </summary>
    public SqlAggregationType[] GetSupportedAggregations(DbColumnType dbColumnType) {
        switch (dbColumnType) {
            case DbColumnType.Other:
            case DbColumnType.Number:
                return new[] { SqlAggregationType.Avg, SqlAggregationType.Count, SqlAggregationType.CountDistinct,
                            SqlAggregationType.Max, SqlAggregationType.Min, SqlAggregationType.Sum };
            case DbColumnType.Text:
            case DbColumnType.Date:
            case DbColumnType.DateTime:
                return new[] { SqlAggregationType.Count, SqlAggregationType.CountDistinct,
                        SqlAggregationType.Max, SqlAggregationType.Min };
            case DbColumnType.Boolean:
            case DbColumnType.UUID:
                return new[] { SqlAggregationType.Count, SqlAggregationType.CountDistinct };
            default:
                throw new UnsupportedEnumValueException(dbColumnType);
        }
    }

    /// <summary>
    /// Checks which size arguments each extended type accepts before the dialect renders it.
    /// BigQueryDialect doesn't need char lengths and drops any given. DATETIME precision must be 0
    /// to 12, and DECIMAL needs a precision whenever a scale is given. notNull appends NOT NULL.
    /// </summary>
    public string GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null,
            int? scale = null, int? datetimePrecision = null, bool notNull = false) {
        var charLengthRequired = ! (this is BigQueryDialect);
        if (columnType == DbColumnTypeExtended.INT || columnType == DbColumnTypeExtended.BIGINT || columnType == DbColumnTypeExtended.REAL ||
                columnType == DbColumnTypeExtended.DOUBLE_PRECISION || columnType == DbColumnTypeExtended.NTEXT || columnType == DbColumnTypeExtended.BOOLEAN ||
                columnType == DbColumnTypeExtended.GUID) {
            if (charMaxLength != null || precision != null || scale != null || datetimePrecision != null) {
                throw new Exception("Extra params are not allowed: " + columnType.ToString());
            }
        }
        else if (columnType == DbColumnTypeExtended.DECIMAL) {
            if (precision == null && scale != null) {
                throw new Exception("Scale without precision not allowed: " + columnType.ToString());
            }
            if (charMaxLength != null || datetimePrecision != null) {
                throw new Exception("Extra params are not allowed: " + columnType.ToString());
            }
        }
        else if (columnType == DbColumnTypeExtended.CHAR ||
                columnType == DbColumnTypeExtended.VARCHAR || columnType == DbColumnTypeExtended.NVARCHAR) {
            if (charMaxLength == null && charLengthRequired) {
                throw new Exception("charMaxLength missing: " + columnType.ToString());
            }
            if (precision != null || scale != null || datetimePrecision != null) {
                throw new Exception("Extra params are not allowed: " + columnType.ToString());
            }
            if (! charLengthRequired) {
                charMaxLength = null;
            }
        }
        else if (columnType == DbColumnTypeExtended.DATE) {
            if (charMaxLength != null || precision != null || scale != null || datetimePrecision != null) {
                throw new Exception("Extra params are not allowed: " + columnType.ToString());
            }
        }
        else if (columnType == DbColumnTypeExtended.DATETIME) {
            if (charMaxLength != null || precision != null || scale != null) {
                throw new Exception("Extra params are not allowed: " + columnType.ToString());
            }
            if (datetimePrecision != null) {
                if (datetimePrecision.Value < 0 || datetimePrecision.Value > 12) {
                    throw new Exception("Datetime precision must be in [0;12]: " + columnType.ToString() + "," + datetimePrecision.ToString());
                }
            }
        }

        string typeSql = _GetExtendedColumnType(columnType, charMaxLength, precision, scale, datetimePrecision);
        if (notNull) {
            typeSql += " NOT NULL";
        }
        return typeSql;
    }

    /// <summary>
    /// Probes support by calling GetExtendedColumnType with no size arguments. Only
    /// NotImplementedException means unsupported; any other exception, such as the missing-length
    /// error for VARCHAR, still counts as supported.
    /// </summary>
    public bool IsExtendedDbColumnTypeSupported(DbColumnTypeExtended columnType) {
        try {
            GetExtendedColumnType(columnType);
            return true;
        }
        catch (NotImplementedException) {
            return false;
        }
        catch (Exception) {
            return true;
        }
    }

    /// <summary>
    /// Access gets 255 characters; every other dialect gets 1040.
    /// </summary>
    public int GetNationalVarcharMaxLength() {
        if (this is AccessDialect) {
            return 255;
        }
        return 1040;
    }
}
