using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    /// <summary>
    /// SQL dialect for SQL Server.
    /// </summary>
    [DisplayName("SQL Server")]
    public class SqlDialect : SqlDialectBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SqlDialect()
        {
            // These sets sort server type names into number, date, timestamp and text groups.
            // uniqueidentifier and sysname count as text.
            NumberTypes = new HashSet<string>
            {
                "int", "numeric", "smallmoney", "decimal",
                "float", "real", "smallint", "bigint",
                "tinyint", "money"
            };
            
            DateTypes = new HashSet<string>
            {
                "date"
            };

            // Both datetime types and smalldatetime count as timestamps, while plain "date" is
            // kept apart in DateTypes.
            TimestampTypes = new HashSet<string>
            {
                "datetime2", "datetime", "smalldatetime"
            };

            TextTypes = new HashSet<string>
            {
                "nvarchar", "varchar", "char", "ntext", "nchar", "text", "sysname", "uniqueidentifier"
            };

            // Schemas listed here are the built-in catalog schemas of SQL Server.
            SystemSchemas = new HashSet<string>
            {
                "INFORMATION_SCHEMA",
                "sys"
            };
        }

        #region GENERIC PROPERTIES

        /// <summary>
        /// If true, "CREATE TABLE IF NOT EXISTS" is supported by this SQL dialect.
        /// </summary>
        public override bool IsCreateTableIfNotExistsSupported => false;

        /// <summary>
        /// If true, "DROP TABLE IF EXISTS" is supported by this SQL dialect.
        /// </summary>
        public override bool IsDropTableIfExistsSupported => false;

        /// <summary>
        /// True - TRUNCATE TABLE command exists.
        /// </summary>
        public override bool IsTruncateSupported => true;

        /// <summary>
        /// False in all cases. There are additional limitations even for systems which claim to be supporting soem "special keywords" like CURRENT_TIMESTAMP.
        /// </summary>
        public override bool IsDateTimeKeywordsSupported => false;

        /// <summary>
        /// False in all cases. There are additional limitations even for systems which claim to be supporting soem "special keywords" like CURRENT_TIMESTAMP.
        /// </summary>
        public override bool IsDateTimeKeywordsRequired => false;

        /// <summary>
        /// String formatting template for DATE literals.
        /// </summary>
        public override string DateLiteralFormat => "yyyyMMdd";

        /// <summary>
        /// String formatting template for TIMESTAMP literals.
        /// </summary>
        public override string DateTimeLiteralFromat => "yyyyMMdd HH:mm:ss.fffffff";

        /// <summary>
        /// True - NULL values are matched with each other.
        /// </summary>
        public override bool IsNullAllowedInMatching => true;

        /// <summary>
        /// String used as BOOLEAN TRUE literal.
        /// </summary>
        public override string TrueLiteral => "'Y'";

        /// <summary>
        /// String used as BOOLEAN FALSE literal.
        /// </summary>
        public override string FalseLiteral => "'N'";

        /// <summary>
        /// ESCAPE symbol used in LIKE statements to make sure expressions e.g. LIKE '% 20'  return the expected result (space at the end is significant in LIKE statements).
        /// </summary>
        public override string LikeEscapeSymbol => "\\";
        /// <summary>
        /// Keyword token used to make the command create temporary table instead of a plain table.
        /// </summary>
        public override string TempTableKeyword => string.Empty;

        /// <summary>
        /// True - table allows NOT NULL column constraints.
        /// </summary>
        public override bool IsNotNullColumnConstraintSupported => true;
        /// <summary>
        /// True - table allows UNIQUE column constraints.
        /// </summary>
        public override bool IsUniqueColumnConstraintSupported => true;

        /// <summary>
        /// If true, an error within a transaction aborts the whole transaction.
        /// </summary>
        public override bool IsTransactionAbortedByError { get { return false; } }

        /// <summary>
        /// True - the dialect supports rollback to named savepoints.
        /// </summary>
        public override bool IsRollbackToSavepointSupported { get { return true; } }
        #endregion

        /// <summary>
        /// Wraps a name with quotes so it can be printed out to SQL as a valid identifier.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override string WrapName(string name)
        {
            // Uses square brackets, the native SQL Server identifier quotes, so names that hold
            // spaces or reserved words still parse.
            return WrapNameWith(name, true, "[", "]" );
        }

        /// <summary>
        /// Generates a string literal from the given C# string value by adding quotes, escaping quotes and other special symbols if necessary.
        /// Optimal when escapeQuotes = true.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="escapeQuotes"></param>
        /// <returns></returns>
        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            if (escapeQuotes)
            {
                // Doubling a single quote is the only escape SQL Server uses inside a string
                // literal. When escapeQuotes is false, the caller must already have escaped the
                // text.
                text = text.Replace("'", "''");
            }
            
            // The N prefix makes the literal Unicode, so characters outside the code page are not
            // lost. Since text.Replace is called above, a null text throws when escapeQuotes is
            // true.
            return "N" + text.InQuotes();
        }

        /// <summary>
        /// Escapes text for printing it out in LIKE 'text' notation.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public override string EscapeForLike(string text)
        {
            // Wraps each '[' or ']' in brackets, because SQL Server's LIKE treats brackets as a
            // character class. For example, "a[b" becomes "a[[]b". This runs after the base
            // escaping, so the brackets it adds are not escaped again.
            return Regex.Replace(base.EscapeForLike(text), @"[\[\]]", match => "[" + match.Value + "]");
        }

        /// <summary>
        /// Produces an SQL expression which casts given DATETIME value and truncares it to its DATE part.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return @"CAST( " + expression + " AS DATE)";           
        }

        /// <summary>
        /// Produces an SQL expression which casts given DATETIME value and rounds it up to its DATE part.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public override string CastDateTimeWithRounding(string expression)
        {
            // Adding 0.5 before the cast moves the value forward half a day, so the cast to DATE
            // lands on the nearest whole day. For example, day 10 at 18:00 becomes day 11 at 06:00
            // and casts to day 11. This relies on datetime arithmetic treating 1 as one day.
            return "CAST(" + expression + " + 0.5 AS DATE)";
        }

        /// <summary>
        /// Generates SQL text from the given model of a simple query.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="parameters"></param>
        /// <param name="insertParameters"></param>
        /// <returns></returns>
        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            string sql = GetSelect(model);

            var limiter = GetRowsLimit(model, parameters);

            if (limiter != null)
            {
                // SQL Server has no LIMIT clause, so TOP must come straight after the SELECT
                // keyword and before the column list. Moving this append after GetSelectColumns
                // would produce invalid SQL.
                sql += " TOP " + limiter;
            }

            // The clause order here is the order SQL Server requires: columns, FROM, WHERE, GROUP
            // BY, HAVING, ORDER BY.
            sql += GetSelectColumns(model);
            sql += GetFrom(model);
            sql += GetWhere(model, parameters, insertParameters);
            sql += GetGroupBy(model);
            sql += GetHaving(model, parameters, insertParameters);
            sql += GetOrderByColumns(model);

            return sql;
        }

        /// <summary>
        /// Validates the given SQL identifier.
        /// </summary>
        public override void ValidateQuotedIdentifier(string identifier)
        {
            // The call's result is discarded; the identifier is only checked to be enclosed in []
            // brackets.
            identifier.GetBracketedInnard("[]", true);
        }
        
        /// <summary>
        /// Generates an SQL command which adds informative comments to columns of the given table via sp_addextendedproperty() call.
        /// </summary>
        /// <returns></returns>
        public override string GenerateAddCommentsToColumnsCommand(DbTable table, Dictionary<string, string> comments)
        {
            var sb = new StringBuilder();

            // Emits one EXEC statement per entry, each ending with a semicolon and a newline. An
            // empty dictionary gives an empty string. Keys are column names and values are the
            // description text.
            foreach (var comment in comments)
            {
                sb.Append("EXEC sys.sp_addextendedproperty ");
                sb.Append("@name=N'MS_Description', ");
                sb.Append("@value=");
                // Every argument goes through TextLiteral, so the value, schema, table and column
                // names are all sent as escaped N'...' literals rather than bracketed identifiers.
                sb.Append(TextLiteral(comment.Value));
                sb.Append(", ");
                sb.Append("@level0type=N'SCHEMA', @level0name=");
                sb.Append(TextLiteral(table.Schema));
                sb.Append(", ");
                sb.Append("@level1type=N'TABLE', @level1name=");
                sb.Append(TextLiteral(table.Name));
                sb.Append(", ");
                sb.Append("@level2type=N'COLUMN', @level2name=");
                sb.Append(TextLiteral(comment.Key));
                sb.AppendLine(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the definition of an SQL type in this dialect that can be used to create table columns with the given relational type and char max length.
        /// </summary>
        /// <returns></returns>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Integer:
                    return DataTypeDefinition.Create(this, "int");
                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "date");
                default:
                    // Any column type other than Integer or Date falls back to nvarchar(255), so
                    // the column can hold a textual form of the value.
                    return DataTypeDefinition.CreateWithIntParameterWithFlag(
                        this,
                        "nvarchar",
                        255);
            }
        }

        /// <summary>
        /// Gets a list of data type definitions which are supported by this SQL dialect.
        /// </summary>
        /// <returns></returns>
        protected override DataType[] _GetDataTypes()
        {
            // Some names appear more than once with different shapes. For example, datetime2
            // appears both plain and with fractional seconds, and nvarchar appears both with a
            // length and with a MAX flag. This lets both forms be recognised.
            return new[]
            {
                new DataType("bigint"),
                new DataType("binary"),
                new DataType("bit"),
                new DataType("char"),
                DataType.CreateWithPrecisionAndScale("numeric", 18, 0, 38, 38),
                DataType.CreateWithPrecisionAndScale("decimal", 18, 0, 38, 38),
                new DataType("float"),
                new DataType("image"),
                new DataType("smallint"),
                new DataType("int"),
                new DataType("datetime"),
                new DataType("date"),
                new DataType("datetime2"),
                DataType.CreateWithFractionalSeconds("datetime2", 7, 7),
                DataType.CreateWithFractionalSeconds("time", 7, 7),
                new DataType("money"),
                DataType.CreateWithFractionalSeconds("smalldatetime", 7, 7),
                DataType.CreateWithLength("nchar", 1, 4000),
                DataType.CreateWithLength("nvarchar", 1, 4000),
                DataType.CreateWithLengthAndFlag("varchar", "MAX", "format:MAX", 1, 8000),
                DataType.CreateWithLengthAndFlag("nvarchar", "MAX", "format:MAX", 1, 4000),
                new DataType("numeric"),
                new DataType("real"),
                DataType.CreateWithLength("char", 1, 8000),
                DataType.CreateWithLengthAndFlag("varchar", "MAX", "format:MAX", 1, 8000),
                new DataType("tinyint"),
                new DataType("uniqueidentifier")
            };
        }

        /// <summary>
        /// Gets a string with SQL column type to use in CREATE TABLE statements or in column casting expressions.
        /// </summary>
        /// <param name="columnType">Relational type of the column.</param>
        /// <param name="charMaxLength">The maximum length of the char value including also expressions like "MAX".</param>
        /// <returns></returns>
        protected override string _GetExtendedColumnType(
            DbColumnTypeExtended columnType,
            int? charMaxLength = null,
            int? precision = null,
            int? scale = null,
            int? datetimePrecision = null
            )
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "int";
                case DbColumnTypeExtended.BIGINT:
                    return "bigint";
                case DbColumnTypeExtended.DECIMAL:
                    // A precision without a value gives the server default, decimal(18, 0). A
                    // precision with no scale gives a scale of 0.
                    if (!precision.HasValue)
                    {
                        return "decimal";
                    }
                    else if (!scale.HasValue)
                    {
                        return "decimal( " + precision.Value.ToString() + " )";
                    }
                    else
                    {
                        return "decimal( " + precision.Value.ToString() + ", " + scale.Value.ToString() + " )";
                    }
                case DbColumnTypeExtended.REAL:
                    return "real";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "float";
                case DbColumnTypeExtended.CHAR:
                    // CHAR maps to the Unicode nchar. For CHAR, VARCHAR and NVARCHAR,
                    // charMaxLength must have a value, or .Value throws InvalidOperationException.
                    return "nchar( " + charMaxLength.Value.ToString() + " )";
                case DbColumnTypeExtended.VARCHAR:
                    return "varchar( " + charMaxLength.Value.ToString() + " )";
                case DbColumnTypeExtended.NVARCHAR:
                    return "nvarchar( " + charMaxLength.Value.ToString() + " )";
                case DbColumnTypeExtended.DATE:
                    return "date";
                case DbColumnTypeExtended.DATETIME:
                    // datetime2 accepts 0 to 7 fractional-second digits. Anything outside that
                    // range is rejected here, before the server sees it.
                    if (datetimePrecision.HasValue)
                    {
                        if (datetimePrecision.Value < 0 || datetimePrecision.Value > 7)
                        {
                            throw new Exception("Bad fractional seconds precision for datetime" + datetimePrecision.Value.ToString());
                        }
                        return "datetime2( " + datetimePrecision.Value.ToString() + " )";
                    }
                    // With no precision given, datetime2 uses 7 fractional digits, which matches
                    // the seven f's in DateTimeLiteralFromat.
                    return "datetime2";
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    if (datetimePrecision.HasValue)
                    {
                        // The older datetime type has a fixed precision, so any supplied precision
                        // is rejected rather than silently ignored.
                        throw new Exception("Cannot set secondary precision for datetime column.");
                    }
                    return "datetime";
                case DbColumnTypeExtended.BOOLEAN:
                    return "bit";
                case DbColumnTypeExtended.GUID:
                    return "uniqueidentifier";
                default:
                    // Any enum value not listed above throws, so adding a new extended type
                    // requires a case here.
                    throw new NotImplementedException("Unsupported data type for an SQL column " + columnType.ToString() + ".");
            }
        }
    }
}
