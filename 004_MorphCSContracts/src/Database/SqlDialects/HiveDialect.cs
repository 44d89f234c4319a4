/*
 * Adapts SqlDialectBase to Hive SQL. Compared with the other dialects, it leaves names unquoted,
 * escapes string literals with backslashes, reports no transaction or savepoint support and gives
 * no LIKE escape symbol. Date-time values are cast to TIMESTAMP for truncation and rounded to
 * whole seconds through epoch seconds. Queries use the usual clause order with a trailing limit,
 * and type mapping accepts one datetime kind with no custom precision.
 */
using System;
using System.Collections.Generic;

using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("Hive SQL")]
    public class HiveDialect : SqlDialectBase
    {
        public HiveDialect()
            : base()
        {
            NumberTypes = new HashSet<string> { "SMALLINT", "BIGINT", "INT", "INTEGER", "FLOAT", "DOUBLE", "DECIMAL" };
            DateTypes = new HashSet<string> { "DATE" };
            TimestampTypes = new HashSet<string> { "TIMESTAMP" };
            TextTypes = new HashSet<string> { "STRING", "VARCHAR", "CHAR" };
            SystemSchemas = new HashSet<string> { "information_schema" };
        }

        public override bool IsCreateTableIfNotExistsSupported
        {
            get { return true; }
        }

        public override bool IsDropTableIfExistsSupported
        {
            get { return true; }
        }

        public override bool IsTruncateSupported
        {
            get { return true; }
        }

        public override bool IsNullAllowedInMatching
        {
            get { return true; }
        }

        public override string TrueLiteral
        {
            get { return "true"; }
        }

        public override string FalseLiteral
        {
            get { return "false"; }
        }

        /// <summary>
        /// No escape character is given for LIKE patterns; null is returned instead of a symbol.
        /// </summary>
        public override string LikeEscapeSymbol
        {
            get { return null; }
        }

        public override string TempTableKeyword
        {
            get { return "LOCAL TEMPORARY"; }
        }

        public override bool IsNotNullColumnConstraintSupported
        {
            get { return false; }
        }

        public override bool IsUniqueColumnConstraintSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Transactions are reported as unsupported altogether, alongside the savepoint flags
        /// below.
        /// </summary>
        public override bool IsTransactionsSupported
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

        /// <summary>
        /// Names are returned as given, with no quoting added.
        /// </summary>
        public override string WrapName(string name)
        {
            return name;
        }

        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            // Backslashes are doubled before quotes are escaped; in the other order, the backslash
            // added before each quote would itself be doubled. Example: it's becomes it\'s and a\b
            // becomes a\\b before being passed to StringUtil.InQuotes. With escapeQuotes false the
            // text passes through unchanged, and a null text with escaping on throws
            // NullReferenceException.
            if (escapeQuotes)
            {
                text = text.Replace(@"\", @"\\").Replace("'", @"\'");
            }
            return StringUtil.InQuotes(text);
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            return "CAST (" + expression + " AS TIMESTAMP)";
        }

        public override string CastDateTimeWithRounding(string expression)
        {
            // Rounds to whole seconds through epoch seconds: UNIX_TIMESTAMP converts the value,
            // ROUND with 0 digits rounds it, and FROM_UNIXTIME converts it back. The verbatim
            // string keeps its line break and indentation inside the SQL.
            return @"FROM_UNIXTIME(ROUND(
        UNIX_TIMESTAMP("+expression+@"), 0))";
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var model = modelWrapper.Model;
            // Same clause order as the Exasol dialect, with GetLimit appended after ORDER BY.
            return GetSelect(model) + GetSelectColumns(model)
                      + GetFrom(modelWrapper) + GetWhere(modelWrapper, insertParameters) + GetGroupBy(model)
                      + GetHaving(modelWrapper, insertParameters) + GetOrderByColumns(model)
                      + GetLimit(modelWrapper);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Delegates to the shared check with Hive-specific arguments, including '.', ':' and
            // the backtick as extra characters and the number 128; StringUtil defines what each
            // argument means.
            StringUtil.ThrowIfNotQuotedIdentifier(identifier, "Hive SQL", true, true, false, new[] { '.', ':', '`' }, null, false, false, 128);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            // Number maps to DOUBLE, Date to DATE, and anything else to VARCHAR(255).
            switch (columnType)
            {
                case ColumnType.Number:
                    return DataTypeDefinition.Create(this, "DOUBLE");
                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");
                default:
                    return DataTypeDefinition.CreateWithIntParameter(
                               this, "VARCHAR", 255);
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            // STRING is listed with no length arguments, unlike CHAR and VARCHAR.
            return new[]
                   {
                       new DataType("BOOLEAN"),

                       DataType.CreateWithLength("CHAR", 1, 255),
                       new DataType("STRING"),
                       DataType.CreateWithLength("VARCHAR", 255, 65535),
                       
                       new DataType("INT"),
                       new DataType("SMALLINT"),
                       new DataType("INTEGER"),
                       new DataType("BIGINT"),
                       DataType.CreateWithPrecisionAndScale("DECIMAL", 10, 0, 38, 38),
                       new DataType("FLOAT"),
                       new DataType("DOUBLE"),

                       new DataType("DATE"),
                       DataType.CreateWithFractionalSeconds("TIMESTAMP", 9, 9),
                   };
        }

        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null,
                                                         int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            // REAL maps to FLOAT, DOUBLE_PRECISION to DOUBLE, NVARCHAR to VARCHAR and NTEXT to
            // STRING. There is no DATETIME_SECONDARY case, so it reaches the default and throws
            // NotImplementedException like any other unlisted value.
            switch (columnType)
            {
                case DbColumnTypeExtended.INT: return "INT";
                case DbColumnTypeExtended.BIGINT: return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // The DECIMAL rule matches the other dialects: precision 10 with scale 2 gives
                    // DECIMAL(10,2), and precision alone gives DECIMAL(10); a scale without a
                    // precision is ignored.
                    if (!precision.HasValue)
                    {
                        return "DECIMAL";
                    }
                    else if (!scale.HasValue)
                    {
                        return "DECIMAL(" + precision.Value.ToString() + ")";
                    }
                    else
                    {
                        return "DECIMAL(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                    }
                case DbColumnTypeExtended.REAL: return "FLOAT";
                case DbColumnTypeExtended.DOUBLE_PRECISION: return "DOUBLE";
                // Lengths come from charMaxLength.Value, which throws InvalidOperationException
                // when no length is passed.
                case DbColumnTypeExtended.CHAR: return "CHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR: return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NVARCHAR: return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NTEXT: return "STRING";
                case DbColumnTypeExtended.DATE: return "DATE";
                case DbColumnTypeExtended.DATETIME:
                    // Any requested datetime precision is rejected with an exception rather than
                    // ignored.
                    if (datetimePrecision.HasValue)
                    {
                        throw new Exception("Hive does not support custom column precision for datetime columns.");
                    }
                    return "TIMESTAMP";
                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";

                default:
                    throw new NotImplementedException("Type of column '" + columnType.ToString() + "' is not supported.");
            }
        }
    }
}
