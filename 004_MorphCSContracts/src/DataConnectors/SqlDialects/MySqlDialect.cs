/*
 * Adapts the shared SQL dialect base to MySQL. The constructor fills the type-name sets and system
 * schema names. The properties state which statements, literals and transaction behaviours apply.
 * The methods quote names and text, build SELECT statements from the base clause builders, and map
 * types in both directions. Reading goes through the GetColumnType overloads, which normalise
 * MySQL names before falling back to the base. Writing goes through GetTableColumnDefaultType,
 * _GetDataTypes and _GetExtendedColumnType, which turn abstract column kinds into MySQL type text.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors.SqlDialects;
using System;
using System.Collections.Generic;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts.Common;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    [DisplayName("MySQL")]
    public class MySqlDialect : SqlDialectBase
    {
        public MySqlDialect() : base()
        {
            // Type names are upper-case, matching GetColumnType, which upper-cases its input
            // before passing it to the base.
            NumberTypes = new HashSet<string>
            {
                "NUMBER", "REAL", "INTEGER", "DECIMAL", "FLOAT", "DOUBLE"
            };
            DateTypes = new HashSet<string>
            {
                "DATE"
            };
            TimestampTypes = new HashSet<string>
            {
                "DATETIME", "TIMESTAMP"
            };
            TextTypes = new HashSet<string>
            {
                "CHAR", "TEXT", "VARCHAR", "ENUM", "TINYTEXT", "SET", "LONGTEXT"
            };
            SystemSchemas = new HashSet<string>
            {
                "information_schema", "performance_schema", "mysql", "sys"
            };
        }

        public override bool IsCreateTableIfNotExistsSupported { get; } = true;
        public override bool IsDropTableIfExistsSupported { get; } = true;
        public override bool IsTruncateSupported { get; } = true;
        public override bool IsDateTimeKeywordsSupported { get; } = true;
        public override bool IsDateTimeKeywordsRequired { get; } = false;
        public override bool IsNullAllowedInMatching { get; } = true;
        /// <summary>
        /// Booleans are written as 1 and 0, which fits _GetExtendedColumnType mapping BOOLEAN to
        /// BIT.
        /// </summary>
        public override string TrueLiteral { get; } = "1";
        public override string FalseLiteral { get; } = "0";
        /// <summary>
        /// The value is two backslash characters, while the Oracle and PostgreSQL dialects use one.
        /// MySQL reads a backslash in a quoted literal as an escape, the same reason TextLiteral
        /// doubles backslashes.
        /// </summary>
        public override string LikeEscapeSymbol { get; } = "\\\\";
        public override string TempTableKeyword { get; } = "TEMPORARY";
        public override bool IsNotNullColumnConstraintSupported { get; } = true;
        public override bool IsUniqueColumnConstraintSupported { get; } = true;
        /// <summary>
        /// False because MySQL keeps a transaction usable after a failed statement; the PostgreSQL
        /// dialect sets it true.
        /// </summary>
        public override bool IsTransactionAbortedByError { get; } = false;
        public override bool IsRollbackToSavepointSupported { get; } = true;

        public override string WrapName(string name)
        {
            // Names are wrapped in backticks; the Oracle dialect calls the same helper with false
            // and a double quote.
            return WrapNameWith(name, true, "`", null);
        }

        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            // With escapeQuotes false the text is quoted unchanged, so the caller must have
            // escaped it already.
            if (escapeQuotes)
            {
                // Quotes and backslashes are both doubled, so O'Neil\x becomes O''Neil\\x. Neither
                // replacement adds the other's character, so their order does not change the
                // result.
                text = text.Replace("'", "''");
                text = text.Replace("\\", "\\\\");
            }
            return StringUtil.InQuotes(text);
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            return $"CAST({expression} AS DATETIME)";
        }

        public override string CastDateTimeWithRounding(string expression)
        {
            // Rounding uses the same CAST to DATETIME as truncation.
            return CastDateTimeWithTruncation(expression);
        }

        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            // Base clause builders are joined in SQL order, and GetLimit is appended last, after
            // ORDER BY, with no wrapping subquery as in the Oracle dialect.
            return GetSelect(model) +
            GetSelectColumns(model) +
            GetFrom(model) +
            GetWhere(model, parameters, insertParameters) +
            GetGroupBy(model) +
            GetHaving(model, parameters, insertParameters) +
            GetOrderByColumns(model) +
            GetLimit(model, parameters);
        }

        public override DbColumnType GetColumnType(string columnType)
        {
            // Normalises a full column type before the base lookup: "varchar(20) binary"
            // upper-cases to "VARCHAR(20) BINARY", loses "BINARY" and is trimmed to "VARCHAR(20)";
            // "int unsigned" ends as "INT".
            columnType = columnType.ToUpper();
            columnType = columnType.Replace("UNSIGNED", string.Empty);
            columnType = columnType.Replace("BINARY", string.Empty);
            columnType = columnType.Replace("NATIONAL CHAR", string.Empty);
            columnType = columnType.Replace("NATIONAL VARCHAR", string.Empty);
            return base.GetColumnType(columnType.Trim());
        }

        public override DbColumnType GetColumnType(string dataType, string columnSize)
        {
            dataType = dataType.ToUpper();
            // BIT is Boolean only when the size is exactly the string "1", so BIT(8) goes to the
            // base. Any name containing INT, such as TINYINT or BIGINT, is a number, except
            // exactly POINT.
            if (dataType == "BIT" && columnSize == "1")
                return DbColumnType.Boolean;
            else if (dataType.Contains("INT") && dataType != "POINT")
                return DbColumnType.Number;
            else
                return base.GetColumnType(dataType, columnSize);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            SqlIdentifierValidation.ValidateQuotedIdentifierCommon(identifier, "`", true, false, null, null, false, true, 64);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.NUMBER:
                    // A default numeric column holds whole numbers only.
                    return DataTypeDefinition.Create(this, "INTEGER");
                case ColumnType.DATETIME:
                    // Datetime columns default to DATETIME, which keeps the time part.
                    return DataTypeDefinition.Create(this, "DATETIME");
                // Every kind other than NUMBER and DATETIME lands here, not only TEXT, and gets
                // TEXT with parameter 255.
                default: // TEXT
                    return DataTypeDefinition.CreateWithIntParameter(this, "TEXT", 255);
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            // A new array is built on every call.
            return new[]
            {
                DataType.CreateWithLength("TINYINT", 1, 255),
                DataType.CreateWithLength("VARBINARY", 1024, 1024),
                new DataType("DATE"),
                DataType.CreateWithFractionalSeconds("DATETIME", 0, 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP", 0, 6),
                DataType.CreateWithFractionalSeconds("TIME", 0, 6),
                DataType.CreateWithLength("CHAR", 1, 255),
                DataType.CreateWithLength("NCHAR", 1, 255),
                DataType.CreateWithLength("TEXT", 255, 65535),
                DataType.CreateWithLength("LONGTEXT", 255, 65535),
                new DataType("VARCHAR"),
                new DataType("REAL"),
                new DataType("INTEGER"),
                new DataType("BIT"),
                new DataType("FLOAT"),
                new DataType("INT"),
                new DataType("DOUBLE"),
                new DataType("BIGINT"),
                new DataType("JSON"),
                DataType.CreateWithPrecisionAndScale("DECIMAL", 65, 0, 65, 65),
                DataType.CreateWithPrecisionAndScale("NUMERIC", 65, 0, 65, 65)
            };
        }

        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null,
            int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INT";
                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // Null precision gives bare DECIMAL even when scale is set. Precision 10 alone
                    // gives DECIMAL(10); 10 with scale 2 gives DECIMAL(10,2).
                    if (precision == null)
                        return "DECIMAL";
                    if (scale == null)
                        return $"DECIMAL({precision.Value})";
                    return $"DECIMAL({precision.Value},{scale.Value})";
                case DbColumnTypeExtended.REAL:
                    return "REAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    // DOUBLE_PRECISION maps to DOUBLE, not the single precision FLOAT.
                    return "DOUBLE";
                case DbColumnTypeExtended.CHAR:
                    // The text kinds need charMaxLength; when it is null, .Value throws
                    // InvalidOperationException.
                    return $"CHAR({charMaxLength.Value})";
                case DbColumnTypeExtended.VARCHAR:
                    return $"VARCHAR({charMaxLength.Value})";
                case DbColumnTypeExtended.NVARCHAR:
                    return $"NVARCHAR({charMaxLength.Value})";
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    // DATETIME_SECONDARY becomes TIMESTAMP. Precision must lie in 0 to 6, so 3
                    // gives DATETIME(3) while 7 throws.
                    string dateTimeType = columnType == DbColumnTypeExtended.DATETIME ? "DATETIME" : "TIMESTAMP";
                    if (datetimePrecision != null)
                    {
                        if (datetimePrecision < 0 || datetimePrecision > 6)
                            throw new Exception($"{dateTimeType} datetime_precision should be a value from 0 to 6, here it is {datetimePrecision}");
                        return $"{dateTimeType}({datetimePrecision.Value})";
                    }
                    return dateTimeType;
                case DbColumnTypeExtended.BOOLEAN:
                    // BIT is what GetColumnType reads back as Boolean when its size is 1.
                    return "BIT";
                default:
                    // Kinds with no case here, such as GUID, throw NotImplementedException.
                    throw new NotImplementedException($"Conversion from DbColumnTypeExtended type {columnType.ToString()} is not implemented yet");
            }
        }
    }
}
