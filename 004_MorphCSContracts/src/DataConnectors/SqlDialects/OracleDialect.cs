/*
 * Adapts the shared SQL dialect base to Oracle. The constructor fills the type-name sets and
 * system schemas, and the properties declare which statements and literals apply. Much Oracle
 * output relies on wrapping. A limited SELECT becomes a subquery of an outer SELECT. Multi-row
 * inserts use one INSERT ALL ending in SELECT 1 FROM DUAL. Column comments run as EXECUTE
 * IMMEDIATE statements inside a BEGIN/END block built by WrapMultipleSqlStatementsIfRequired. Type
 * names are read through GetColumnType and written through GetTableColumnDefaultType,
 * _GetDataTypes and _GetExtendedColumnType.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.DataServices;
using Morph.FSContracts.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    [DisplayName("Oracle")]
    public class OracleDialect : SqlDialectBase
    {
        /// <summary>
        /// Constructor of the Oracle dialect.
        /// </summary>
        public OracleDialect() : base()
        {
            // Oracle's several spellings of numeric types are listed separately, including DOUBLE
            // PRECISION with its space.
            NumberTypes = new HashSet<string>
            {
                "INTEGER", "NUMBER", "INT", "BINARY_INTEGER", "FLOAT", "REAL", "BINARY_FLOAT", "DEC",
                "DECIMAL", "DOUBLE PRECISION", "BINARY_DOUBLE"
            };
            // DateTypes stays empty and DATE sits among the timestamp types, because an Oracle
            // DATE also holds a time of day.
            DateTypes = new HashSet<string>();
            TimestampTypes = new HashSet<string>
            {
                "DATE", "TIMESTAMP"
            };
            TextTypes = new HashSet<string>
            {
                "CHAR", "VARCHAR2", "CLOB", "NCHAR", "NCLOB", "NVARCHAR2"
            };
            SystemSchemas = new HashSet<string>
            {
                "SYSTEM", "SYS", "OUTLN", "CTXSYS", "MDSYS"
            };
        }

        /// <inheritdoc/>
        public override bool IsCreateTableIfNotExistsSupported { get; } = false;
        
        /// <inheritdoc/>
        public override bool IsDropTableIfExistsSupported { get; } = false;

        /// <inheritdoc/>
        public override bool IsTruncateSupported { get; } = true;

        /// <inheritdoc/>
        public override bool IsDateTimeKeywordsSupported { get; } = true;

        /// <inheritdoc/>
        public override bool IsDateTimeKeywordsRequired { get; } = true;

        /// <inheritdoc/>
        public override bool IsNullAllowedInMatching { get; } = true;

        /// <inheritdoc/>
        public override string TrueLiteral { get; } = "1";

        /// <inheritdoc/>
        public override string FalseLiteral { get; } = "0";

        /// <inheritdoc/>
        public override string LikeEscapeSymbol { get; } = "\\";

        /// <inheritdoc/>
        public override string TempTableKeyword { get; } = "GLOBAL TEMPORARY";

        /// <inheritdoc/>
        public override bool IsNotNullColumnConstraintSupported { get; } = true;

        /// <inheritdoc/>
        public override bool IsUniqueColumnConstraintSupported { get; } = true;

        /// <inheritdoc/>
        public override bool IsTransactionAbortedByError { get; } = false;

        /// <inheritdoc/>
        public override bool IsRollbackToSavepointSupported { get; } = true;

        /// <inheritdoc/>
        public override string WrapName(string name)
        {
            // Names are wrapped in double quotes; the MySQL and PostgreSQL dialects pass true
            // where this passes false.
            return WrapNameWith(name, false, "\"", null);
        }

        /// <inheritdoc/>
        public override string CastDateTimeWithTruncation(string expression)
        {
            // Casting to DATE keeps whole seconds and drops fractional seconds, since Oracle DATE
            // has no sub-second part.
            return $"CAST({expression} AS DATE)";
        }

        /// <inheritdoc/>
        public override void WrapMultipleSqlStatementsIfRequired(StringBuilder sb)
        {
            // The wrapping is unconditional. BEGIN is inserted before whatever the builder already
            // holds and END; is appended, so all statements must be added before this call.
            sb.Insert(0, $"BEGIN" + Environment.NewLine);
            sb.AppendLine($"END;");
        }

        /// <inheritdoc/>
        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            var sql = GetSelect(model);
            sql += GetSelectColumns(model);
            sql += GetFrom(model);
            sql += GetWhere(model, parameters, insertParameters);
            sql += GetGroupBy(model);
            sql += GetHaving(model, parameters, insertParameters);
            sql += GetOrderByColumns(model);

            // When a limit applies, the whole ordered query becomes a subquery aliased A with the
            // limit clause after it, so rows are limited after ORDER BY. A null clause leaves the
            // query unwrapped.
            var limitClause = GetRowsLimit(model, parameters);
            if (limitClause != null)
                sql = $"SELECT * FROM ({sql}) A {limitClause}";
            return sql;
        }

        /// <inheritdoc/>
        public override string GenerateInsertCommand(InsertCommandData insertData, int firstRow, int lastRow)
        {
            // The row range is inclusive: rows 2 to 4 give three INTO lines, and equal bounds give
            // one.
            if (firstRow > lastRow)
                throw new ArgumentException($"firstRow parameter must be less or equal to lastRow parameter");
            var qualifiedTableName = insertData.QuotedTableName;
            var quotedColList = insertData.QuotedColumnList;
            var inserts = new StringBuilder();
            for (int j = firstRow; j <= lastRow; j++)
            {
                // Each row becomes its own INTO clause of one INSERT ALL, so many rows go in a
                // single statement.
                inserts.Append($"INTO {qualifiedTableName} ({quotedColList}) VALUES (");                
                _GenerateInsertCommandRowValues(insertData, j, inserts, false);
                inserts.Append(")" + Environment.NewLine
                    );
            }
            // INSERT ALL must be driven by a subquery. SELECT 1 FROM DUAL returns exactly one row,
            // so each INTO runs once.
            string sql = $@"
INSERT ALL
{inserts.ToString()}SELECT 1 FROM DUAL";
            return sql;
        }

        /// <inheritdoc/>
        public override string GenerateAddCommentsToColumnsCommand(DbTable table, Dictionary<string, string> comments)
        {
            var sb = new StringBuilder();
            // Each entry maps a column name to its comment text. An empty dictionary still yields
            // a BEGIN/END block with no statements.
            foreach (var comment in comments)
            {
                sb.Append($"EXECUTE IMMEDIATE 'COMMENT ON COLUMN ");
                // The wrapped column name sits inside the EXECUTE IMMEDIATE string literal, so any
                // single quotes in it are doubled as well.
                sb.Append(WrapColumnName(table, comment.Key).Replace("'", "''"));
                sb.Append($" IS ");
                // The quoted literal is quoted again because it sits inside the EXECUTE IMMEDIATE
                // string, so quotes in the comment end up four-fold and the outer quotes doubled.
                sb.Append(TextLiteral(comment.Value).Replace("'", "''"));
                sb.AppendLine($"';");
            }
            // Each COMMENT ON statement runs through EXECUTE IMMEDIATE, so the batch is wrapped in
            // BEGIN/END to run as one unit.
            WrapMultipleSqlStatementsIfRequired(sb);
            return sb.ToString();
        }

        /// <inheritdoc/>
        public override DbColumnType GetColumnType(string dataType, string columnSize)
        {
            dataType = dataType.ToUpper();
            // Order matters: any name containing CHAR, such as VARCHAR2, NCHAR or NVARCHAR2, is
            // text before other checks. INTERVAL types count as numbers. TIMESTAMP(6) WITH TIME
            // ZONE is caught by its prefix whatever its suffix. Other names go to the base
            // upper-cased.
            if (dataType.Contains("CHAR"))
                return DbColumnType.Text;
            else if (dataType.StartsWith("INTERVAL"))
                return DbColumnType.Number;
            else if (dataType.StartsWith("TIMESTAMP"))
                return DbColumnType.DateTime;
            return base.GetColumnType(dataType, columnSize);
        }

        /// <inheritdoc/>
        public override void ValidateQuotedIdentifier(string identifier)
        {
            // The double quote is passed both as the quote character and in the char array; the
            // final argument is 30, where the MySQL and PostgreSQL dialects pass 64 and 63.
            SqlIdentifierValidation.ValidateQuotedIdentifierCommon(identifier, "\"", true, false, new char[] { '"' }, null, false, false, 30);
        }

        /// <inheritdoc/>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.NUMBER:
                    // NUMBER defaults to FLOAT, so fractional values survive, and DATETIME
                    // defaults to DATE, which keeps a time of day. Any other kind falls to
                    // VARCHAR2(255).
                    return DataTypeDefinition.Create(this, "FLOAT"); 
                case ColumnType.DATETIME:
                    return DataTypeDefinition.Create(this, "DATE");
                default: // TEXT
                    return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR2", 255); 
            }
        }

        /// <inheritdoc/>
        protected override DataType[] _GetDataTypes()
        {
            // VARCHAR2 and NVARCHAR2 have different upper bounds (4000 and 2000), as do CHAR and
            // NCHAR (2000 and 1000). Both INTERVAL forms take fractional-second settings like
            // TIMESTAMP.
            return new[]
            {
                new DataType("RAW"),
                DataType.CreateWithLength("CHAR", 1, 2000),
                DataType.CreateWithLength("NCHAR", 1, 1000),
                DataType.CreateWithLength("VARCHAR2", 255, 4000),
                DataType.CreateWithLength("NVARCHAR2", 255, 2000),
                new DataType("CLOB"),
                new DataType("NCLOB"),
                DataType.CreateWithPrecisionAndScale("NUMBER", 38, 0, 38, 38),
                new DataType("REAL"),
                new DataType("FLOAT"),
                new DataType("DATE"),
                DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 9),
                DataType.CreateWithFractionalSeconds("INTERVAL DAY", 6, 9),
                DataType.CreateWithFractionalSeconds("INTERVAL YEAR", 6, 9),

                new DataType("ANYDATA")                                                                            
            };
        }

        /// <inheritdoc/>
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null,
            int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INTEGER";
                case DbColumnTypeExtended.BIGINT:
                    // NUMBER(19) is used because 19 digits hold any 64-bit integer, the largest
                    // being 9223372036854775807.
                    return "NUMBER(19)";
                case DbColumnTypeExtended.DECIMAL:
                    // Null precision gives bare NUMBER whatever the scale. Precision 12 gives
                    // NUMBER(12); 12 with scale 4 gives NUMBER(12,4).
                    if (precision == null)
                        return "NUMBER";
                    if (scale == null)
                        return $"NUMBER({precision.Value})";
                    return $"NUMBER({precision.Value},{scale.Value})";
                case DbColumnTypeExtended.REAL:
                    return "REAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "FLOAT";
                case DbColumnTypeExtended.CHAR:
                    // The text kinds need charMaxLength; when it is null, .Value throws
                    // InvalidOperationException.
                    return $"CHAR({charMaxLength.Value})";
                case DbColumnTypeExtended.VARCHAR:
                    return $"VARCHAR2({charMaxLength.Value})";
                case DbColumnTypeExtended.NVARCHAR:
                    return $"NVARCHAR2({charMaxLength.Value})";
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                    // This precision is not range-checked, unlike in the MySQL dialect; 3 gives
                    // TIMESTAMP(3) and null gives plain TIMESTAMP.
                    if (datetimePrecision == null)
                        return "TIMESTAMP";
                    else
                        return $"TIMESTAMP({datetimePrecision.Value})";                    
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    // DATETIME_SECONDARY maps to DATE, which takes no precision, so any non-null
                    // precision throws.
                    if (datetimePrecision != null)
                        throw new Exception(
                            "Date data type does not accept datetime_precision");
                    return "DATE";
                default:
                    // BOOLEAN and GUID have no case here and throw NotImplementedException.
                    throw new NotImplementedException($"Conversion from DbColumnTypeExtended type {columnType.ToString()} is not implemented yet");
            }
        }
    }
}
