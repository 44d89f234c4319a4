/*
 * Describes SQL Server to the shared dialect base: type-name sets, literal formats, feature flags,
 * bracket quoting and generation of select, comment, savepoint and insert-if-absent statements.
 * Insert-if-absent has two paths. GenerateInsertIfAbsentFromJsonCommand builds one INSERT … SELECT
 * over OPENJSON with a single parameter, and WriteInsertIfAbsentFromJsonRows serializes rows into
 * the JSON array that parameter receives. Both calls must get the same column types in the same
 * order, because columns are bound by array position. The other path,
 * _GenerateInsertIfAbsentCommand, inlines rows already rendered as VALUES tuples.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Database.SqlDialects;

[DisplayName("SQL Server")]
public class SqlDialect : SqlDialectBase, IInsertIfAbsentFromJsonDialect
{
    /// <summary>
    /// Fills the base class's classification sets with SQL Server type names: "date" counts as a
    /// date type, the three datetime variants count as timestamps, and sys and INFORMATION_SCHEMA
    /// are marked as system schemas.
    /// </summary>
    public SqlDialect() : base()
    {
        NumberTypes = new HashSet<string> { "bigint", "decimal", "float", "int", "money", "numeric", "real", "smallint", "smallmoney", "tinyint" };
        DateTypes = new HashSet<string> { "date" };
        TimestampTypes = new HashSet<string> { "datetime2", "datetime", "smalldatetime" };
        UuidTypes = new HashSet<string> { "uniqueidentifier" };
        TextTypes = new HashSet<string> { "char", "varchar", "text", "nchar", "nvarchar", "ntext", "xml" };
        SystemSchemas = new HashSet<string> { "sys", "INFORMATION_SCHEMA" };
    }

    public override int MaxParametersPerCommand => 2098;

    /// <summary>
    /// SQL query that returns 1 or empty resultset (like 'SELECT 1 WHERE 1=2') upon execution
    /// if a SQL Server/compatible database supports the 'INSERT ... IF ABSENT' behavior (= 'upsert-ignore')
    /// </summary>
    /// <returns>The SQL query</returns>
    public string GenerateInsertIfAbsentFromJsonAvailabilityQuery() => "SELECT 1 WHERE 1=2";

    /// <summary>
    /// Generates an SQL Server command for UPSERT (= "IF ABSENT" conditional INSERT) with a JSON-derived source.
    /// This command has a single parameter (JSON array/array of arrays of column values).
    /// </summary>
    /// <param name="tableName">Table name</param>
    /// <param name="columnNames">Column names</param>
    /// <param name="columnTypes">Column types</param>
    /// <param name="keyColumn">Conflict key column name</param>
    /// <param name="useOdbcPlaceholder">Indicates whether to use the ODBC placeholder (true) or MS SQL's (false)</param>
    public string GenerateInsertIfAbsentFromJsonCommand(string tableName, string[] columnNames, DbType[] columnTypes, string keyColumn, bool useOdbcPlaceholder)
    {
        // The JSON source binds columns by position, so names and types must pair one to one; a
        // mismatch throws before any SQL is built.
        if (columnNames.Length != columnTypes.Length)
            throw new ArgumentException($"{nameof(columnNames)}.Length must be equal to {nameof(columnTypes)}.Length", nameof(columnTypes));

        // The same list serves as the target column list and as the projection from the JSON
        // source, so each source column lands in the target column of the same name.
        var columnListString = string.Join(", ", columnNames);

        var sb = new StringBuilder("INSERT INTO ");
        sb.Append(tableName);
        sb.Append(" (");
        sb.Append(columnListString);
        sb.Append(") SELECT ");
        sb.Append(columnListString);
        sb.Append(" FROM OPENJSON(");
        // The single parameter is either the literal token ODBC_PLACEHOLDER or the base
        // placeholder prefix followed by 1.
        sb.Append(useOdbcPlaceholder ? "ODBC_PLACEHOLDER" : (ParameterPlaceholderPrefix + "1"));
        sb.Append(") WITH (");
        // Each column gets a WITH entry that reads the array element at its own index; columns
        // (id, name) typed Int32 and String yield "id int '$[0]', name nvarchar(max) '$[1]'",
        // which matches the inner arrays that WriteInsertIfAbsentFromJsonRows writes.
        for (int i = 0; i < columnNames.Length; i++)
        {
            if (i > 0)
                sb.Append(", ");
            sb.Append(columnNames[i]);
            sb.Append(' ');
            sb.Append(_GetJsonTypeForColumn(columnTypes[i]));
            sb.Append(" '$[");
            sb.Append(i);
            sb.Append("]'");
        }

        // A source row is inserted only when no target row has an equal key value; a source row
        // with a NULL key never compares equal, so it is always inserted.
        sb.Append(") AS src WHERE NOT EXISTS (SELECT 1 FROM ");
        sb.Append(tableName);
        sb.Append(" AS tgt WHERE tgt.");
        sb.Append(keyColumn);
        sb.Append(" = src.");
        sb.Append(keyColumn);
        sb.Append(')');

        return sb.ToString();
    }

    /// <summary>
    /// Maps the eight supported DbTypes to OPENJSON WITH column types: every string kind becomes
    /// nvarchar(max) and both DateTime kinds become datetime2. Any other DbType throws
    /// NotSupportedException, which also stops command generation.
    /// </summary>
    private static string _GetJsonTypeForColumn(DbType type)
    {
        switch (type)
        {
            case DbType.AnsiString:
            case DbType.String:
            case DbType.AnsiStringFixedLength:
            case DbType.StringFixedLength:
                return "nvarchar(max)";
            case DbType.Int32:
                return "int";
            case DbType.Int64:
                return "bigint";
            case DbType.DateTime:
            case DbType.DateTime2: //for MS SQL Server
                return "datetime2";
        }

        throw new NotSupportedException($"Unsupported DbType in JSON: {type}");
    }

    /// <summary>
    /// Generates JSON array string for comparison against JSON created by MS SQL Server using OPENJSON WITH
    /// </summary>
    /// <param name="rows">Row data</param>
    /// <param name="columnTypes">Column types array the same length as row column values</param>
    /// <returns>JSON array string</returns>
    public string WriteInsertIfAbsentFromJsonRows(IEnumerable<object?[]> rows, DbType[] columnTypes)
    {
        var options = new System.Text.Json.JsonWriterOptions 
        { 
            // Match MS SQL OPENJSON valid output by disabling weird Unicode escapes like \u0027, \u003C, etc.
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        using var stream = new System.IO.MemoryStream();
        // The writer has its own using block so that it is disposed, and thereby flushed into the
        // stream, before the buffer is read at the end.
        using (var writer = new System.Text.Json.Utf8JsonWriter(stream, options))
        {
            writer.WriteStartArray();
            foreach (var row in rows)
            {
                // Each row is checked only when it is reached, so a bad row throws after earlier
                // rows were written; in that case nothing is returned.
                if (row.Length != columnTypes.Length)
                    throw new ArgumentException($"{nameof(rows)}: Row length must be equal to {nameof(columnTypes)}.Length", nameof(rows));

                writer.WriteStartArray();
                for (int i = 0; i < row.Length; i++)
                {
                    var val = row[i];
                    // Both null and DBNull.Value become JSON null, which OPENJSON reads as SQL
                    // NULL whatever the column type.
                    if (val == null || val == DBNull.Value)
                    {
                        writer.WriteNullValue();
                        continue;
                    }

                    DbType type = columnTypes[i];
                    switch (type)
                    {
                        case DbType.AnsiString:
                        case DbType.String:
                        case DbType.AnsiStringFixedLength:
                        case DbType.StringFixedLength:
                            // This is a direct cast, so a non-string value in a string column
                            // throws InvalidCastException instead of being converted.
                            writer.WriteStringValue((string)val); 
                            break;
                        case DbType.Int32:
                            writer.WriteNumberValue(Convert.ToInt32(val, CultureInfo.InvariantCulture)); 
                            break;
                        case DbType.Int64:
                            //use string to represent larger numbers
                            writer.WriteStringValue(Convert.ToInt64(val, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                            break;
                        case DbType.DateTime:
                        case DbType.DateTime2: //for MS SQL Server
                            // DateTimeLiteralFromat gives seven fractional-second digits, the most
                            // datetime2 holds; a value that is not a DateTime throws on the cast.
                            writer.WriteStringValue(((DateTime)val).ToString(DateTimeLiteralFromat, CultureInfo.InvariantCulture));
                            break;
                        default: throw new NotSupportedException($"DbType '{columnTypes[i]}' is not supported");
                    }
                }
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
        }
        // GetBuffer returns the whole backing array, which can be longer than the data written, so
        // only the first Length bytes are decoded.
        return Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
    }

    /// <summary>
    /// Indicates whether INSERT IF ABSENT is supported in this SQL dialect
    /// </summary>
    public override bool IsInsertIfAbsentSupported => true;

    /// <summary>
    /// Here the rows arrive already rendered as tuples and the columns as one string. The derived
    /// table temp_vals takes those column names so the key can be compared by name. For example,
    /// rows "(1, N'a')" and "(2, N'b')" become VALUES (1, N'a'), (2, N'b').
    /// </summary>
    protected override string _GenerateInsertIfAbsentCommand(string tableName, string columnsList, string[] rows, string keyColumn)
    {
        var sql = new System.Text.StringBuilder("INSERT INTO ");
        sql.Append(tableName);
        sql.Append(" (");
        sql.Append(columnsList);
        // SELECT * relies on every tuple listing its values in the order of columnsList, since the
        // derived table names its columns from that same list.
        sql.Append(") SELECT * FROM (VALUES ");
        for (int i = 0; i < rows.Length; i++)
        {
            if (i > 0)
                sql.Append(", ");
            sql.Append(rows[i]);
        }
        sql.Append(") temp_vals(");
        sql.Append(columnsList);
        sql.Append(") WHERE NOT EXISTS (SELECT 1 FROM ");
        sql.Append(tableName);
        sql.Append(" AS tgt WHERE tgt.");
        sql.Append(keyColumn);
        sql.Append(" = temp_vals.");
        sql.Append(keyColumn);
        sql.Append(')');
        return sql.ToString();
    }

    public override bool IsCreateTableIfNotExistsSupported => false;

    public override bool IsDropTableIfExistsSupported => false;

    public override bool IsTruncateSupported => true;

    public override string DateLiteralFormat => "yyyy-MM-dd";

    /// <summary>
    /// This format also renders the datetime values written into the JSON rows.
    /// </summary>
    public override string DateTimeLiteralFromat => "yyyy-MM-dd HH:mm:ss.fffffff";

    public override bool IsNullAllowedInMatching => true;

    /// <summary>
    /// Booleans are written as 1 and 0, matching the bit type that BOOLEAN columns get.
    /// </summary>
    public override string TrueLiteral => "1";

    public override string FalseLiteral => "0";

    public override string LikeEscapeSymbol => "\\";

    public override string TempTableKeyword => string.Empty;

    public override bool IsNotNullColumnConstraintSupported => true;

    public override bool IsUniqueColumnConstraintSupported => true;

    public override bool IsTransactionAbortedByError => true;

    public override bool IsRollbackToSavepointSupported => true;

    /// <summary>
    /// SQL Server can roll back to a savepoint but has no statement to release one, and these two
    /// flags report that.
    /// </summary>
    public override bool IsReleaseSavepointSupported => false;

    public override string WrapName(string name) => WrapNameWith(name, true, "[", "]");

    /// <summary>
    /// Quotes are doubled only when escapeQuotes is true, and the N prefix makes a Unicode literal;
    /// for example, it's is quoted as it''s.
    /// </summary>
    public override string TextLiteral(string text, bool escapeQuotes = true)
    {
        if (escapeQuotes)
            text = text.Replace("'", "''");
        return "N" + StringUtil.InQuotes(text);
    }

    /// <summary>
    /// In LIKE patterns SQL Server treats [ and ] as character-class brackets, so after the base
    /// escaping they are escaped with the backslash that LikeEscapeSymbol declares.
    /// </summary>
    public override string EscapeForLike(string text) => base.EscapeForLike(text).Replace("[", "\\[").Replace("]", "\\]");

    /// <summary>
    /// The text is quoted as given, without escaping, so it must already be formatted with
    /// DateLiteralFormat or DateTimeLiteralFromat.
    /// </summary>
    public override string DateLiteral(string date) => "'" + date + "'";

    public override string DateTimeLiteral(string date) => "'" + date + "'";

    /// <summary>
    /// https://learn.microsoft.com/en-us/sql/t-sql/functions/cast-and-convert-transact-sql?view=sql-server-2017
    /// </summary>
    public override string CastDateTimeWithTruncation(string expression) => "CONVERT(date, " + expression + ", 126)"; //format: ISO8601 - 'yyyy-mm-ddThh:mi:ss[.mmm]'

    public override string CastDateTimeWithRounding(string expression) => "CONVERT(date, " + expression + ")"; //default format: 'yyyy-mm-dd'

    /// <summary>
    /// Base-class fragments are joined in fixed clause order; TOP sits between SELECT and the
    /// column list because SQL Server limits rows there, not in a trailing clause.
    /// </summary>
    protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
    {
        var model = modelWrapper.Model;
        return GetSelect(model) + GetTop(modelWrapper) + GetSelectColumns(model) + GetFrom(modelWrapper) + GetWhere(modelWrapper, insertParameters)
               + GetGroupBy(model) + GetHaving(modelWrapper, insertParameters) + GetOrderByColumns(model);
    }

    public override void ValidateQuotedIdentifier(string identifier)
    {
        // Quoted identifiers go through the shared validator with a length cap of 128, the
        // identifier maximum in SQL Server.
        SqlValidator.ValidateSqlIdentifier(identifier, nameof(identifier), true, false, false, null, null, false, false, 128);
    }

    /// <summary>
    /// Emits one sp_addextendedproperty call per dictionary entry, each ending with a semicolon and
    /// a new line, which stores the comment as the column's MS_Description property. Every name and
    /// value goes through TextLiteral, so quotes in them are doubled. An empty dictionary yields an
    /// empty string.
    /// </summary>
    public override string GenerateAddCommentsToColumnsCommand(DbTable table, Dictionary<string, string> comments)
    {
        var sql = new StringBuilder();
        foreach (var pair in comments)
        {
            sql.Append("EXEC sys.sp_addextendedproperty ");
            sql.Append("@name = N'MS_Description', ");
            sql.Append("@value = ");
            sql.Append(TextLiteral(pair.Value));
            sql.Append(", ");
            sql.Append("@level0type = N'SCHEMA', @level0name = ");
            sql.Append(TextLiteral(table.Schema));
            sql.Append(", ");
            sql.Append("@level1type = N'TABLE', @level1name = ");
            sql.Append(TextLiteral(table.Name));
            sql.Append(", ");
            sql.Append("@level2type = N'COLUMN', @level2name = ");
            sql.Append(TextLiteral(pair.Key));
            sql.AppendLine(";");
        }
        return sql.ToString();
    }

    /// <summary>
    /// The savepoint name is appended as given, without quoting; the rollback command below does
    /// the same.
    /// </summary>
    public override string GenerateSavepointCommand(string savepointName)
        => "SAVE TRANSACTION " + savepointName;

    public override string GenerateRollbackToSavepointCommand(string savepointName)
        => "ROLLBACK TRANSACTION " + savepointName;

    /// <summary>
    /// GUID and BOOLEAN get native types; every other column type falls back to nvarchar with
    /// length 255.
    /// </summary>
    public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
    {
        return columnType switch
        {
            ColumnType.GUID => DataTypeDefinition.Create(this, "uniqueidentifier"),
            ColumnType.BOOLEAN => DataTypeDefinition.Create(this, "bit"),
            _ => DataTypeDefinition.CreateWithIntParameterWithFlag(this, "nvarchar", 255),
        };
    }

    /// <summary>
    /// The type names offered for this dialect. Besides the plain names, the helpers attach size
    /// settings, and varchar, nvarchar and varbinary also accept the MAX form.
    /// </summary>
    protected override DataType[] _GetDataTypes()
    {
        return [
            new("bit"),
            new("tinyint"),
            new("int"),
            new("bigint"),
            DataType.CreateWithPrecisionAndScale("numeric", 18, 0, 38, 38),
            DataType.CreateWithPrecisionAndScale("decimal", 18, 0, 38, 38),
            new("money"),
            new("smallmoney"),
            new("float"),
            new("uniqueidentifier"),
            new("smalldatetime"),
            new("date"),
            new("time"),
            new("datetime"),
            DataType.CreateWithFractionalSeconds("datetime2", 7, 7),
            new("datetimeoffset"),
            DataType.CreateWithFractionalSeconds("timestamp", 7, 7),
            DataType.CreateWithLength("char", 1, 8000),
            DataType.CreateWithLength("nchar", 1, 4000),
            DataType.CreateWithLengthAndFlag("varchar", "MAX", "varchar(MAX)", 1, 8000),
            DataType.CreateWithLengthAndFlag("nvarchar", "MAX", "nvarchar(MAX)", 1, 4000),
            new("text"),
            new("ntext"),
            DataType.CreateWithLength("binary", 1, 8000),
            DataType.CreateWithLengthAndFlag("varbinary", "MAX", "varbinary(MAX)", 1, 8000),
            new("image"),
            new("xml")];
    }

    #region MS SQL Server-specific column type translation

    //https://docs.microsoft.com/en-us/sql/t-sql/data-types/data-type-conversion-database-engine
    protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
    {
        // Turns a dialect-neutral extended type into SQL Server DDL text, using only the optional
        // size arguments that apply to that type; an unmapped type throws NotImplementedException.
        switch (columnType)
        {
            case DbColumnTypeExtended.INT: return "int";
            case DbColumnTypeExtended.BIGINT: return "bigint";
            case DbColumnTypeExtended.DECIMAL:
                // Scale is used only together with precision: precision 10 and scale 2 give
                // "decimal (10, 2)", precision 10 alone gives "decimal (10)", and a scale without
                // precision is ignored.
                if (!precision.HasValue)
                    return "decimal";
                if (!scale.HasValue)
                    return "decimal (" + precision.Value.ToString() + ")";
                else
                    return "decimal (" + precision.Value.ToString() + ", " + scale.Value.ToString() + ")";
            case DbColumnTypeExtended.REAL: return "real";
            case DbColumnTypeExtended.DOUBLE_PRECISION: return "float";
            // The three character types require charMaxLength; without it, reading Value throws
            // InvalidOperationException.
            case DbColumnTypeExtended.CHAR: return "nchar (" + charMaxLength!.Value.ToString() + ")";
            case DbColumnTypeExtended.VARCHAR: return "varchar (" + charMaxLength!.Value.ToString() + ")";
            case DbColumnTypeExtended.NVARCHAR: return "nvarchar (" + charMaxLength!.Value.ToString() + ")";
            case DbColumnTypeExtended.NTEXT: return "ntext";
            case DbColumnTypeExtended.DATE: return "date";
            case DbColumnTypeExtended.DATETIME:
                // A precision turns DATETIME into datetime2 with that many fractional digits,
                // checked to lie from 0 to 7: 3 gives "datetime2 (3)" and 8 throws. Without a
                // precision the older datetime type is used.
                if (datetimePrecision.HasValue)
                {
                    if (datetimePrecision.Value < 0 || datetimePrecision.Value > 7)
                        throw new Exception("Temporal datetime precision for datetime data type in MS SQL Server can only range from 0 to 7, but found " + datetimePrecision.Value.ToString());
                    return "datetime2 (" + datetimePrecision.Value.ToString() + ")";
                }
                else
                {
                    return "datetime";
                }
            // The secondary datetime always maps to plain datetime2, whose precision is 7, so
            // passing any precision throws.
            case DbColumnTypeExtended.DATETIME_SECONDARY:
                if (datetimePrecision.HasValue)
                    throw new Exception("Datetime precision is not supported for the secondary (overloading) datetime data type since it has a fixed precision of 7");
                else
                    return "datetime2";
            case DbColumnTypeExtended.BOOLEAN: return "bit";
            case DbColumnTypeExtended.GUID: return "uniqueidentifier";
            default: throw new NotImplementedException("Unmapped DbColumnType " + columnType.ToString() + " for MsSqlServer column type");
        };
    }

    #endregion
}
