/*
 * Describes how Google BigQuery's SQL differs from the shared dialect base: type categories,
 * feature flags, backtick-wrapped names, backslash-escaped text, prefixed date literals and the
 * SELECT clause order. The constructor fills the type-category sets, and the overridden properties
 * report capabilities. The type methods map broad and extended column kinds to BigQuery's
 * parameterless types, and they throw when a caller supplies a length, precision or scale that
 * this mapping cannot express. Truncate is both reported as unsupported and made to throw.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("Google BigQuery")]
    public class BigQueryDialect : SqlDialectBase
    {
        public BigQueryDialect() : base()
        {
            // Sorts type names into number, date, timestamp and text groups. No system schemas are
            // listed.
            NumberTypes = new HashSet<string> { "INT64", "DECIMAL", "DOUBLE", "FLOAT64", "NUMERIC", "REAL" };
            DateTypes = new HashSet<string> { "DATE" };
            TimestampTypes = new HashSet<string> { "DATETIME" };
            TextTypes = new HashSet<string> { "STRING" };
            SystemSchemas = new HashSet<string>();
        }

        public override bool IsCreateTableIfNotExistsSupported { get => true; }
        public override bool IsDropTableIfExistsSupported { get => true; }
        public override bool IsTruncateSupported { get => false; }
        /// <summary>
        /// Nulls are reported as not allowed in matching.
        /// </summary>
        public override bool IsNullAllowedInMatching { get => false; }

        public override string TrueLiteral { get => "true"; }
        public override string FalseLiteral { get => "false"; }
        public override string LikeEscapeSymbol { get => null; }
        public override string TempTableKeyword { get => "TEMPORARY"; }
        public override bool IsNotNullColumnConstraintSupported { get => true; }
        public override bool IsUniqueColumnConstraintSupported { get => false; }

        public override bool IsTransactionsSupported { get => false; }
        public override bool IsTransactionAbortedByError { get => false; }
        public override bool IsRollbackToSavepointSupported { get => false; }
        public override bool IsReleaseSavepointSupported { get => false; }
        /// <summary>
        /// Expressions in GROUP BY and HAVING are reported as needing an alias.
        /// </summary>
        public override bool IsExpressionAliasInGroupByAndHavingRequired { get => true; }

        public override string WrapName(string name)
        {
            // Backtick is the wrapping character. The same character is what
            // ValidateQuotedIdentifier expects.
            return this.WrapNameWith(name, false, "`", null);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, because the reverse order would
        /// double the backslash just added before each quote. Example: it's becomes it\'s, and a\b
        /// becomes a\\b. Null text throws from Replace when escaping is on.
        /// </summary>
        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            if (escapeQuotes)
            {
                text = text.Replace(@"\", @"\\");
                text = text.Replace("'", @"\'");
            }
            return StringUtil.InQuotes(text);
        }

        /// <summary>
        /// The date string is inserted between the prefix and the closing quote exactly as given,
        /// so a value d becomes primitive_date'd'. Callers must pass an already formatted string.
        /// </summary>
        public override string DateLiteral(string date)
        {
            return "primitive_date'" + date + "'";
        }

        /// <summary>
        /// Works the same way as DateLiteral but with the date_time prefix, so d becomes
        /// date_time'd'.
        /// </summary>
        public override string DateTimeLiteral(string date)
        {
            return "date_time'" + date + "'";
        }

        /// <summary>
        /// Casting to DATETIME is how this dialect truncates a date-time value.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return "CAST(" + expression + " AS DATETIME)";
        }

        /// <summary>
        /// Builds the statement in the same clause order as the other dialects. Only WHERE and
        /// HAVING receive insertParameters.
        /// </summary>
        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var queryModel = modelWrapper.Model;
            return
                GetSelect(queryModel) +
                GetSelectColumns(queryModel) +
                GetFrom(modelWrapper) +
                GetWhere(modelWrapper, insertParameters) +
                GetGroupBy(queryModel) +
                GetHaving(modelWrapper, insertParameters) +
                GetOrderByColumns(queryModel) +
                GetLimit(modelWrapper);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Gives the validator a backtick pair as the opening and closing delimiters, alongside
            // its flags.
            StdValidators.ValidateQuoted(identifier, "quoted identifier", true, false, false, null, ("`", "`"));
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            // Text falls to the default case and becomes STRING, which has no length parameter.
            switch (columnType)
            {
                case ColumnType.Number:
                    return DataTypeDefinition.Create(this, "DOUBLE");
                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");
                default:
                    return DataTypeDefinition.Create(this, "STRING");
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            // Every entry is created without length, precision or fractional-second settings.
            return new DataType[] {
                new DataType("BOOL"),
                new DataType("BYTES"),
                new DataType("DATE"),
                new DataType("DATETIME"),
                new DataType("DOUBLE"),
                new DataType("INT64"),
                new DataType("DECIMAL"),
                new DataType("STRING"),
                new DataType("NUMERIC"),
                new DataType("TIMESTAMP")
                };
        }

        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {
                // INT and BIGINT both map to INT64.
                case DbColumnTypeExtended.INT:
                    return "INT64";
                case DbColumnTypeExtended.BIGINT:
                    return "INT64";
                case DbColumnTypeExtended.DECIMAL:
                    // Scale is checked before precision, so a request with both set reports the
                    // scale error. Only a DECIMAL with neither set succeeds.
                    if (scale != null)
                    {
                        throw new(
                            "In Google BigQuery, Decimal datatype has no scale."
                            );
                    }

                    if (precision != null)
                    {
                        throw new(
                            "In Google BigQuery, Decimal datatype has no precision."
                            );
                    }
                    return "DECIMAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE";

                // A length is rejected for VARCHAR and NVARCHAR alike, because STRING takes none.
                case DbColumnTypeExtended.VARCHAR:
                    if (charMaxLength != null)
                    {
                        throw new(
                            "In Google BigQuery, String datatype has no length."
                            );
                    }
                    return "STRING";
                case DbColumnTypeExtended.NVARCHAR:
                    if (charMaxLength != null)
                    {
                        throw new(
                            "In Google BigQuery, String datatype has no length."
                            );
                    }
                    return "STRING";
                case DbColumnTypeExtended.NTEXT:
                    return "STRING";

                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                    // This branch checks precision, not datetimePrecision. With precision unset it
                    // returns DATETIME.
                    if (precision != null)
                    {
                        throw new(
                            "In Google BigQuery, Datetime datatype has no precision - precision is datetime " +
                            "parameter of DbColumnTypeExtended.DATETIME_SECONDARY"
                            );
                    }
                    return "DATETIME";
                // This type is emitted as TIMESTAMP and likewise rejects a precision.
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    if (precision != null)
                    {
                        throw new(
                            "In Google BigQuery, Timestamp datatype has no precision."
                            );
                    }
                    return "TIMESTAMP";

                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOL";
                // Kinds without a case here, such as REAL and CHAR, throw NotImplementedException.
                default:
                    throw new NotImplementedException("Type " + columnType.ToString() + " not implemented");
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, which matches IsTruncateSupported being false.
        /// </summary>
        public override string GenerateTruncateTableCommand(DbTable table)
        {
            throw new NotSupportedException("The Truncate command is not supported by BigQuery dialect");
        }
    }
}
