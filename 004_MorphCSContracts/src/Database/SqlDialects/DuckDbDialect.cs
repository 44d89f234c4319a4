/*
 * Describes DuckDB's SQL dialect to the shared dialect base. The constructor fills the sets that
 * sort DuckDB type names into number, date, timestamp, UUID and text groups. The override
 * properties declare which SQL features and literals the dialect uses. Queries are built by
 * joining clause fragments from base helpers in SQL clause order. Generic column kinds and
 * extended column types are mapped to DuckDB type names.
 */
using System;
using System.Collections.Generic;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using Morph.CSContracts;
using Morph.CSContracts.Queries;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("DuckDB")]
    public class DuckDbDialect : SqlDialectBase
    {
        public DuckDbDialect() : base()
        {
            // These sets, apart from TextTypes, use the default case-sensitive comparer, so a type
            // name must match the spelling here exactly to be classified.
            NumberTypes = new HashSet<string>()
            {
                "TinyInt", "SmallInt", "Integer", "BigInt",
                "UTinyInt", "USmallInt", "Int128", "UInt128",
                "UInt64", "UInt32", "HugeInt",
                "Decimal", "Real", "Double"
            };

            DateTypes = new HashSet<string> { "Date" };

            TimestampTypes = new HashSet<string>
            {
                "Timestamp",
                "DateTime",
                "Timestamp_s",
                "Timestamp_ms",
                "Timestamp_ns"
            };

            UuidTypes = new HashSet<string> { "UUID" };

            // Varchar, as listed in _GetDataTypes, is classified as text through this set. The
            // set ignores case, as the type names arrive upper-cased (VARCHAR).
            TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Text", "Varchar", "Bpchar" };

            // An empty set, so no schema name is listed as a system schema for this dialect.
            SystemSchemas = new HashSet<string>();
        }

        #region public configuration

        public override bool IsCreateTableIfNotExistsSupported => true;

        public override bool IsDropTableIfExistsSupported => true;

        public override bool IsTruncateSupported => true;
        public override bool IsNullAllowedInMatching => true;
        public override string TrueLiteral => "TRUE";
        public override string FalseLiteral => "FALSE";
        /// <summary>
        /// The C# literal "\\" is a single backslash character, used as the escape symbol in LIKE
        /// patterns.
        /// </summary>
        public override string LikeEscapeSymbol => "\\";
        public override string TempTableKeyword => "TEMPORARY";

        public override SelectUnionNullsHandlingMode SelectUnionNullsHandling
            => SelectUnionNullsHandlingMode.None;

        public override bool IsNotNullColumnConstraintSupported => true;

        public override bool IsUniqueColumnConstraintSupported => true;

        public override bool IsTransactionAbortedByError => true;

        // No SQL ROLLBACK TO SAVEPOINT
        public override bool IsRollbackToSavepointSupported => false;

        // No SQL RELEASE SAVEPOINT
        public override bool IsReleaseSavepointSupported => false;

        #endregion

        #region SQL-building primitives

        /// <summary>
        /// Identifiers are wrapped in double quotes through the shared WrapNameWith helper.
        /// </summary>
        public override string WrapName(string name)
            => WrapNameWith(name, true, "\"", null);

        /// <summary>
        /// TRY_CAST returns NULL for a value that cannot be converted, so a bad value does not fail
        /// the whole query.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
            => "TRY_CAST(" + expression + " AS Timestamp)";

        #endregion

        #region SQL Gen

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var queryModel = modelWrapper.Model;

            // The fragments are simply concatenated, so this order (SELECT, columns, FROM, WHERE,
            // GROUP BY, HAVING, ORDER BY, LIMIT) fixes the clause order of the SQL. Only WHERE and
            // HAVING are passed insertParameters.
            string sql =
                GetSelect(queryModel)
                + GetSelectColumns(queryModel)
                + GetFrom(modelWrapper)
                + GetWhere(modelWrapper, insertParameters)
                + GetGroupBy(queryModel)
                + GetHaving(modelWrapper, insertParameters)
                + GetOrderByColumns(queryModel)
                + GetLimit(modelWrapper);

            return sql;
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // The shared validator receives the dialect name "DuckDB" for this check.
            Validators.ValidateSqlIdentifier(identifier, "DuckDB", true);
        }
        #endregion

        public override DataTypeDefinition GetTableColumnDefaultType(Morph.DataServices.ColumnType columnType)
        {
            // Number maps to Double and Date maps to Date. Every other column kind, including any
            // added later, falls to Text.
            switch (columnType)
            {
                case Morph.DataServices.ColumnType.Number:
                    return DataTypeDefinition.Create(this, "Double");
                case Morph.DataServices.ColumnType.Date:
                    return DataTypeDefinition.Create(this, "Date");
                default:
                    return DataTypeDefinition.Create(this, "Text");
            }
        }

        #region Data Types

        protected override DataType[] _GetDataTypes()
        {
            // Decimal is the only entry built with precision and scale values; the rest are bare
            // names. Time, TimeTz, TimestampTz, Interval and Boolean appear in none of the type
            // sets filled by the constructor.
            return new DataType[]
            {
                new DataType("TinyInt"),
                new DataType("SmallInt"),
                new DataType("Integer"),
                new DataType("BigInt"),
                new DataType("UTinyInt"),
                new DataType("UInt32"),
                new DataType("UInt64"),
                new DataType("UInt128"),
                new DataType("USmallInt"),
                new DataType("Int128"),
                new DataType("HugeInt"),
                DataType.CreateWithPrecisionAndScale("Decimal", 18, 3, 38, 38),
                new DataType("Real"),
                new DataType("Double"),
                new DataType("Varchar"),
                new DataType("Date"),
                new DataType("Time"),
                new DataType("TimeTz"),
                new DataType("TimestampTz"),
                new DataType("Timestamp"),
                new DataType("DateTime"),
                new DataType("Timestamp_s"),
                new DataType("Timestamp_ms"),
                new DataType("Timestamp_ns"),
                new DataType("Interval"),
                new DataType("Boolean"),
                new DataType("Text"),
                new DataType("UUID"),
                new DataType("Bpchar")
            };
        }

        #endregion

        #region Method as function objects

        protected override string _GetExtendedColumnType(
            DbColumnTypeExtended columnType,
            int? charMaxLength = null,
            int? precision = null,
            int? scale = null,
            int? datetimePrecision = null)
        {
            // Every character type (CHAR, VARCHAR, NVARCHAR, NTEXT) becomes Text, so charMaxLength
            // has no effect, and datetimePrecision is not read at all.
            switch (columnType)
            {
                case DbColumnTypeExtended.INT: return "Integer";
                case DbColumnTypeExtended.BIGINT: return "BigInt";
                case DbColumnTypeExtended.DECIMAL:
                    // Precision 10 with scale 2 gives "Decimal(10, 2)", and precision 10 alone
                    // gives "Decimal(10)". A scale given without a precision is dropped, giving
                    // plain "Decimal".
                    if (!precision.HasValue) return "Decimal";
                    if (!scale.HasValue) return "Decimal(" + precision.Value + ")";
                    return "Decimal(" + precision.Value + ", " + scale.Value + ")";
                case DbColumnTypeExtended.REAL: return "Real";
                case DbColumnTypeExtended.DOUBLE_PRECISION: return "Double";
                case DbColumnTypeExtended.CHAR: return "Text";
                case DbColumnTypeExtended.VARCHAR: return "Text";
                case DbColumnTypeExtended.NVARCHAR: return "Text";
                case DbColumnTypeExtended.NTEXT: return "Text";
                case DbColumnTypeExtended.DATE: return "Date";
                case DbColumnTypeExtended.DATETIME: return "Timestamp";
                case DbColumnTypeExtended.DATETIME_SECONDARY: return "Timestamp_Ns";
                case DbColumnTypeExtended.BOOLEAN: return "Boolean";
                case DbColumnTypeExtended.GUID: return "UUID";
            }

            // Any enum value without a case above, such as one added to DbColumnTypeExtended
            // later, ends here and throws.
            throw new NotImplementedException("Not implemented " + columnType.ToString() + " - yet");
        }
        #endregion
    }
}
