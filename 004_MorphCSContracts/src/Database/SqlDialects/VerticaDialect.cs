/*
 * Builds Vertica SQL. The constructor fills the base class's type-name sets and system schemas,
 * and the property overrides report supported statements, literals and savepoint behaviour. The
 * other overrides build SELECT text, null-safe comparisons, typed NULL literals and column type
 * names. Generated SELECT statements end with a LIMIT clause after ORDER BY. Multi-row inserts go
 * through the base class's union-based insert builder, with IsInsertUsesSelectUnionQuery and
 * SelectUnionNullsHandling set alongside CastedNullLiteral, which supplies the typed NULLs.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// <summary>
    /// CreateSqlDialectByDisplayName resolves this dialect from the name "Vertica". Like every
    /// dialect the factory builds, it needs a public parameterless constructor for
    /// Activator.CreateInstance.
    /// </summary>
    [DisplayName("Vertica")]
    public class VerticaDialect : SqlDialectBase
    {
        public VerticaDialect() : base()
        {
            // These are case-sensitive HashSet<string> instances. TIME counts as a timestamp, and
            // LONGVARCHAR is one of the text names.
            NumberTypes = new HashSet<string>{
                "NUMBER",
                "INTEGER",
                "INT",
                "FLOAT"
            };

            DateTypes = new HashSet<string> {
                "DATE"
            };

            TimestampTypes = new HashSet<string> {
                "TIMESTAMP",
                "TIME"
            };

            TextTypes = new HashSet<string> {
                "CHAR",
                "VARCHAR",
                "LONGVARCHAR"
            };

            // Only v_catalog and v_function are treated as system schemas.
            SystemSchemas = new HashSet<string>{
                "v_catalog",
                "v_function"
            };
        }

        /// <summary>
        /// Vertica supports IF NOT EXISTS, IF EXISTS, TRUNCATE and both savepoint operations, so
        /// these flags are true, the opposite of the Teradata dialect.
        /// </summary>
        public override bool IsCreateTableIfNotExistsSupported { get { return true; } }
        public override bool IsDropTableIfExistsSupported { get { return true; } }
        public override bool IsTruncateSupported { get { return true; } }
        public override bool IsNullAllowedInMatching { get { return true; } }
        public override string TrueLiteral { get { return "1"; } }
        public override string FalseLiteral { get { return "0"; } }
        public override string LikeEscapeSymbol { get { return "\\"; } }
        /// <summary>
        /// Only the TEMPORARY modifier is given here. TableKeyword is not overridden, so the table
        /// keyword comes from the base class.
        /// </summary>
        public override string TempTableKeyword { get { return "TEMPORARY"; } }
        public override bool IsInsertUsesSelectUnionQuery { get { return true; } }
        public override SelectUnionNullsHandlingMode SelectUnionNullsHandling {
            get {
                return SelectUnionNullsHandlingMode.CastNullsInAllRows;
            }
        }
        public override bool IsNotNullColumnConstraintSupported { get { return true; } }
        public override bool IsUniqueColumnConstraintSupported { get { return true; } }
        public override bool IsTransactionAbortedByError { get { return false; } }
        public override bool IsRollbackToSavepointSupported { get { return true; } }
        public override bool IsReleaseSavepointSupported { get { return true; } }

        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "\"");
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            // TIMESTAMP_TRUNC with 'SS' truncates to whole seconds, so 10:15:30.75 becomes
            // 10:15:30.
            return $"TIMESTAMP_TRUNC({expression}, 'SS')";
        }

        public override string GenerateNullSafeComparison(string expression1, string expression2) 
        {
            // The null-safe <=> compare treats two NULLs as equal and a NULL against any value as
            // unequal.
            return $"{expression1} <=> {expression2}";
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            SqlQueryModel model = modelWrapper.Model;

            var sqlBuilder = new StringBuilder();
            // The SELECT keyword and the column list go in one Append.
            sqlBuilder.Append(GetSelect(model) + GetSelectColumns(model));
            sqlBuilder.Append(GetFrom(modelWrapper));
            sqlBuilder.Append(GetWhere(modelWrapper, insertParameters));
            sqlBuilder.Append(GetGroupBy(model));
            sqlBuilder.Append(GetHaving(modelWrapper, insertParameters));
            sqlBuilder.Append(GetOrderByColumns(model));
            // LIMIT is appended last, after ORDER BY, so the row limit applies to the sorted rows.
            sqlBuilder.Append(GetLimit(modelWrapper));

            return sqlBuilder.ToString();
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Only null or empty identifiers are rejected.
            Ensure.NotNullOrEmpty(identifier);
        }

        public override string CastedNullLiteral(DbColumnType ct)
        {
            string nullLiteralType = null;

            // Mapped types yield a cast NULL, e.g. Date gives "NULL::DATE" and Number gives
            // "NULL::INTEGER". Text and other unmapped types give the plain literal NULL.
            switch (ct)
            {
                case DbColumnType.Number:
                    nullLiteralType = "INTEGER";
                    break;
                case DbColumnType.Boolean:
                    nullLiteralType = "BOOLEAN";
                    break;
                case DbColumnType.Date:
                    nullLiteralType = "DATE";
                    break;
                case DbColumnType.DateTime:
                    nullLiteralType = "TIMESTAMP";
                    break;
                case DbColumnType.UUID:
                    nullLiteralType = "UUID";
                    break;
            }

            // The :: suffix is the PostgreSQL-style cast that Vertica accepts, so DateTime gives
            // NULL::TIMESTAMP and UUID gives NULL::UUID.
            return nullLiteralType != null ? "NULL::" + nullLiteralType : "NULL";
        }
        protected override string _GenerateInsertCommand(string tableName, string columnsList, string[] rows)
        {
            // Unlike Teradata, no per-row statements are built here. The whole batch goes to the
            // base-class _GenerateInsertCommandWithUnion, with null as its last argument.
            return _GenerateInsertCommandWithUnion(tableName, columnsList, rows, null);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            // Integer and Date map directly; Text, Number and every other column type fall through
            // to VARCHAR(255).
            switch (columnType) {
                case ColumnType.Integer:
                    return DataTypeDefinition.Create(this, "INTEGER");

                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");

                case ColumnType.Text:
                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
            }
        }
        protected override DataType[] _GetDataTypes()
        {
            // The types this dialect offers. Length-based entries pass a length and a maxValue
            // cap; for example, VARCHAR has 80 with a cap of 65000.
            return new [] {
                DataType.CreateWithLength("BINARY", 1, maxValue: 65000),
                DataType.CreateWithLength("VARBINARY", 80, maxValue: 65000),
                DataType.CreateWithLength("LONG VARBINARY", 1048576, maxValue: 32000000),
                DataType.CreateWithLength("CHAR", 1, maxValue: 65000),
                DataType.CreateWithLength("VARCHAR", 80, maxValue: 65000),
                DataType.CreateWithLength("CHARACTER LONG VARYING", 1048576, maxValue: 32000000),
                new DataType("DATE"),
                DataType.CreateWithPrecisionAndScale("NUMERIC", 37, 15, 1024, 1023),
                new DataType("BOOLEAN"),
                new DataType("INTEGER"),
                new DataType("DOUBLE PRECISION"),
                DataType.CreateWithFractionalSeconds("TIME", 6, maxValue: 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, maxValue: 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP WITH TIME ZONE", 6, maxValue: 6),
                DataType.CreateWithFractionalSeconds("TIMETZ", 6, maxValue: 6),
            };
        }
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType) {
                case DbColumnTypeExtended.INT:
                    return "INTEGER";

                // BIGINT maps to INT, while INT maps to INTEGER.
                case DbColumnTypeExtended.BIGINT:
                    return "INT";

                case DbColumnTypeExtended.DECIMAL:
                    // Without a precision, DECIMAL falls back to FLOAT. Precision 12 gives
                    // NUMERIC(12), and precision 12 with scale 4 gives NUMERIC(12,4), with no
                    // space after the comma. A scale without a precision is ignored.
                    if (precision == null) {
                        return "FLOAT";
                    } else if (scale == null) {
                        return $"NUMERIC({precision.Value.ToString()})";
                    }

                    return $"NUMERIC({precision.Value.ToString()},{scale.Value.ToString()})";

                case DbColumnTypeExtended.REAL:
                    // REAL and DOUBLE_PRECISION both become FLOAT.
                    return "FLOAT";

                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "FLOAT";

                case DbColumnTypeExtended.CHAR:
                    return $"CHAR({charMaxLength.Value.ToString()})";

                case DbColumnTypeExtended.VARCHAR:
                // NVARCHAR shares VARCHAR(n). charMaxLength must be set, or .Value throws
                // InvalidOperationException.
                case DbColumnTypeExtended.NVARCHAR:
                    return $"VARCHAR({charMaxLength.Value.ToString()})";

                case DbColumnTypeExtended.NTEXT:
                    // NTEXT becomes LONG VARCHAR; the interpolated string has no placeholders.
                    return $"LONG VARCHAR";

                case DbColumnTypeExtended.DATE:
                    return "DATE";

                case DbColumnTypeExtended.DATETIME:
                    // A null precision gives TIMESTAMP; precision 6 gives TIMESTAMP(6).
                    return datetimePrecision == null ? "TIMESTAMP" : $"TIMESTAMP({datetimePrecision.Value.ToString()})";

                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";

                default:
                    // Any column type without a case throws NotImplementedException.
                    throw new NotImplementedException("Vertica dialect does not support the requested column type of " + columnType.ToString() + ".");
            }
        }
    }
}
