/*
 * Describes PostgreSQL's variant of the shared dialect: type-name sets including a UUID set,
 * feature flags, double-quoted identifiers and the SQL type names used for new columns.
 * Insert-if-absent is delegated to the base ON CONFLICT DO NOTHING generator. UNION nulls are
 * handled by casting them in the first row, and CastedNullLiteral gives the typed NULL text for
 * each column type. GenerateCopyFromBinaryStreamCommand builds the header of a binary COPY bulk
 * load, which must then be fed rows whose fields follow the same column order. The class holds no
 * state beyond the sets filled in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("PostgreSQL")]
    public class PostgreSqlDialect
        : SqlDialectBase
    {
        public PostgreSqlDialect()
        {
            // Unlike the MySQL and Oracle dialects, this one also fills UuidTypes. The integer
            // aliases INT4 and INT8 and the float aliases FLOAT4 and FLOAT8 are listed explicitly.
            NumberTypes = new HashSet<string> { "DECIMAL", "INTEGER", "SMALLINT", "BIGINT", "DEC", "DOUBLE PRECISION", "INT4", "INT8", "FLOAT", "NUMERIC", "FLOAT4", "FLOAT8" };
            DateTypes = new HashSet<string> { "DATE" };
            // TIMESTAMP WITH TIME ZONE is a separate entry from TIMESTAMP.
            TimestampTypes = new HashSet<string> { "TIMESTAMP", "TIMESTAMP WITH TIME ZONE" };
            UuidTypes = new HashSet<string> { "UUID"};
            TextTypes = new HashSet<string> { "TEXT", "CHAR", "CHARACTER", "CHARACTER VARYING", "VARCHAR" };
            SystemSchemas = new HashSet<string> { "SYS", "INFORMATION_SCHEMA", "PG_CATALOG" };
        }

        public override bool IsInsertIfAbsentSupported => true;

        /// <summary>
        /// Caps the number of bind parameters in one command at 32767.
        /// </summary>
        public override int MaxParametersPerCommand => 32767;

        protected override string _GenerateInsertIfAbsentCommand(string tableName, string columnsList, string[] rows, string keyColumn)
        {
            // Rows are passed with keyColumn to the base ON CONFLICT DO NOTHING generator. With
            // that clause, PostgreSQL skips a row that would violate a unique constraint instead
            // of failing the whole statement.
            return this._GenerateInsertOnConflictDoNothingCommand(tableName, columnsList, rows, keyColumn);
        }

        public override bool IsCreateTableIfNotExistsSupported => true;

        public override bool IsDropTableIfExistsSupported => true;

        public override bool IsTruncateSupported => true;

        public override bool IsNullAllowedInMatching => true;

        /// <summary>
        /// PostgreSQL has a real boolean type, so the TRUE and FALSE keywords are used instead of 1
        /// and 0.
        /// </summary>
        public override string TrueLiteral => "TRUE";

        public override string FalseLiteral => "FALSE";

        public override string LikeEscapeSymbol => "\\";

        public override string TempTableKeyword => "TEMPORARY";

        /// <summary>
        /// A bare NULL in a UNION branch has no type of its own, and PostgreSQL may resolve it to
        /// text. That then clashes with numeric or date columns in other branches, which is why
        /// nulls in the first row are cast.
        /// </summary>
        public override SqlDialectBase.SelectUnionNullsHandlingMode SelectUnionNullsHandling => SqlDialectBase.SelectUnionNullsHandlingMode.CastNullsInFirstRow;

        public override bool IsNotNullColumnConstraintSupported => true;

        public override bool IsUniqueColumnConstraintSupported => true;

        /// <summary>
        /// Until the transaction or a savepoint is rolled back, further statements in it fail,
        /// which is why the savepoint support below matters for this dialect.
        /// </summary>
        public override bool IsTransactionAbortedByError => true; // PostgreSQL aborts transaction when SELECT statement fails

        public override bool IsRollbackToSavepointSupported => true;

        public override bool IsReleaseSavepointSupported => true;

        public override string WrapName(string name)
        {
            // Identifiers are wrapped in double quotes, which also makes PostgreSQL keep their
            // exact case.
            return WrapNameWith(name, true, "\"", null);
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            // Cuts off fractional seconds while keeping the timestamp type; for example,
            // 12:00:01.75 becomes 12:00:01.
            return $"DATE_TRUNC('second', {expression})";
        }

        public override string CastedNullLiteral(DbColumnType ct)
        {
            string pgTypeForNullCastCore;
            // Boolean yields NULL::BOOL and Number yields NULL::NUMERIC, while Text and any other
            // unmapped type fall through to a bare NULL.
            switch (ct)
            {
                case DbColumnType.Number:
                    pgTypeForNullCastCore = "NUMERIC";
                    break;
                case DbColumnType.Boolean:
                    pgTypeForNullCastCore = "BOOL";
                    break;
                case DbColumnType.Date:
                    pgTypeForNullCastCore = "DATE";
                    break;
                case DbColumnType.DateTime:
                    pgTypeForNullCastCore = "TIMESTAMP";
                    break;
                case DbColumnType.UUID:
                    pgTypeForNullCastCore = "UUID";
                    break;
                default:
                    pgTypeForNullCastCore = null;
                    break;
            }
            if (pgTypeForNullCastCore != null)
            {
                return "NULL::" + pgTypeForNullCastCore;
            }
            return "NULL";
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var model = modelWrapper.Model;
            // Uses the same clause order as the MySQL dialect, with LIMIT last.
            return GetSelect(model) + GetSelectColumns(model) + GetFrom(modelWrapper) + GetWhere(modelWrapper, insertParameters) + GetGroupBy(model) + GetHaving(modelWrapper, insertParameters) + GetOrderByColumns(model) + GetLimit(modelWrapper);
        }

        public string GenerateCopyFromBinaryStreamCommand(DbTable targetTable, DbColumn[] columns)
        {
            // For columns a and b this builds COPY <table>(<a>,<b>) FROM stdin BINARY, with a
            // comma before every column except the first. An empty array leaves empty parentheses.
            // The binary data sent afterwards must list its fields in this column order.
            StringBuilder sb = new StringBuilder("COPY ");
            sb.Append(this.WrapDbTableName(targetTable));
            sb.Append('(');
            for (int i = 0; i < columns.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(this.WrapColumnName(columns[i]));
            }
            sb.Append(") FROM stdin BINARY");
            return sb.ToString();
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // The final argument, 63, equals PostgreSQL's identifier length limit; the MySQL
            // dialect passes 64.
            identifier.RequireValidIdentifier("identifier", true, false, false, null, null, false, false, 63);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(DataServices.ColumnType columnType)
        {

            // Unlike in MySQL, Date maps to TIMESTAMP here; Number gives INTEGER and everything
            // else gives VARCHAR(255).
            switch (columnType)
            {
                case DataServices.ColumnType.Number:
                    return DataTypeDefinition.Create(this, "INTEGER");
                case DataServices.ColumnType.Date:
                    return DataTypeDefinition.Create(this, "TIMESTAMP");
                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
            }
        }

        /// <summary>
        /// The four-argument fractional-second entries pair a long type name with its short
        /// PostgreSQL alias, such as TIMETZ or TIMESTAMPTZ. NUMERIC's bound of 1000 matches
        /// PostgreSQL's maximum declared precision.
        /// </summary>
        protected override DataType[] _GetDataTypes()
        {
            //https://www.postgresql.org/docs/9.6/static/datatype.html
            return new[] {

                DataType.CreateWithLength("CHAR", 1, 65535),
                DataType.CreateWithLength("VARCHAR", 255, 65535),

                new DataType("TEXT"),

                new DataType("BIT"),
                new DataType("INT2"),
                new DataType("INT4"),
                new DataType("INT8"),
                new DataType("SMALLINT"),
                new DataType("BIGINT"),
                new DataType("REAL"),
                DataType.CreateWithPrecisionAndScale("NUMERIC", 10, 0, 1000, 1000),
                new DataType("SERIAL"),
                new DataType("INTEGER"),

                DataType.CreateWithLength("CHARACTER", 1, 65535),
                DataType.CreateWithLength("CHARACTER VARYING", 255, 65535),
                new DataType("TIMESTAMP"),
                DataType.CreateWithFractionalSeconds("TIME WITH TIME ZONE", "TIMETZ", 6, 6),
                DataType.CreateWithFractionalSeconds("TIME WITHOUT TIME ZONE", "TIME", 6, 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP WITH TIME ZONE", "TIMESTAMPTZ", 6, 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP WITHOUT TIME ZONE", "TIMESTAMP", 6, 6),

                new DataType("BOOLEAN"),
            };

        }

        protected override string _GetExtendedColumnType(
                DbColumnTypeExtended columnType,
                int? charMaxLength = default(int?),
                int? precision = default(int?),
                int? scale = default(int?),
                int? datetimePrecision = default(int?))
        {
            // https://www.postgresql.org/docs/9.4/static/datatype.html
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INTEGER";
                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // Follows the same DECIMAL logic as MySQL but spelled NUMERIC, giving NUMERIC,
                    // NUMERIC(p) or NUMERIC(p,s); a scale without a precision is dropped.
                    if (!precision.HasValue)
                    {
                        return "NUMERIC";
                    }
                    if (!scale.HasValue)
                    {
                        return "NUMERIC(" + precision.Value.ToString() + ")";
                    }
                    else
                    {
                        return "NUMERIC(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                    }
                case DbColumnTypeExtended.REAL:
                    return "FLOAT4"; // not "REAL", which might be 4 or 8 bytes on different architectures
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE PRECISION";
                case DbColumnTypeExtended.CHAR:
                    // The character types use the standard long spellings, and VARCHAR and
                    // NVARCHAR both give CHARACTER VARYING(n). A missing charMaxLength throws
                    // InvalidOperationException.
                    return "CHARACTER(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR:
                    return "CHARACTER VARYING(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NVARCHAR:
                    return "CHARACTER VARYING(" + charMaxLength.Value.ToString() + ")"; // charset "unicode" used
                case DbColumnTypeExtended.NTEXT:
                    return "TEXT"; // charset "unicode" used
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                // Both variants become TIMESTAMP, and the precision is written without a range
                // check, so 3 gives TIMESTAMP(3), whereas the MySQL dialect rejects values outside
                // 0 to 6.
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    if (!datetimePrecision.HasValue)
                    {
                        return "TIMESTAMP";
                    }
                    else
                    {
                        return "TIMESTAMP(" + datetimePrecision.Value.ToString() + ")";
                    }
                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOL";
                // GUID is supported here as the native UUID type, while any other unlisted type
                // throws NotImplementedException.
                case DbColumnTypeExtended.GUID:
                    return "UUID";
                default:
                    throw new NotImplementedException("Column type " + columnType.ToString() + " is not supported");
            }
        }
    }
}
