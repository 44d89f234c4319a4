/*
 * Provides a standard SQL:2003 dialect for SqlDialectBase, whose capability flags report no IF NOT
 * EXISTS or IF EXISTS table forms and no TRUNCATE. Its main difference from the other dialects is
 * row limiting: instead of appending a LIMIT clause, _GenerateSql nests the query in derived
 * tables and filters on SEQNUMBER, and GetColumnNamesForResult supplies the outer column list.
 * Type classification upper-cases names before matching, and the type catalogue and DDL mapping
 * keep the standard names, including NVARCHAR and NTEXT.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("SQL:2003")]
    public class GenericSqlDialect : SqlDialectBase
    {
        public GenericSqlDialect()
            : base()
        {
            NumberTypes = new HashSet<string> { "NUMERIC", "DECIMAL", "DOUBLE PRECISION", "INTEGER", "TINYINT", "INT", "BIGINT", "FLOAT", "REAL", "DOUBLE PRECISION", "DOUBLE", "SMALLINT" };
            DateTypes = new HashSet<string> { "DATE" };
            TimestampTypes = new HashSet<string> { "TIMESTAMP", "TIMESTAMP WITH TIME ZONE" };
            // TEXT and CHARACTER are listed here; VARCHAR-style names are classed as text by the
            // CHAR substring test in _GetColumnTypeInternal.
            TextTypes = new HashSet<string> { "TEXT", "CHARACTER" };
            SystemSchemas = new HashSet<string> { "INFORMATION_SCHEMA" };
        }

        public override bool IsCreateTableIfNotExistsSupported
        {
            get { return false; }
        }

        public override bool IsDropTableIfExistsSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Reported as unsupported, and GenerateTruncateTableCommand below throws to match.
        /// </summary>
        public override bool IsTruncateSupported
        {
            get { return false; }
        }

        public override bool IsNullAllowedInMatching
        {
            get { return true; }
        }

        public override string TrueLiteral
        {
            get { return "TRUE"; }
        }

        public override string FalseLiteral
        {
            get { return "FALSE"; }
        }

        public override string LikeEscapeSymbol
        {
            get { return @"\"; }
        }

        public override string TempTableKeyword
        {
            get { return "LOCAL TEMPORARY"; }
        }

        public override bool IsNotNullColumnConstraintSupported
        {
            get { return true; }
        }

        public override bool IsUniqueColumnConstraintSupported
        {
            get { return true; }
        }

        public override bool IsTransactionAbortedByError
        {
            get { return false; }
        }

        public override bool IsRollbackToSavepointSupported
        {
            get { return true; }
        }

        public override bool IsReleaseSavepointSupported
        {
            get { return true; }
        }

        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "\"");
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var resultSql = String.Empty;
            var model = modelWrapper.Model;
            // A non-null row limit switches to the wrapped form built below; null gives a plain
            // SELECT.
            var rowsLimitStr = modelWrapper.GetRowsLimit();

            if (rowsLimitStr != null)// apply limit
            {
                // Opens the inner derived table; its closing parenthesis and the TOP_RESULT alias
                // are in orderByInTheEndStr, which is passed to the column builder.
                resultSql += "SELECT * FROM (";

                var orderByInTheEndStr = "ORDER BY " + GetOrderByColumns(modelWrapper.Model) + ") AS TOP_RESULT";

                resultSql += GetSelectColumns(modelWrapper, orderByInTheEndStr);
            }
            else
            {
                resultSql += GetSelect(model);
                resultSql += GetSelectColumns(model);
            }

            resultSql += GetFrom(modelWrapper);
            resultSql += GetWhere(modelWrapper, insertParameters);
            resultSql += GetGroupBy(model);
            resultSql += GetHaving(modelWrapper, insertParameters);
            resultSql += GetOrderByColumns(model);

            if (rowsLimitStr != null)// apply limit
            {
                // The whole query built so far becomes a subquery: the outer SELECT lists the
                // result column names and keeps rows whose SEQNUMBER runs from 1 to the limit.
                // Example: a limit of "10" ends the text with WHERE SEQNUMBER BETWEEN 1 AND 10.
                var columnNames = string.Join(",", this.GetColumnNamesForResult(model));
                resultSql = GetSelect(model) + " TOP_RESULT." + columnNames + " FROM (" + resultSql + ")";
                resultSql += " WHERE SEQNUMBER BETWEEN 1 AND " + rowsLimitStr;
            }

            return resultSql;
        }

        /// <summary>
        /// Builds the output column names in select-list order. Column items use their own Name,
        /// and Expression items are resolved by key in model.Expressions and use the expression's
        /// Name; items of any other type are skipped. A missing expression throws and asks for a
        /// lineage refresh. Every name goes through WrapName, so a subclass's quoting applies.
        /// </summary>
        protected string[] GetColumnNamesForResult(SqlQueryModel model)
        {
            var names = new List<String>();
            foreach (var selectItem in model.SelectItems)
            {
                switch (selectItem.Type)
                {
                    case SqlSelectItemType.Column:
                        names.Add(selectItem.Name);
                        break;
                    case SqlSelectItemType.Expression:
                        var expression = model.Expressions.FindByKey(selectItem.Name);
                        if (expression == null)
                        {
                            throw new Exception(String.Format("SQL expression '{0}' was not found in query model, try to refresh lineage.", selectItem.Name));
                        }
                        names.Add(expression.Name);
                        break;
                }
            }
            return names.ConvertAll(WrapName).ToArray();
        }

        protected override DbColumnType _GetColumnTypeInternal(string canonizedColumnType, string columnSize)
        {
            // The name is upper-cased first, so the checks below are case-insensitive.
            canonizedColumnType = canonizedColumnType.ToUpper();

            if (canonizedColumnType.Contains("CHAR"))
            {
                return DbColumnType.Text;
            }

            // TIMESTAMP must be tested before the broader TIME prefix; in the reverse order
            // TIMESTAMP columns would be classed as Number. Remaining TIME types, such as TIME
            // WITH TIME ZONE, map to Number.
            if (canonizedColumnType.StartsWith("TIMESTAMP"))
            {
                return DbColumnType.DateTime;
            }

            if (canonizedColumnType.StartsWith("TIME"))
            {
                return DbColumnType.Number;
            }

            return base._GetColumnTypeInternal(canonizedColumnType, columnSize);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Calls the single-argument form of the shared check, passing no dialect-specific
            // options.
            StringUtil.ThrowIfNotQuotedIdentifier(identifier);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            // Number maps to DOUBLE PRECISION, Date to DATE, and every other ColumnType to
            // VARCHAR(255).
            switch (columnType)
            {
                case ColumnType.Number:
                    return DataTypeDefinition.Create(this, "DOUBLE PRECISION");
                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");
                default:
                    return DataTypeDefinition.CreateWithIntParameter(
                               this, "VARCHAR", 255);
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            // Types are grouped as text, numeric and boolean, then date and time; synonyms such as
            // CHAR and CHARACTER, or VARCHAR and CHARACTER VARYING, each get their own entry.
            return new DataType[]
                   {
                       DataType.CreateWithLength("CHAR", 1, 65535),
                       DataType.CreateWithLength("CHARACTER", 1, 65535),
                       DataType.CreateWithLength("VARCHAR", 255, Int32.MaxValue),
                       DataType.CreateWithLength("CHARACTER VARYING", 255, Int32.MaxValue),
                       DataType.CreateWithLength("TEXT", 65535, Int32.MaxValue),
                       DataType.CreateWithLength("STRING", 65535, Int32.MaxValue),

                       DataType.CreateWithPrecisionAndScale("NUMERIC", 38, 0, 1024, 1024),
                       DataType.CreateWithPrecisionAndScale("DECIMAL", 38, 0, 1024, 1024),
                       new DataType("INTEGER"),
                       new DataType("INT"),
                       new DataType("BIGINT"),
                       DataType.CreateWithPrecision("FLOAT", 24, 255),
                       new DataType("REAL"),
                       new DataType("DOUBLE PRECISION"),
                       new DataType("BOOLEAN"),

                       new DataType("DATE"),
                       DataType.CreateWithFractionalSeconds("TIME", 0, 12),
                       DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 12),
                   };
        }

        /// <summary>
        /// Unlike the Exasol and Hive dialects, this keeps REAL, DOUBLE PRECISION, NVARCHAR and
        /// NTEXT under their own names. CHAR, VARCHAR and NVARCHAR read charMaxLength.Value and
        /// throw InvalidOperationException when it is null; unlisted values throw
        /// NotImplementedException.
        /// </summary>
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null,
                                                         int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT: return "INT";
                case DbColumnTypeExtended.BIGINT: return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // DECIMAL grows with the arguments given: precision 12 with scale 4 gives
                    // DECIMAL(12,4), and precision alone gives DECIMAL(12); a scale without a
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
                case DbColumnTypeExtended.REAL: return "REAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION: return "DOUBLE PRECISION";
                case DbColumnTypeExtended.CHAR: return "CHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR: return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NVARCHAR: return "NVARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NTEXT: return "NTEXT";
                case DbColumnTypeExtended.DATE: return "DATE";
                // Both datetime kinds become TIMESTAMP, with the precision in parentheses when it
                // is supplied: a datetimePrecision of 3 gives TIMESTAMP(3).
                case DbColumnTypeExtended.DATETIME: return datetimePrecision.HasValue ? "TIMESTAMP(" + datetimePrecision.Value.ToString() + ")" : "TIMESTAMP";
                case DbColumnTypeExtended.DATETIME_SECONDARY: return datetimePrecision.HasValue ? "TIMESTAMP(" + datetimePrecision.Value.ToString() + ")" : "TIMESTAMP";
                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";

                default:
                    throw new NotImplementedException("Type of column '" + columnType.ToString() + "' is not supported.");
            }
        }

        public override string GenerateTruncateTableCommand(DbTable table)
        {
            // Always throws, whatever table is passed.
            throw new NotSupportedException("SQL does not support truncate table");
        }
    }
}
