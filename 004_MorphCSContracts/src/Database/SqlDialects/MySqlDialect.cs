/*
 * Describes how MySQL differs from the shared SqlDialectBase: its type-name sets, feature flags,
 * literal and identifier quoting, catalog type parsing and the SQL type names it emits. Catalog
 * type strings enter through GetColumnType, which strips MySQL-specific wording before handing
 * them to the base parser. _GetColumnTypeInternal separately treats TINYINT(1) as a boolean and
 * integer variants as numbers. In the other direction, _GetExtendedColumnType and
 * GetTableColumnDefaultType produce MySQL type names for new columns, and _GenerateSql assembles a
 * SELECT from the base clause builders. The class keeps no state beyond the sets filled in its
 * constructor.
 */
namespace Morph.CSContracts.Database.SqlDialects
{
    using System;
    using System.Collections.Generic;
    using Morph.CSContracts.AdvancedDataTypes;
    using Morph.CSContracts.Queries;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Util;

    [DisplayName("MySQL")]
    public class MySqlDialect
        : SqlDialectBase
    {
        public MySqlDialect()
        {
            // Only INT among the integer names is listed; _GetColumnTypeInternal separately treats
            // any type name containing INT, apart from POINT, as a number.
            NumberTypes = new HashSet<string> { "NUMBER", "REAL", "FLOAT", "DECIMAL", "DEC", "INT" };
            DateTypes = new HashSet<string> { "DATE" };
            // DATETIME and TIMESTAMP both go in the timestamp set, while DATE alone counts as a
            // date.
            TimestampTypes = new HashSet<string> { "DATETIME", "TIMESTAMP" };
            TextTypes = new HashSet<string> { "CHAR", "VARCHAR", "TEXT", "TINYTEXT", "MEDIUMTEXT", "LONGTEXT", "NVARCHAR" };
            // System schema names are stored in uppercase.
            SystemSchemas = new HashSet<string> { "INFORMATION_SCHEMA", "MYSQL", "PERFORMANCE_SCHEMA", "SYS" };
        }

        public override bool IsCreateTableIfNotExistsSupported => true;

        public override bool IsDropTableIfExistsSupported => true;

        public override bool IsTruncateSupported => true;

        public override bool IsNullAllowedInMatching => true;

        /// <summary>
        /// Booleans are written as the numbers 1 and 0 rather than as TRUE/FALSE keywords.
        /// </summary>
        public override string TrueLiteral => "1";

        public override string FalseLiteral => "0";

        /// <summary>
        /// The C# literal yields two backslash characters, which is how a single backslash is
        /// written inside a MySQL string literal; the PostgreSQL dialect uses a single backslash.
        /// </summary>
        public override string LikeEscapeSymbol => "\\\\";

        public override string TempTableKeyword => "TEMPORARY";

        public override bool IsNotNullColumnConstraintSupported => true;

        public override bool IsUniqueColumnConstraintSupported => true;

        /// <summary>
        /// False: in this dialect a failed statement does not abort the open transaction, unlike in
        /// the PostgreSQL dialect.
        /// </summary>
        public override bool IsTransactionAbortedByError => false;

        public override bool IsRollbackToSavepointSupported => true;

        public override bool IsReleaseSavepointSupported => true;

        public override string WrapName(string name)
        {
            // Identifiers are wrapped in backticks, MySQL's identifier quote.
            return WrapNameWith(name, true, "`", null);
        }

        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            // MySQL is unique in the way it treats backslash
            if (escapeQuotes)
            {
                // backslash has to be doubled together with quotes
                text = text.Replace("'", "''");
                // The two replacements are independent, since neither inserts the other's
                // character, so their order does not change the result. For example, O'Neil\x
                // becomes O''Neil\\x before quoting. When escapeQuotes is false, the text is
                // quoted unchanged.
                text = text.Replace("\\", "\\\\");
            }
            return StringUtil.InQuotes(text);
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            // Truncation and rounding produce the same text here: a DATETIME cast with no
            // fractional-seconds precision.
            return $"CAST({expression} AS DATETIME)";
        }

        public override string CastDateTimeWithRounding(string expression)
        {
            return $"CAST({expression} AS DATETIME)";
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var model = modelWrapper.Model;
            // Clauses are concatenated in SQL order with LIMIT last, whereas the Oracle dialect
            // wraps the whole query in a ROWNUM filter instead.
            return GetSelect(model) + GetSelectColumns(model) + GetFrom(modelWrapper) + GetWhere(modelWrapper, insertParameters) + GetGroupBy(model) + GetHaving(modelWrapper, insertParameters) + GetOrderByColumns(model) + GetLimit(modelWrapper);
        }

        public override DbColumnType GetColumnType(string columnType)
        {
            // Uppercasing first lets the literal replacements below match whatever casing the
            // catalog used. For example, "int(10) unsigned" becomes "INT(10)" before the base
            // parser sees it.
            columnType = columnType.ToUpper();

            columnType = columnType.Replace(" UNSIGNED", string.Empty);
            // NULL is removed wherever it occurs in the string, not only as a trailing word.
            columnType = columnType.Replace("NULL", string.Empty);
            columnType = columnType.Replace(" ROW FORMAT COMPACT", string.Empty);
            columnType = columnType.Replace(" ENCODING='UTF8'", string.Empty);

            return base.GetColumnType(columnType);
        }

