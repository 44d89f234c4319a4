/*
 * Describes how Amazon Athena's SQL differs from the shared dialect base: which type names fall
 * into each category, which features are switched on or off, how names and text literals are
 * written, and how SELECT statements are assembled. The constructor fills the type-category sets,
 * and the overridden properties report capabilities and literal spellings. _GetDataTypes lists the
 * types on offer, GetTableColumnDefaultType picks a type for a new column from its broad kind, and
 * _GetExtendedColumnType turns an extended column type and its optional sizes into Athena type
 * text.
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
    [DisplayName("Amazon Athena")]
    public class AthenaDialect : SqlDialectBase
    {
        public AthenaDialect() : base()
        {
            // Sorts type names into number, date, timestamp and text groups. BOOLEAN appears in
            // _GetDataTypes but is in none of these sets.
            NumberTypes = new HashSet<string> { "TINYINT", "BIGINT", "DECIMAL", "DOUBLE", "REAL", "INT", "SMALLINT" };
            DateTypes = new HashSet<string> { "DATE" };
            TimestampTypes = new HashSet<string> { "TIMESTAMP" };
            TextTypes = new HashSet<string> { "VARBINARY", "STRING", "VARCHAR" };
            // INFORMATION_SCHEMA is the only schema marked as a system schema.
            SystemSchemas = new HashSet<string>() { "INFORMATION_SCHEMA" };
        }

        /// <summary>
        /// Athena accepts IF NOT EXISTS and IF EXISTS on table DDL, but this dialect reports
        /// TRUNCATE as unavailable.
        /// </summary>
        public override bool IsCreateTableIfNotExistsSupported { get => true; }
        public override bool IsDropTableIfExistsSupported { get => true; }
        public override bool IsTruncateSupported { get => false; }
        public override bool IsNullAllowedInMatching { get => true; }

        public override string TrueLiteral { get => "TRUE"; }
        public override string FalseLiteral { get => "FALSE"; }
        /// <summary>
        /// No escape symbol is given, matching the flag below that says LIKE wildcards cannot be
        /// escaped.
        /// </summary>
        public override string LikeEscapeSymbol { get => null; }
        public override bool IsLikeWildcardsEscapingSupported { get => false; }
        public override string TempTableKeyword { get => "TEMPORARY"; }
        public override bool IsNotNullColumnConstraintSupported { get => false; }
        public override bool IsUniqueColumnConstraintSupported { get => false; }

        /// <summary>
        /// Every transaction and savepoint feature is reported as unavailable.
        /// </summary>
        public override bool IsTransactionsSupported { get => false; }
        public override bool IsTransactionAbortedByError { get => false; }
        public override bool IsRollbackToSavepointSupported { get => false; }
        public override bool IsReleaseSavepointSupported { get => false; }

        /// <summary>
        /// Identifiers are returned exactly as given, with no quoting added.
        /// </summary>
        public override string WrapName(string name)
        {
            return name;
        }

        /// <summary>
        /// Doubles each single quote before quoting, so O'Brien becomes O''Brien. With escapeQuotes
        /// false the text goes in unchanged, so the caller must already have escaped it. Null text
        /// throws from Replace when escaping is on.
        /// </summary>
        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            if (escapeQuotes)
            {
                text = text.Replace("'", "''");
            }
            return StringUtil.InQuotes(text);
        }

        /// <summary>
        /// Casting to TIMESTAMP is how this dialect truncates a date-time value.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return "CAST(" + expression + " AS TIMESTAMP)";
        }

        /// <summary>
        /// Rounding has no Athena form here, so any caller that asks for it gets
        /// NotSupportedException.
        /// </summary>
        public override string CastDateTimeWithRounding(string expression)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Joins the clause builders in SQL clause order: SELECT, columns, FROM, WHERE, GROUP BY,
        /// HAVING, ORDER BY and LIMIT. Only WHERE and HAVING receive insertParameters.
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
            // Passes the dot, colon and backtick characters to the shared validator, together with
            // its flags.
            StdValidators.ValidateQuoted(identifier, "quoted identifier", true, true, false, ['.', ':', '`']);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            // Number maps to DOUBLE and Date to DATE. Every other kind, text included, becomes
            // VARCHAR with the parameter 255.
            switch (columnType)
            {
                case ColumnType.Number:
                    return DataTypeDefinition.Create(this, "DOUBLE");
                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");
                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            return new DataType[] {
                new DataType("TINYINT"),
                DataType.CreateWithLength("VARBINARY", 1, 255),
                new DataType("STRING"),
                DataType.CreateWithLength("VARCHAR", 255, 65535),

                new DataType("INT"),
                new DataType("SMALLINT"),
                new DataType("BIGINT"),

                DataType.CreateWithPrecisionAndScale("DECIMAL", 10, 0, 38, 38),
                new DataType("REAL"),
                new DataType("DOUBLE"),
                new DataType("BOOLEAN"),

                new DataType("DATE"),
                DataType.CreateWithFractionalSeconds("TIMESTAMP", 9, 9)
                };
        }

        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INT";
                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // With no precision the result is a plain DECIMAL. Precision 10 without a
                    // scale gives DECIMAL(10), and precision 10 with scale 2 gives DECIMAL(10,2).
                    // A scale passed without a precision is ignored.
                    if (precision == null)
                        return "DECIMAL";
                    if (scale == null)
                        return "DECIMAL(" + precision.Value.ToString() + ")";
                    return "DECIMAL(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                case DbColumnTypeExtended.REAL:
                    return "REAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE";

                // CHAR, VARCHAR and NVARCHAR need charMaxLength. If it is null, .Value throws
                // InvalidOperationException.
                case DbColumnTypeExtended.CHAR:
                    return "CHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR:
                // NVARCHAR shares VARCHAR's output, so a length of 50 gives VARCHAR(50).
                case DbColumnTypeExtended.NVARCHAR:
                    return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NTEXT:
                    return "STRING";

                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                    // Any datetimePrecision is rejected. A DATETIME request always yields a plain
                    // TIMESTAMP.
                    if (datetimePrecision != null)
                    {
                        throw new(
                            "In Athena, datetime precision is unlimited. " +
                            "You cannot specify precision for the 'datetime' type. " +
                            "Don't worry though, Athena can save datetimes with nanoseconds " +
                            "precision - call the TIMESTAMP(9) type to get that."
                            );
                    }

                    return "TIMESTAMP";

                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";
                // Extended types without a case here, such as REAL's neighbours not listed above,
                // throw NotImplementedException.
                default:
                    throw new NotImplementedException("Type " + columnType.ToString() + " not implemented");
            }
        }
    }
}
