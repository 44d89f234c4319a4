/*
 * Describes the Databricks SQL dialect to the shared dialect code. The constructor fills the
 * type-name sets used to classify database column types, and the overridden properties declare
 * which statements, constraints and transaction features may be used. The overrides supply
 * backtick quoting, backslash-escaped text literals, timestamp casts, column comment commands and
 * type-name mapping. _GenerateSql builds a SELECT by concatenating inherited clause fragments in
 * clause order.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices.Aux;
using Morph.DataServices;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Text.Json;

using DbDataReader = System.Data.Common.DbDataReader;
using DbCommand = System.Data.Common.DbCommand;
using System.Net.Sockets;
using System.Linq;
using System.Transactions;
using System.CodeDom.Compiler;
using DuckDB.NET.Data;
using Microsoft.Data.SqlClient;
using System.Collections.Concurrent;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// <see href="https://docs.databricks.com/sql/language-manual/functions/"/>
    /// <seealso href="https://docs.databricks.com/sql/language-manual/sql-ref-limitations.html"/>
    [DisplayName("Databricks")]
    public class DatabricksDialect : SqlDialectBase
    {
        public DatabricksDialect()
        {
            // BYTE and BIGINTEGER are listed beside the usual names, so either spelling is
            // classified as a number; TIMESTAMP_NTZ counts as a timestamp.
            NumberTypes = new HashSet<string> { "INT", "DOUBLE", "FLOAT", "SMALLINT", "REAL", "BIGINT", "BIGINTEGER", "DECIMAL", "TINYINT", "BYTE" };
            DateTypes = new HashSet<string> { "DATE" };
            TimestampTypes = new HashSet<string> { "TIMESTAMP", "TIMESTAMP_NTZ" };
            TextTypes = new HashSet<string> { "STRING", "VARCHAR", "TEXT" };
            SystemSchemas = new HashSet<string> { "information_schema" };
        }

        /// <summary>
        /// IF [NOT] EXISTS, TRUNCATE and NOT NULL constraints are reported as available, while
        /// UNIQUE constraints and savepoint rollback or release are reported as unavailable.
        /// </summary>
        public override bool IsCreateTableIfNotExistsSupported => true;
        public override bool IsDropTableIfExistsSupported => true;
        public override bool IsTruncateSupported => true;
        public override bool IsNullAllowedInMatching => true;
        /// <summary>
        /// Booleans are compared against 1 and 0, so a true condition renders as col = 1.
        /// </summary>
        public override string TrueLiteral => "1";
        public override string FalseLiteral => "0";
        /// <summary>
        /// Backslash is the LIKE escape, so every LIKE condition gets an ESCAPE clause naming it.
        /// </summary>
        public override string LikeEscapeSymbol => @"\";
        /// <summary>
        /// Reading this property throws, so any request for a temporary table fails with this
        /// dialect.
        /// </summary>
        public override string TempTableKeyword => throw new NotSupportedException("Databricks does not support temporary tables.");
        public override bool IsNotNullColumnConstraintSupported => true;
        public override bool IsUniqueColumnConstraintSupported => false;
        public override bool IsTransactionAbortedByError => false;
        public override bool IsRollbackToSavepointSupported => false;
        public override bool IsReleaseSavepointSupported => false;

        public override string WrapName(string name)
        {
            // Quotes names with backticks.
            return WrapNameWith(name, true, "`", null);
        }

        /// <summary>
        /// Backslashes are doubled before the quotes get theirs; in the other order the added
        /// escapes would be doubled again. Example: a\b becomes a\\b and it's becomes it\'s. With
        /// escapeQuotes false the text goes to InQuotes unchanged.
        /// </summary>
        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            if (escapeQuotes)
            {
                text = text.Replace(@"\", @"\\");
                text = text.Replace("\"", @"\""");
                text = text.Replace("\'", @"\'");
            }
            return StringUtil.InQuotes(text);
        }

        /// <summary>
        /// Truncation converts straight to a timestamp without time zone; rounding first passes the
        /// value through from_utc_timestamp with 'UTC'.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return @"to_timestamp_ntz(" + expression + ")";
        }

        public override string CastDateTimeWithRounding(string expression)
        {
            return @"to_timestamp_ntz(from_utc_timestamp(" + expression + ", 'UTC'))";
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var model = modelWrapper.Model;

            var sel = GetSelect(model);

            var selectColumns = GetSelectColumns(model);

            var from = GetFrom(modelWrapper);

            var where = GetWhere(modelWrapper, insertParameters);

            var grpby = GetGroupBy(model);

            var having = GetHaving(modelWrapper, insertParameters);

            var ord = GetOrderByColumns(model);

            var limit = GetLimit(modelWrapper);

            // Fragments are joined with no separators, so each fragment must carry its own
            // spacing; only WHERE and HAVING receive insertParameters.
            return sel + selectColumns + from + where + grpby + having + ord + limit;
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            identifier.ValidateCommonName("identifier", true, false, false);
        }

        public override string GenerateAddCommentToColumnCommand(DbTable table, string columnName, string comment)
        {
            // Produces ALTER TABLE table ALTER COLUMN `column` COMMENT literal, with the comment
            // escaped by TextLiteral.
            var sb = new StringBuilder(@"ALTER TABLE ");
            sb.Append(WrapDbTableName(table));
            sb.Append(@" ALTER COLUMN ");
            sb.Append(WrapName(columnName));
            sb.Append(@" COMMENT ");
            sb.Append(TextLiteral(comment));
            return sb.ToString();
        }

        public override DataTypeDefinition GetTableColumnDefaultType(Morph.DataServices.ColumnType columnType)
        {
            // Text and any column type not listed fall back to STRING.
            switch (columnType)
            {
                case ColumnType.Number:
                    return DataTypeDefinition.Create(this, @"DOUBLE");
                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, @"DATE");
                case ColumnType.Text:
                default:
                    return DataTypeDefinition.Create(this, @"STRING");
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            return new DataType[]
            {
                new DataType(@"TINYINT"),
                new DataType(@"BYTE"),  // ALIAS for TINYINT
                new DataType(@"INT"),
                new DataType(@"SMALLINT"),
                DataType.CreateWithPrecisionAndScale(@"DECIMAL", 10, 0, 38, 37),
                new DataType(@"REAL"),
                new DataType(@"DOUBLE"),
                new DataType(@"DATE"),
                new DataType(@"TIMESTAMP"),
                new DataType(@"TIMESTAMP_NTZ"),  // Alias for "TIMESTAMP_WITHOUT_TIMEZONE"  ("_NTZ" means "No Time Zone" support)
                new DataType(@"BOOLEAN"),
                DataType.CreateWithLength(@"VARCHAR", 1, int.MaxValue),  // Must define max length for data frame VARCHARs, but "The types allow length between 1 and 2147483647" (https://docs.databricks.com/sql/language-manual/data-types/)
                DataType.CreateWithLength(@"TEXT", 1, int.MaxValue),  // Must define max length for data frame TEXTs, but "The types allow length between 1 and 2147483647" (https://docs.databricks.com/sql/language-manual/data-types/)
                new DataType(@"STRING"),
                new DataType(@"BINARY_TYPE"),
            };
        }

        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null,
            int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            // DECIMAL uses precision and scale only when given. No precision gives DECIMAL even if
            // a scale is passed, precision 10 alone gives DECIMAL(10), and precision 10 with scale
            // 2 gives DECIMAL(10, 2).
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INT";  // Alias for Integer
                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    if (precision == null)
                    {
                        return "DECIMAL";
                    }
                    else if (scale == null)
                    {
                        return "DECIMAL(" + precision.Value.ToString() + ")";
                    }
                    return "DECIMAL(" + precision.Value.ToString() + ", " + scale.Value.ToString() + ")";
                case DbColumnTypeExtended.REAL:
                    return "REAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE";
                case DbColumnTypeExtended.CHAR:
                    // charMaxLength.Value throws InvalidOperationException when no length was
                    // passed, for CHAR as for VARCHAR.
                    return "CHAR(" + charMaxLength.Value.ToString() + ")";  // https://docs.databricks.com/sql/language-manual/data-types/char-type.html
                case DbColumnTypeExtended.VARCHAR:
                case DbColumnTypeExtended.NVARCHAR:  // There is no NVARCHAR
                    return "VARCHAR(" + charMaxLength.Value.ToString() + ")";  // https://docs.databricks.com/sql/language-manual/data-types/varchar-type.html
                case DbColumnTypeExtended.NTEXT:  //- There is no NTEXT
                    return "STRING";  // https://docs.databricks.com/sql/language-manual/data-types/string-type.html
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                // DATETIME maps to the timestamp without time zone, DATETIME_SECONDARY to plain
                // TIMESTAMP.
                case DbColumnTypeExtended.DATETIME:
                    return "TIMESTAMP_NTZ";
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    return "TIMESTAMP";
                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";
                default:
                    // Any extended type not listed above throws NotImplementedException.
                    throw new NotImplementedException("Not implemented type generation for: " + columnType.ToString() + ".");
            }
        }
    }
}