        protected override DbColumnType _GetColumnTypeInternal(string canonizedColumnType, string columnSize)
        {
            // This check must run before the INT test below, because TINYINT also contains INT.
            // columnSize is compared as the string "1", so TINYINT with size 1 maps to Boolean,
            // while size 4 falls through to Number.
            if (canonizedColumnType == "TINYINT" && columnSize == "1")
            {
                return DbColumnType.Boolean;
            }
            // This catches TINYINT, SMALLINT, MEDIUMINT, BIGINT and INT itself.
            if (canonizedColumnType.Contains("INT") && canonizedColumnType != "POINT") // there are column types like "POINT"
            {
                return DbColumnType.Number;
            }
            // else
            return base._GetColumnTypeInternal(canonizedColumnType, columnSize);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // The last argument, 64, matches MySQL's identifier length limit; the PostgreSQL
            // dialect passes 63.
            identifier.RequireValidIdentifier("identifier", true, false, false, null, null, false, true, 64);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(DataServices.ColumnType columnType)
        {

            // Number maps to INT and Date to DATE; every other column type, including text, maps
            // to NVARCHAR(255).
            switch (columnType)
            {
                case DataServices.ColumnType.Number:
                    return DataTypeDefinition.Create(this, "INT");
                case DataServices.ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");
                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "NVARCHAR", 255);
            }
        }

        /// <summary>
        /// Lists the type names offered for this dialect with their numeric bounds. The
        /// fractional-second bounds 0 and 6 for DATETIME, TIMESTAMP and TIME match the range that
        /// _GetExtendedColumnType enforces.
        /// </summary>
        protected override DataType[] _GetDataTypes()
        {
            //https://dev.mysql.com/doc/refman/8.0/en/data-types.html
            return new[]
            {
                DataType.CreateWithLength("BIT", 1, 255),
                DataType.CreateWithLength("NCHAR", 1024, 1024),
                new DataType("DATE"),
                DataType.CreateWithFractionalSeconds("DATETIME", 0, 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP", 0, 6),
                DataType.CreateWithFractionalSeconds("TIME", 0, 6),

                DataType.CreateWithLength("CHAR", 1, 255),
                DataType.CreateWithLength("VARCHAR", 1, 255),
                DataType.CreateWithLength("NVARCHAR", 255, 65535),
                DataType.CreateWithLength("NTEXT", 255, 65535),

                new DataType("TEXT"),
                new DataType("REAL"),
                new DataType("MEDIUMINT"),
                new DataType("TINYINT"),
                new DataType("DEC"),
                new DataType("INT"),
                new DataType("FLOAT"),
                new DataType("BIGINT"),
                new DataType("SMALLINT"),
                DataType.CreateWithPrecisionAndScale("DECIMAL", 65, 0, 65, 65),
                DataType.CreateWithPrecisionAndScale("NUMERIC", 65, 0, 65, 65)
            };
        }

        protected override string _GetExtendedColumnType(
                DbColumnTypeExtended columnType,
                int? charMaxLength = default(int?),
                int? precision = default(int?),
                int? scale = default(int?),
                int? datetimePrecision = default(int?))
        {
            // https://dev.mysql.com/doc/refman/8.0/en/data-types.html
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INT";
                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    // Precision without scale yields DECIMAL(p), and both together yield
                    // DECIMAL(p,s), such as DECIMAL(10,2). A scale given without a precision is
                    // ignored, so plain DECIMAL results.
                    if (!precision.HasValue)
                    {
                        return "DECIMAL";
                    }
                    if (!scale.HasValue)
                    {
                        return "DECIMAL(" + precision.Value.ToString() + ")";
                    }

                    return "DECIMAL(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                case DbColumnTypeExtended.REAL:
                    return "REAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE PRECISION";
                case DbColumnTypeExtended.CHAR:
                    // CHAR, VARCHAR and NVARCHAR read charMaxLength.Value, so calling them with no
                    // length throws InvalidOperationException.
                    return "CHAR(" + charMaxLength.Value.ToString() +")";
                case DbColumnTypeExtended.VARCHAR: // both types NCHAR and NVARCHAR are supported automatically
                    return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NVARCHAR:
                    return "NVARCHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NTEXT:
                    return "NTEXT";
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    // DATETIME_SECONDARY becomes TIMESTAMP. Both types accept a precision from 0
                    // to 6, so 3 gives DATETIME(3), while 7 or -1 throws.
                    string type = (columnType == DbColumnTypeExtended.DATETIME) ? "DATETIME" : "TIMESTAMP";
                    if (datetimePrecision.HasValue)
                    {
                        if ((datetimePrecision.Value < 0) || (datetimePrecision.Value > 6))
                        {
                            throw new Exception("MySQL type " + type + " does not support precision " + datetimePrecision.Value.ToString());
                        }
                        return type + "(" + datetimePrecision.Value.ToString() + ")";
                    }
                    return type;
                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";
                default:
                    // Any type with no case here, GUID among them, ends in
                    // NotImplementedException.
                    throw new NotImplementedException("Column type " + columnType.ToString() + " is not supported");
            }
        }
    }
}
