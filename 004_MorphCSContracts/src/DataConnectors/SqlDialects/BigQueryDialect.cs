/*
 * Configures the shared SQL generator for Google BigQuery. The constructor fills the lowercase
 * native type sets used to classify columns and leaves the system schema set empty, while the flag
 * overrides tell the base class which statements, constraints and transaction features it may
 * emit. The other overrides supply backtick quoting, backslash escaping for literals and LIKE
 * patterns, the clause order of a SELECT, and the mapping from generic and extended column types
 * to BigQuery type names.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Extensions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.DataServices;
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    [DisplayName("Google BigQuery")]
    public class BigQueryDialect : SqlDialectBase
    {
        public BigQueryDialect()
        {
            // Catalog type names are matched against these entries as spelled here, in lowercase;
            // bool, bytes, time and timestamp are in none of the four sets.
            NumberTypes = new HashSet<string>() { "int64", "float64", "numeric" };
            DateTypes = new HashSet<string>() { "date" };
            TimestampTypes = new HashSet<string>() { "datetime" };
            TextTypes = new HashSet<string>() { "string" };

            SystemSchemas = new HashSet<string>();
        }


        public override bool IsCreateTableIfNotExistsSupported { get { return true; } }

        public override bool IsDropTableIfExistsSupported { get { return true; } }

        /// <summary>
        /// GenerateTruncateTableCommand throws for this dialect, so callers must check this flag
        /// before asking for a truncate.
        /// </summary>
        public override bool IsTruncateSupported { get { return false; } }

        public override bool IsDateTimeKeywordsSupported { get { return true; } }
        /// <summary>
        /// Every date and time literal must carry a keyword, which DateTimeLiteralKeyword supplies
        /// as datetime.
        /// </summary>
        public override bool IsDateTimeKeywordsRequired { get { return true; } }
        public override string DateTimeLiteralKeyword { get { return "datetime"; } }

        public override bool IsNullAllowedInMatching { get { return false; } }

        public override string TrueLiteral { get { return "true"; } }

        public override string FalseLiteral { get { return "false"; } }


        public override string LikeEscapeSymbol
        {
            get { return null; }
        }

        public override string TempTableKeyword { get { return "temp"; } }


        public override bool IsNotNullColumnConstraintSupported { get { return true; } }

        public override bool IsUniqueColumnConstraintSupported { get { return false; } }


        /// <summary>
        /// All three transaction flags are false, so nothing generated for this dialect can rely on
        /// commit, rollback or savepoints.
        /// </summary>
        public override bool IsTransactionsSupported { get { return false; } }
        public override bool IsTransactionAbortedByError { get { return false; } }
        public override bool IsRollbackToSavepointSupported { get { return false; } }


        public override bool IsExpressionAliasInGroupByAndHavingRequired { get { return true; } }


        public override string WrapName(string name)
        {
            return WrapNameWith(name, false, "`", null);
        }


        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            // Backslashes are doubled before quotes get a backslash prefix, so the added
            // backslashes are not doubled again; "a'\b" becomes "a\'\\b".
            if (escapeQuotes)
            {
                text = text.Replace("\\", "\\\\");
                text = text.Replace("'", "\\'");
            }

            return Util.StringUtil.InQuotes(text);
        }

        public override string EscapeForLike(string text)
        {
            // Backslash itself is escaped first, so a literal backslash in the text matches
            // itself in the pattern.
            return text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        /// <summary>
        /// Truncation is done with the datetime() function rather than a CAST.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return "datetime(" + expression + ")";
        }


        /// <summary>
        /// Clauses are concatenated in SQL order, each helper returning its own fragment; WHERE and
        /// HAVING receive the parameters and the insertParameters flag, and the row limit from
        /// GetLimit comes last.
        /// </summary>
        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            var sql = GetSelect(model);
            sql += GetSelectColumns(model); //selectcols

            sql += GetFrom(model);

            sql += GetWhere(model, parameters, insertParameters);
            sql += GetGroupBy(model);
            sql += GetHaving(model, parameters, insertParameters);

            sql += GetOrderByColumns(model);

            sql += GetLimit(model, parameters);

            return sql;
        }


        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Checks an identifier meant for backtick quoting, passing the backslash pair and the
            // other settings on to ValidateRichIdentifier.
            identifier.ValidateRichIdentifier("`", true, false, null, ("\\", "\\\\"), false, false, 128);
        }



        /// <summary>
        /// Number maps to float64 and DateTime to date, so a time part is not kept in such a
        /// column; text and every other kind map to string.
        /// </summary>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Number:
                    return DataTypeDefinition.Create(this, "float64");
                case ColumnType.DateTime:
                    return DataTypeDefinition.Create(this, "date");
                default: //text and all other
                    return DataTypeDefinition.Create(this, "string");
            }
        }

        /// <summary>
        /// Every BigQuery type is listed without length, precision or scale parameters.
        /// </summary>
        protected override DataType[] _GetDataTypes()
        {
            return new DataType[] {
                    new DataType ("bool"),

                    new DataType ("bytes"),

                    new DataType ("date"),
                    new DataType ("datetime"),

                    new DataType ("float64"),
                    new DataType ("int64"),
                    new DataType ("numeric"),

                    new DataType ("string"),

                    new DataType ("time"),

                    new DataType ("timestamp")
            };
        }



        /// <summary>
        /// Sized variants are rejected: a precision, scale or length given for DECIMAL, VARCHAR,
        /// NVARCHAR, DATETIME or DATETIME_SECONDARY throws, while datetimePrecision is ignored. INT
        /// and BIGINT both become int64, and unlisted kinds such as CHAR or REAL reach the default
        /// and throw NotImplementedException.
        /// </summary>
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "int64";
                case DbColumnTypeExtended.BIGINT:
                    return "int64";
                case DbColumnTypeExtended.DECIMAL:
                    if (scale.HasValue)
                        throw new Exception("BigQuery doesn't support scale in decimal type.");

                    if (precision.HasValue)
                        throw new Exception("BigQuery doesn't support precision in decimal type.");

                    return "numeric";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "float64";
                case DbColumnTypeExtended.VARCHAR:
                    if (charMaxLength.HasValue)
                        throw new Exception("BigQuery doesn't support charMaxLength in varchar type.");

                    return "string";
                case DbColumnTypeExtended.NVARCHAR:
                    if (charMaxLength.HasValue)
                        throw new Exception("BigQuery doesn't support charMaxLength in varchar type.");

                    return "string";
                case DbColumnTypeExtended.DATE:
                    return "date";
                case DbColumnTypeExtended.DATETIME:
                    if (precision.HasValue)
                        throw new Exception("BigQuery doesn't support precision in datetime type.");

                    return "datetime";
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    if (precision.HasValue)
                        throw new Exception("BigQuery doesn't support precision in datetime type when in timestamp format.");

                    return "timestamp";
                case DbColumnTypeExtended.BOOLEAN:
                    return "bool";
                default:
                    throw new NotImplementedException("Unknown DbColumnTypeExtended columnType: " + columnType.ToString() + " - unable to generate column type.");
            }
        }

        public override string GenerateTruncateTableCommand(DbTable table)
        {
            // Always throws, in line with IsTruncateSupported returning false.
            throw new NotSupportedException("BigQuery doesn't support TRUNCATE commands (as of May 2019).");
        }
    }
}
