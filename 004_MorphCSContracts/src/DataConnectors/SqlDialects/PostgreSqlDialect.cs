/*
 * Adapts the shared SQL dialect base to PostgreSQL. The constructor fills the type-name and
 * system-schema sets, and the properties declare supported statements, literals and transaction
 * behaviour. The methods quote names with double quotes, truncate timestamps with DATE_TRUNC, and
 * build SELECT statements from the base clause builders. Abstract column kinds become PostgreSQL
 * type text through GetTableColumnDefaultType, _GetDataTypes and _GetExtendedColumnType.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.DataServices;
using Morph.FSContracts.Common;
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    [DisplayName("PostgreSQL")]
    public class PostgreSqlDialect : SqlDialectBase
    {
        public PostgreSqlDialect() : base()
        {
            NumberTypes = new HashSet<string>
            {
                "INTEGER", "FLOAT", "FLOAT8", "BIGINT", "DECIMAL", "NUMERIC", "INT4", "INT8", "REAL", "FLOAT4", "INT2", "SMALLINT"
            };
            DateTypes = new HashSet<string>
            {
                "DATE"
            };
            // The timestamp entry uses the full spelling TIMESTAMP WITHOUT TIME ZONE, and TIME is
            // listed with it. JSON and UUID below are grouped with the text types.
            TimestampTypes = new HashSet<string>
            {
                "TIMESTAMP WITHOUT TIME ZONE", "TIME"
            };
            TextTypes = new HashSet<string>
            {
                "CHAR", "TEXT", "VARCHAR", "BPCHAR", "JSON", "UUID"
            };
            SystemSchemas = new HashSet<string>
            {
                "pg_catalog", "information_schema", "pg_toast"
            };
        }

        public override bool IsCreateTableIfNotExistsSupported { get; } = true;
        public override bool IsDropTableIfExistsSupported { get; } = true;
        public override bool IsTruncateSupported { get; } = true;
        public override bool IsDateTimeKeywordsSupported { get; } = true;
        public override bool IsDateTimeKeywordsRequired { get; } = false;
        public override bool IsNullAllowedInMatching { get; } = true;
        /// <summary>
        /// PostgreSQL has a native boolean type, so the literals are TRUE and FALSE rather than 1
        /// and 0.
        /// </summary>
        public override string TrueLiteral { get; } = "TRUE";
        public override string FalseLiteral { get; } = "FALSE";
        public override string LikeEscapeSymbol { get; } = "\\";
        public override string TempTableKeyword { get; } = "TEMPORARY";
        public override bool IsNotNullColumnConstraintSupported { get; } = true;
        public override bool IsUniqueColumnConstraintSupported { get; } = true;
        /// <summary>
        /// True because PostgreSQL refuses further statements in a transaction after an error until
        /// it is rolled back, in full or to a savepoint.
        /// </summary>
        public override bool IsTransactionAbortedByError { get; } = true;
        public override bool IsRollbackToSavepointSupported { get; } = true;

        public override string WrapName(string name)
        {
            // Names are wrapped in double quotes, with the same true flag the MySQL dialect
            // passes.
            return WrapNameWith(name, true, "\"", null);
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            // Truncation drops the fractional seconds and keeps the time of day.
            return $"DATE_TRUNC('second', {expression})";
        }

        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            // Same clause order as the MySQL dialect: GetLimit follows ORDER BY and no subquery
            // wraps the result.
            return GetSelect(model) +
            GetSelectColumns(model) +
            GetFrom(model) +
            GetWhere(model, parameters, insertParameters) +
            GetGroupBy(model) +
            GetHaving(model, parameters, insertParameters) +
            GetOrderByColumns(model) +
            GetLimit(model, parameters);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // The double quote is the quote character, and the final argument is 63.
            SqlIdentifierValidation.ValidateQuotedIdentifierCommon(identifier, "\"", true, false, null, null, false, false, 63);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.NUMBER:
                    // Default names are lower-case, like the entries in _GetDataTypes. Any kind
                    // other than NUMBER and DATETIME gets varchar(255).
                    return DataTypeDefinition.Create(this, "numeric");
                case ColumnType.DATETIME:
                    return DataTypeDefinition.Create(this, "date");
                default: // TEXT
                    return DataTypeDefinition.CreateWithIntParameter(this, "varchar", 255);
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            // Short names (char, varchar) and long forms (character, character varying) are both
            // listed with matching length settings. The four timestamp and time types share
            // fractional-second arguments of 6.
            return new[]
            {
                DataType.CreateWithLength("char", 1, 65535),
                DataType.CreateWithLength("varchar", 255, 65535),
                new DataType("text"),
                new DataType("bit"), new DataType("bit varying"),
                new DataType("smallint"), new DataType("integer"),
                new DataType("bigint"), new DataType("real"),
                new DataType("double precision"),
                DataType.CreateWithPrecisionAndScale("decimal", 10, 0, 1000, 1000),
                new DataType("money"),
                new DataType("numeric"),
                DataType.CreateWithLength("character", 1, 65535),
                DataType.CreateWithLength("character varying", 255, 65535),

                // DATETIME
                new DataType("date"),
                DataType.CreateWithFractionalSeconds("timestamp without time zone", 6, 6),
                DataType.CreateWithFractionalSeconds("timestamp with time zone", 6, 6),
                DataType.CreateWithFractionalSeconds("time without time zone", 6, 6),
                DataType.CreateWithFractionalSeconds("time with time zone", 6, 6),
                new DataType("interval")
            };
        }

        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null,
            int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INTEGER";
                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // Null precision gives bare DECIMAL whatever the scale. Precision 8 gives
                    // DECIMAL(8); 8 with scale 3 gives DECIMAL(8,3).
                    if (precision == null)
                        return "DECIMAL";
                    if (scale == null)
                        return $"DECIMAL({precision.Value})";
                    return $"DECIMAL({precision.Value},{scale.Value})";
                case DbColumnTypeExtended.REAL:
                    // In PostgreSQL, FLOAT8 and plain FLOAT are both double precision.
                    return "FLOAT8";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "FLOAT";
                case DbColumnTypeExtended.CHAR:
                    return $"CHARACTER({charMaxLength.Value})";
                case DbColumnTypeExtended.VARCHAR:
                // VARCHAR and NVARCHAR share CHARACTER VARYING. charMaxLength must be set, or
                // .Value throws InvalidOperationException.
                case DbColumnTypeExtended.NVARCHAR:
                    return $"CHARACTER VARYING({charMaxLength.Value})";
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    // Both datetime kinds give TIMESTAMP, with the precision in parentheses when
                    // given and no range check: 6 gives TIMESTAMP(6).
                    if (datetimePrecision == null)
                        return "TIMESTAMP";
                    else
                        return $"TIMESTAMP({datetimePrecision.Value})";
                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";
                // UUID is also listed among the text types in the constructor.
                case DbColumnTypeExtended.GUID:
                    return "UUID";
                default:
                    throw new NotImplementedException($"Conversion from DbColumnTypeExtended type {columnType.ToString()} is not implemented yet");
            }
        }
    }
}
