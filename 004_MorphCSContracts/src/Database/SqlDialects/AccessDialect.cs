/*
 * Describes the SQL conventions of Microsoft Access for the shared dialect machinery. It sets the
 * type-name sets used for classification, and it turns off capabilities that other dialects have,
 * such as IF [NOT] EXISTS, TRUNCATE, multi-row inserts and savepoints. It also supplies
 * Access-specific syntax: bracketed names, #-delimited dates, -1/0 booleans and bracket escaping
 * in LIKE. It builds SELECT statements clause by clause and places TOP after the fact, and it maps
 * generic column types to Access type names.
 */
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Morph.CSContracts.Database.SqlDialects
{
    [Morph.CSContracts.Attributes.DisplayName("Microsoft Access")]
    public class AccessDialect : SqlDialectBase
    {
        public AccessDialect() 
        {
            // These sets classify existing column type names. DateTypes is empty, so DATETIME is
            // only ever seen as a timestamp.
            this.NumberTypes = new HashSet<string>() { "COUNTER", "INT", "INTEGER", "LONG", "SINGLE", "DOUBLE", "SMALLINT", "REAL", "DOUBLE PRECISION" };
            this.DateTypes = new HashSet<string>();
            this.TimestampTypes = new HashSet<string>() { "DATETIME" };
            this.TextTypes = new HashSet<string>() { "CHAR", "VARCHAR", "MEMO" };
            this.SystemSchemas = new HashSet<string>();
        }

        public override bool IsCreateTableIfNotExistsSupported
        {
            get { return false; }
        }
        public override bool IsDropTableIfExistsSupported
        {
            get { return false; }
        }
        public override bool IsTruncateSupported
        {
            get { return false; }
        }
        public override string DateTimeLiteralFromat
        {
            get { return "yyyy'-'MM'-'dd' 'HH':'mm':'ss"; }
        }
        public override bool IsNullAllowedInMatching
        {
            get { return true; }
        }
        /// <summary>
        /// -1 for true matches the Number-column boolean conversion in LiteralsGenerator.
        /// </summary>
        public override string TrueLiteral
        {
            get { return "-1"; }
        }
        public override string FalseLiteral
        {
            get { return "0"; }
        }
        /// <summary>
        /// No ESCAPE symbol is offered. EscapeForLike escapes wildcards with bracket classes.
        /// </summary>
        public override string? LikeEscapeSymbol
        {
            get { return null; }
        }
        public override string TempTableKeyword
        {
            get { return "Table"; }
        }
        public override string SelectConstantsTable
        {
            get { return "MSysObjects"; }
        }
        /// <summary>
        /// Tells the shared code to use the AddZeroLengthResult mode when union selects involve
        /// nulls.
        /// </summary>
        public override SelectUnionNullsHandlingMode SelectUnionNullsHandling
        {
            get { return SelectUnionNullsHandlingMode.AddZeroLengthResult; }
        }
        public override bool IsNotNullColumnConstraintSupported
        {
            get { return true; }
        }
        public override bool IsUniqueColumnConstraintSupported
        {
            get { return true; }
        }
        public override bool IsInsertOfMultipleRowsSupported
        {
            get { return false; }
        }
        public override bool IsTransactionAbortedByError
        {
            get { return false; }
        }
        public override bool IsRollbackToSavepointSupported
        {
            get { return false; }
        }
        public override bool IsReleaseSavepointSupported
        {
            get { return false; }
        }
        public override bool IsColumnAliasMayBeEqualToColumnName
        {
            get { return false; }
        }
        public override bool IsExpressionAliasInOrderBySupported
        {
            get { return false; }
        }
        
        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "[", "]");
        }
        public override string EscapeForLike(string text)
        {
            // For example, 50% becomes 50[%] and a?b becomes a[?]b, so the wildcards match
            // literally.
            return text.Replace("%", "[%]").Replace("?", "[?]"); // reference: https://web.archive.org/web/20121207203240/http://support.microsoft.com/kb/303421
        }
        /// <summary>
        /// Both date and datetime literals use # delimiters. Only the format string chosen in
        /// LiteralsGenerator differs.
        /// </summary>
        public override string DateLiteral(string date)
        {
            return "#" + date + "#";
        }
        public override string DateTimeLiteral(string datetime)
        {
            return "#" + datetime + "#";
        }
        /// <summary>
        /// Both casts return the expression unchanged, so no truncation or rounding is added to the
        /// SQL.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return expression;
        }
        public override string CastDateTimeWithRounding(string expression)
        {
            return expression;
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var model = modelWrapper.Model;

            // Clauses are appended in SQL's required order. Each getter returns its own leading
            // keyword and spacing, so the strings are concatenated directly.
            string sql = GetSelect(model);
            sql += GetSelectColumns(model);
            sql += GetFrom(modelWrapper);
            sql += GetWhere(modelWrapper, insertParameters);
            sql += GetGroupBy(model);
            sql += GetHaving(modelWrapper, insertParameters);
            sql += GetOrderByColumns(model);

            // A null limit means the statement has no row cap. The insert position relies on
            // GetSelect(model) returning the same text as when the SQL was built.
            var rowsLimit = modelWrapper.GetRowsLimit();
            if (rowsLimit != null)
            {
                // TOP goes straight after the SELECT keyword (as GetTop gives it), so it counts rows
                // after WHERE, GROUP BY, HAVING and ORDER BY have been applied.
                sql = sql.Insert(GetSelect(model).Length, GetTop(modelWrapper));
            }

            return sql;
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Rejects the listed characters, which include the bracket delimiters used by
            // WrapName.
            StringUtil.CheckForInvalidCharacters(identifier, "quoted identifier", true, false, true, new[] { '.', '!', '`', '[', ']', '"' }, null, true);
        }

        /// <summary>
        /// Builds a plain select of the given columns from the source table and generates it
        /// without inserting parameters. That SELECT becomes the view body.
        /// </summary>
        public override string GenerateCreateViewCommand(DbTable view, DbTable sourceTable, List<string> columns)
        {
            var model = new SqlQueryModel()
            {
                TableName = new TypifiedText(sourceTable.ToString())
            };
            model.SelectItems.AddRange(columns.Select(c => new SqlSelectItem(c)));
            var modelWrapper = new SqlQueryModelWrapper(model);
            return "CREATE VIEW " + WrapDbTableName(view) + " AS " + GenerateSql(modelWrapper, false);
        }
        public override string GenerateDropViewCommand(DbTable view)
        {
            return "DROP VIEW " + WrapDbTableName(view);
        }

        /// <summary>
        /// Numbers default to DOUBLE PRECISION and dates to DATETIME. Every other column type falls
        /// to VARCHAR(255).
        /// </summary>
        public override AdvancedDataTypes.DataTypeDefinition GetTableColumnDefaultType(Morph.DataServices.ColumnType columnType)
        {
            switch (columnType)
            {
                case Morph.DataServices.ColumnType.Number: return Morph.CSContracts.AdvancedDataTypes.DataTypeDefinition.Create(this, "DOUBLE PRECISION");
                case Morph.DataServices.ColumnType.Date: return Morph.CSContracts.AdvancedDataTypes.DataTypeDefinition.Create(this, "DATETIME");
                default: return Morph.CSContracts.AdvancedDataTypes.DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
            }
        }

        /// <summary>
        /// Lists the types offered for this dialect, with length bounds for CHAR, VARCHAR, LONGCHAR
        /// and LONGVARCHAR. YESNO, BINARY and LONGTEXT appear here but in none of the constructor's
        /// classification sets.
        /// </summary>
        protected override Morph.CSContracts.AdvancedDataTypes.DataType[] _GetDataTypes()
        {
            return new AdvancedDataTypes.DataType[]
            {
                new Morph.CSContracts.AdvancedDataTypes.DataType("INT"), 
                new Morph.CSContracts.AdvancedDataTypes.DataType("INTEGER"),
                new Morph.CSContracts.AdvancedDataTypes.DataType("LONG"),
                new Morph.CSContracts.AdvancedDataTypes.DataType("COUNTER"), 
                new Morph.CSContracts.AdvancedDataTypes.DataType("SMALLINT"), 
                new Morph.CSContracts.AdvancedDataTypes.DataType("SINGLE"),
                new Morph.CSContracts.AdvancedDataTypes.DataType("DOUBLE PRECISION"),
                new Morph.CSContracts.AdvancedDataTypes.DataType("YESNO"),
                new Morph.CSContracts.AdvancedDataTypes.DataType("DATETIME"),
                AdvancedDataTypes.DataType.CreateWithLength("CHAR", 1, 255),
                AdvancedDataTypes.DataType.CreateWithLength("VARCHAR", 1, 255),
                new Morph.CSContracts.AdvancedDataTypes.DataType("MEMO"),
                AdvancedDataTypes.DataType.CreateWithLength("LONGCHAR", 1, 510),
                AdvancedDataTypes.DataType.CreateWithLength("LONGVARCHAR", 510, 510),
                new Morph.CSContracts.AdvancedDataTypes.DataType("LONGTEXT"),
                new Morph.CSContracts.AdvancedDataTypes.DataType("BINARY")
            };
        }

        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INTEGER";
                case DbColumnTypeExtended.REAL:
                    return "SINGLE";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE PRECISION";
                case DbColumnTypeExtended.CHAR:
                    // CHAR, VARCHAR and NVARCHAR need charMaxLength. If it is null, .Value throws
                    // InvalidOperationException.
                    return "CHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR:
                case DbColumnTypeExtended.NVARCHAR:
                    return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NTEXT: return "MEMO";
                // DATE becomes DATETIME because the dialect has no separate date type name.
                case DbColumnTypeExtended.DATE:
                    return "DATETIME";
                case DbColumnTypeExtended.DATETIME:
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    // A datetime precision cannot be expressed in this dialect, so any supplied
                    // value is rejected instead of being dropped.
                    if (datetimePrecision.HasValue) throw new Exception("Datetime precision must be null for MS Access database.");
                    return "DATETIME";
                case DbColumnTypeExtended.BOOLEAN: return "YESNO";
                // A GUID is stored as fixed 36-character text.
                case DbColumnTypeExtended.GUID: return "CHAR(36)";
                default:
                    throw new NotImplementedException("Unknown datatype " + columnType.ToString());
            }
        }

        /// <summary>
        /// Always throws, consistent with IsTruncateSupported returning false.
        /// </summary>
        public override string GenerateTruncateTableCommand(DbTable table)
        {
            throw new NotSupportedException("Cannot truncate table because TRUNCATE keyword is not supported in sql dialect Microsoft Access.");
        }
    }
}
