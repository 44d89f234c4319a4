/*
 * Configures SQL generation and type handling for Exasol on top of SqlDialectBase. The constructor
 * fills the type-name sets and system schemas, the property overrides fix capability flags and
 * literals, and the remaining overrides build SELECT text, classify database types and produce DDL
 * type names. Types travel both ways: _GetColumnTypeInternal maps a type string read from the
 * database to a DbColumnType, while GetTableColumnDefaultType and _GetExtendedColumnType turn
 * abstract types into Exasol type text.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Text;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("Exasol")]
    public class ExasolDialect : SqlDialectBase
    {
        public ExasolDialect() : base()
        {
            // Only DOUBLE and DOUBLE PRECISION are listed as number names; DECIMAL columns are
            // classed as numbers by the prefix check in _GetColumnTypeInternal instead.
            NumberTypes = new HashSet<string>
                          {
                              "DOUBLE",
                              "DOUBLE PRECISION"
                          };
            // Left empty; in this class CHAR and VARCHAR types are recognised by the substring
            // test in _GetColumnTypeInternal, which runs before the base fallback.
            TextTypes = new HashSet<string>();
            DateTypes = new HashSet<string>
                        {
                            "DATE"
                        };
            TimestampTypes = new HashSet<string>
                             {
                                 "TIMESTAMP",
                                 "TIMESTAMP WITH LOCAL TIME ZONE"
                             };
            SystemSchemas = new HashSet<string>
                            {
                                "NATIVE",
                                "SYS"
                            };
        }

        public override bool IsCreateTableIfNotExistsSupported => true;

        public override bool IsDropTableIfExistsSupported => true;

        public override bool IsTruncateSupported => true;

        public override bool IsNullAllowedInMatching => true;

        public override string TrueLiteral => "TRUE";

        public override string FalseLiteral => "FALSE";

        public override string LikeEscapeSymbol => "\\";

        public override string TempTableKeyword => "LOCAL TEMPORARY";

        public override bool IsNotNullColumnConstraintSupported => true;

        public override bool IsUniqueColumnConstraintSupported => false;

        /// <summary>
        /// Exasol is reported as keeping a transaction usable after an error, and neither savepoint
        /// rollback nor savepoint release is offered.
        /// </summary>
        public override bool IsTransactionAbortedByError => false;

        public override bool IsRollbackToSavepointSupported => false;

        public override bool IsReleaseSavepointSupported => false;

        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "\"");
        }

        /// <summary>
        /// Returns the expression unchanged and adds no cast, unlike HiveDialect and
        /// MariaDbDialect, which wrap it in a CAST.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return expression;
        }

        public override void WrapMultipleSqlStatementsIfRequired(StringBuilder sb)
        {
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            // Clauses are joined in SQL order with GetLimit last, so the row limit follows ORDER
            // BY.
            var model = modelWrapper.Model;
            return GetSelect(model) + GetSelectColumns(model)
                      + GetFrom(modelWrapper) + GetWhere(modelWrapper, insertParameters) + GetGroupBy(model)
                      + GetHaving(modelWrapper, insertParameters) + GetOrderByColumns(model)
                      + GetLimit(modelWrapper);
        }

        /// <summary>
        /// Checks run in order and the first match wins: a DECIMAL prefix gives Number, any name
        /// containing CHAR (CHAR, VARCHAR) gives Text, and a TIME prefix (TIMESTAMP, TIMESTAMP WITH
        /// LOCAL TIME ZONE) gives DateTime; anything else goes to the base. The tests are
        /// case-sensitive, so the canonized name is expected in upper case. Example: "VARCHAR(255)"
        /// contains CHAR and returns Text.
        /// </summary>
        protected override DbColumnType _GetColumnTypeInternal(string canonizedColumnType, string columnSize)
        {
            if (canonizedColumnType.StartsWith("DECIMAL"))
            {
                return DbColumnType.Number;
            }

            if (canonizedColumnType.Contains("CHAR"))
            {
                return DbColumnType.Text;
            }

            if (canonizedColumnType.StartsWith("TIME"))
            {
                return DbColumnType.DateTime;
            }

            return base._GetColumnTypeInternal(canonizedColumnType, columnSize);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Delegates to the shared identifier check with Exasol-specific arguments, including
            // '.' as an extra character and the number 128; StringUtil defines what each argument
            // means.
            StringUtil.ThrowIfNotQuotedIdentifier(identifier, "Exasol", true, false, false, new[] { '.' }, null, false, false, 128);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            // Number maps to DOUBLE and Date to DATE; every other ColumnType, text included, falls
            // to VARCHAR(255).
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
            // VARCHAR's bound of 2000000 is the same size that NTEXT maps to in
            // _GetExtendedColumnType.
            return new[]
                   {
                       DataType.CreateWithLength("CHAR", 1, 2000),
                       DataType.CreateWithLength("VARCHAR", 255, 2000000),
                       DataType.CreateWithPrecisionAndScale("DECIMAL", 18, 0, 36, 36),
                       new DataType("DOUBLE"),
                       new DataType("DATE"),
                       new DataType("TIMESTAMP"),
                       new DataType("TIMESTAMP WITH LOCAL TIME ZONE"),
                       new DataType("BOOLEAN")
                   };
        }

        /// <summary>
        /// REAL and DOUBLE_PRECISION both become DOUBLE and NVARCHAR becomes plain VARCHAR; any
        /// enum value without a case throws NotImplementedException.
        /// </summary>
        protected override string _GetExtendedColumnType(
            DbColumnTypeExtended columnType,
            int? charMaxLength = null,
            int? precision = null,
            int? scale = null,
            int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT: return "INT";
                case DbColumnTypeExtended.BIGINT: return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // Precision and scale are used only as far as given: none gives DECIMAL,
                    // precision 10 alone gives DECIMAL(10), and precision 10 with scale 2 gives
                    // DECIMAL(10,2); a scale without a precision is ignored.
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
                case DbColumnTypeExtended.REAL: return "DOUBLE";
                case DbColumnTypeExtended.DOUBLE_PRECISION: return "DOUBLE";
                // CHAR, VARCHAR and NVARCHAR read charMaxLength.Value, so calling them without a
                // length throws InvalidOperationException.
                case DbColumnTypeExtended.CHAR: return "CHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR: return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NVARCHAR: return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NTEXT: return "VARCHAR(2000000)";
                case DbColumnTypeExtended.DATE: return "DATE";
                case DbColumnTypeExtended.DATETIME:
                    // Any supplied fractional-second precision is rejected with an exception
                    // rather than dropped silently.
                    if (datetimePrecision.HasValue)
                    {
                        throw new Exception("Exasol does not support custom column precision for datetime columns.");
                    }
                    return "TIMESTAMP";
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    if (datetimePrecision.HasValue)
                    {
                        throw new Exception("Exasol does not support custom column precision for datetime columns.");
                    }
                    return "TIMESTAMP WITH LOCAL TIME ZONE";
                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";

                default:
                    throw new NotImplementedException(
                              "Type of column '" + columnType.ToString() + "' is not supported.");
            }
        }
    }
}
