/*
 * Picks a schema reader for a database connector and holds the readers for each supported vendor.
 * DataReadersFactory gets the SQL dialect (built from the connector or supplied by the caller),
 * turns the dialect's class name into a reader type and builds it by reflection, passing the
 * connector and the dialect. Readers override DataReaderBase hooks for listing schemas, tables and
 * views, and columns, and some also read column comments. Most delegate to SchemaQueries, either
 * with a WHERE clause built from the table's escaped schema and name or with a short-lived
 * connection. Several readers inherit from another reader and replace only one behaviour.
 */
#nullable enable
using System.Data.Common;
using DbColumn = Morph.CSContracts.Database.DbColumn;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.SqlDialectsType;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Exceptions;

namespace Morph.DataDrivers.Database.DataReaders;

/// <summary>
/// Resolves and constructs the reader for a dialect. Every reader type must have a public
/// constructor taking (DbDataConnectorBase, SqlDialectBase) in that order, because CreateInstance
/// passes exactly those two arguments.
/// </summary>
public static class DataReadersFactory
{
    /// <summary>
    /// Maps a dialect class name to a reader Type by naming convention. A null, empty or whitespace
    /// name fails with ArgumentException, and a name without the "Dialect" suffix fails with
    /// InvalidOperationException.
    /// </summary>
    private static Type DataReaderClassNameFromDriverClassName(string driverClassName)
    {
        if (string.IsNullOrWhiteSpace(driverClassName))
            throw new ArgumentException("Connector name could not be empty");

        // Dialect names must match "<X>Dialect"; the captured <X> becomes "<X>DataReader"
        // in the Morph.DataDrivers.Database.DataReaders namespace. Example: "OracleDialect" resolves to
        // "Morph.DataDrivers.Database.DataReaders.OracleDataReader".
        var regex = System.Text.RegularExpressions.Regex.Match(driverClassName, "^(.*)Dialect$");

        // The pattern is anchored at both ends, so "Dialect" must be the suffix. "DialectX" is
        // rejected, while a bare "Dialect" matches with an empty capture and yields "DataReader".
        if (!regex.Success)
            throw new InvalidOperationException($"Connector name '{driverClassName}' is invalid");

        // Once the match succeeds, group 1 holds everything before the suffix. For example,
        // "MariaDbDialect" gives "MariaDbDataReader" and "Db2ForIDialect" gives
        // "Db2ForIDataReader".
        var dataDriverTypeName = regex.Groups[1]?.ToString() + "DataReader";
        // Type.GetType returns null when no such type exists in this assembly, so a new reader
        // must live in Morph.DataDrivers.Database.DataReaders and follow the naming pattern; otherwise the failure
        // surfaces only later, at Activator.CreateInstance.
        return Type.GetType($"Morph.DataDrivers.Database.DataReaders.{dataDriverTypeName}")!;
    }
    
    private static Type DataReaderClassNameFromSqlDialect(SqlDialectBase sqlDialect)
    {
        // The dialect's runtime class name is fed through the same "<X>Dialect" pattern,
        // so dialect classes must be named to match it.
        return DataReaderClassNameFromDriverClassName(sqlDialect.GetType().Name);
    }
    
    /// <summary>
    /// Resolves from the ClassName string of a SqlDialectType rather than from a live dialect
    /// object, so that string must also follow the "&lt;X&gt;Dialect" pattern.
    /// </summary>
    private static Type DataReaderClassNameFromSqlDialectType(SqlDialectType sqlDialectType)
    {
        return DataReaderClassNameFromDriverClassName(sqlDialectType.ClassName);
    }
    
    /// <summary>
    /// Builds the dialect from the connector first. That same dialect object decides the reader
    /// type and is handed to the reader, so the two always agree.
    /// </summary>
    public static DataReaderBase CreateReader(DbDataConnectorBase connector)
    {
        var sqlDialect = SqlDialectsFactory.CreateSqlDialect(connector);
        return CreateReader(DataReaderClassNameFromSqlDialect(sqlDialect), connector, sqlDialect);
    }

    /// <summary>
    /// Lets the caller supply a dialect that is already built. The reader type then follows that
    /// dialect's class, not anything on the connector.
    /// </summary>
    public static DataReaderBase CreateReader(DbDataConnectorBase connector, SqlDialectBase sqlDialect)
    {
        return CreateReader(DataReaderClassNameFromSqlDialect(sqlDialect), connector, sqlDialect);
    }

    private static DataReaderBase CreateReader(Type driverClassName, DbDataConnectorBase connector,
        SqlDialectBase sqlDialect)
    {
        try
        {
            // CreateInstance picks the constructor matching the runtime types of connector and
            // dialect. Any exception thrown inside that constructor arrives wrapped in
            // TargetInvocationException.
            var activator = Activator.CreateInstance(driverClassName, connector, sqlDialect);
            return (DataReaderBase)activator!;
        }
        catch (System.Reflection.TargetInvocationException ex)
        {
            // Unwraps the reader constructor's own exception, so callers catch its real type
            // rather than the reflection wrapper.
            throw ex.InnerException!;
        }
    }
    
}

/// <summary>
/// Doubles each single quote so a value can sit inside a '...' SQL literal; for example, sales'q1
/// becomes sales''q1. A null input returns null, which string interpolation then embeds as nothing.
/// </summary>
internal static class SqlLiteral
{
    public static string? Escape(string? value) => value?.Replace("'", "''");
}

/// <summary>
/// Reads Databricks metadata with SQL against information_schema views instead of driver schema
/// collections.
/// </summary>
public class DatabricksDataReader : DataReaderBase
{
    public DatabricksDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    /// <summary>
    /// Schemas are returned sorted by name, and column 0 of each row holds the schema name.
    /// </summary>
    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        return ExecuteReader("select s.name from system.information_schema.SCHEMATA s order by 1",
            token, reader => reader.GetString(0));
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        // Table listing goes through GetAllowedTables against information_schema.TABLES, with the
        // same 0 and 1 arguments the DuckDB and Oracle readers use.
        return SchemaQueries.GetAllowedTables(this, schemasFilter, "information_schema.TABLES",
            0, 1, token);
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        // The two ORed branches match a column row either by separate table name and schema, or by
        // the dialect's wrapped qualified name turned into a text literal. Escape covers the
        // separate values, and TextLiteral produces the quoted qualified one.
        var whereClause = $"(TABLE_NAME = '{SqlLiteral.Escape(table.Name)}' AND TABLE_SCHEMA = '{SqlLiteral.Escape(table.Schema)}') " +
                          $"OR (TABLE_QUALIFIED_NAME = '{SqlDialect.TextLiteral(SqlDialect.WrapDbTableName(table), true)}')";
        // Passes null as the fifth argument, where the DuckDB and PostgreSQL readers, which build
        // the same filter, pass 2.
        return SchemaQueries.GetColumns(this, whereClause, 0, 1, null, token);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        // Column comments come from the shared SchemaQueries helper for the table rather than from
        // a vendor-specific query.
        return SchemaQueries.GetColumnCommentsForTable(this, table, token);
    }
}

/// <summary>
/// Inherits every Db2 metadata query and changes only IsMultipleStatementsSupported, reporting
/// false.
/// </summary>
public class Db2ForIDataReader : Db2DataReader
{
    public Db2ForIDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    /// <summary>
    /// Always false for this reader, unlike the base Db2 reader, which keeps the DataReaderBase
    /// value.
    /// </summary>
    public override bool IsMultipleStatementsSupported => false;
}

public class Db2DataReader : DataReaderBase
{
    public Db2DataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        // The connection is disposed when the method returns, so GetTables must finish reading
        // before then.
        using var conn = CreateConnection();
        // Null restrictions and false leave the table lookup unfiltered apart from the
        // schemasFilter.
        return SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // LIKE 'SYS%' is a prefix match, so every schema whose name starts with SYS, for example
        // SYSIBM, is left out.
        return ExecuteReader("SELECT schemaname FROM syscat.schemata WHERE schemaname NOT LIKE 'SYS%' ORDER BY 1",
            token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        // Schema and name are compared exactly as stored in the catalog, so the DbTable must carry
        // the catalog's letter case.
        var whereClause = $"TABNAME = '{SqlLiteral.Escape(table.Name)}' and tabschema = '{SqlLiteral.Escape(table.Schema)}'";
        return SchemaQueries.GetColumns(this, whereClause, 0, 1, 2, token);
    }
}

/// <summary>
/// Denodo tables come from the connection's schema collections, and columns from a filter built in
/// pieces; schema listing is not available.
/// </summary>
public class DenodoDataReader : DataReaderBase
{
    public DenodoDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();
        return SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        using var conn = CreateConnection();
        
        // The WHERE clause joins fixed fragments from StringResolver.Lookup with the escaped
        // schema and then the escaped name, in that order.
        var whereClause = StringResolver.Lookup(-1523333327) + SqlLiteral.Escape(table.Schema) + StringResolver.Lookup(-1523333410) +
                          SqlLiteral.Escape(table.Name) + StringResolver.Lookup(-1523333419);
        return SchemaQueries.GetColumns(this, whereClause, 0, 1, null, token);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // Any caller of the schema-listing hook on this reader gets NotSupportedException.
        throw new NotSupportedException();
    }
}

/// <summary>
/// DuckDB reader, built like the Databricks one but with its own query for column comments.
/// </summary>
public class DuckDbDataReader : DataReaderBase
{
    public DuckDbDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        return SchemaQueries.GetAllowedTables(this, schemasFilter, "information_schema.TABLES",
            0, 1, token);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        return ExecuteReader("select s.name from system.information_schema.SCHEMATA s order by 1",
            token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        var whereClause = $"(TABLE_NAME = '{SqlLiteral.Escape(table.Name)}' AND TABLE_SCHEMA = '{SqlLiteral.Escape(table.Schema)}') " +
                          $"OR (TABLE_QUALIFIED_NAME = '{SqlDialect.TextLiteral(SqlDialect.WrapDbTableName(table), true)}')";
        // Uses the same qualified-or-separate filter as Databricks, but passes 2 as the fifth
        // argument.
        return SchemaQueries.GetColumns(this, whereClause, 0, 1, 2, token);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        // Column positions 0 and 1 of this query carry the name and the comment that
        // ReadColumnComments reads. Schema and table are escaped before being embedded.
        var commentQuery =
            $"""
             SELECT ATTNAME AS NAME, DESCRIPTION AS COMMENT 
             FROM duckdb_columns 
             WHERE schema_name = '{SqlLiteral.Escape(table.Schema)}'
                 and table_name = '{SqlLiteral.Escape(table.Name)}'
             """;

        return SchemaQueries.ReadColumnComments(this, commentQuery, 0, 1, token);
    }
}

/// <summary>
/// Exasol reader: schemas come from a system view, while columns and comments come from driver
/// schema collections on a connection opened per call.
/// </summary>
public class ExasolDataReader : DataReaderBase
{
    public ExasolDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();
        return SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // Only the SYS schema is excluded, and results are sorted by schema name.
        return ExecuteReader(
            "SELECT SCHEMA_NAME FROM SYS.EXA_ALL_SCHEMAS WHERE SCHEMA_NAME not in ('SYS') ORDER BY SCHEMA_NAME",
            token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        using var conn = CreateConnection();
        // Reads columns from the driver's schema collection with the 3, 5, 6 arguments that the
        // generic and Hive readers also use.
        return SchemaQueries.GetSchemaColumns(conn, this, table, 3, 5, 6, token);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        using var conn = CreateConnection();
        // Restrictions follow the ADO.NET order of catalog, schema, table. The null catalog leaves
        // that level unrestricted.
        var restrictions = new[]
        {
            null, // database
            table.Schema, // schema
            table.Name // table
        };
        // The 3 and 11 arguments match those of the generic and Hive readers.
        return SchemaQueries.GetSchemaColumnComments(conn, restrictions, 3, 11, token);
    }
}

/// <summary>
/// Relies on driver schema collections and one information_schema query, with no vendor catalog
/// tables. It also changes truncation to a delete.
/// </summary>
public class GenericSqlDataReader : DataReaderBase
{
    public GenericSqlDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();
        return SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // Schemas are read from column 0 of the ordered SCHEMATA query.
        return ExecuteReader("select s.name from system.information_schema.SCHEMATA s order by 1",
            token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        using var conn = CreateConnection();
        return SchemaQueries.GetSchemaColumns(conn, this, table, 3, 5, 6, token);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        using var conn = CreateConnection();
        var restrictions = new[]
        {
            null, // database
            table.Schema, // schema
            table.Name // table
        };
        return SchemaQueries.GetSchemaColumnComments(conn, restrictions, 3, 11, token);
    }

    /// <summary>
    /// noTableAction and timeout pass straight to DeleteAllFromTable. OtherSqlDataReader replaces
    /// this behaviour again.
    /// </summary>
    public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
    {
        // Different vendors have different behaviour for TRUNCATE on a non-existent table. 
        // For this reason, we use the generic way of DELETE FROM table
        DeleteAllFromTable(table, noTableAction, timeout);
    }
}

/// <summary>
/// Hive reader: Hive databases are listed as schemas, and columns and comments are filtered by a
/// fixed catalog restriction.
/// </summary>
public class HiveDataReader : DataReaderBase
{
    public HiveDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();
        return SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // SHOW DATABASES returns one database name per row in column 0.
        return ExecuteReader("SHOW DATABASES", token, reader => reader.GetString(0));
    }

    /// <summary>
    /// Supplies a looked-up constant as the catalog restriction instead of null, followed by schema
    /// and table. GetColumnComments reuses this same array, so comments are filtered exactly like
    /// columns.
    /// </summary>
    public override string[] GetColumnsSchemaRestrictions(DbTable table)
    {
        return [StringResolver.Lookup(-1523333932), table.Schema, table.Name];
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        using var conn = CreateConnection();
        return SchemaQueries.GetSchemaColumns(conn, this, table, 3, 5, 6, token);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        using var conn = CreateConnection();
        var restrictions = GetColumnsSchemaRestrictions(table);

        return SchemaQueries.GetSchemaColumnComments(conn, restrictions, 3, 11, token);
    }
}

/// <summary>
/// Uses the MySQL reader's behaviour, except when the connection comes from the MySqlConnector
/// driver.
/// </summary>
public class MariaDbDataReader : MySqlDataReader
{
    public MariaDbDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();
        // Any other connection type falls back to the MySQL reader's two-step lookup.
        if (conn is not MySqlConnector.MySqlConnection)
            return base._GetTablesAndViews(schemasFilter, token);

        // Only MySqlConnector connections get this call with true as the last argument and no
        // restriction values.
        return SchemaQueries.GetTables(conn, schemasFilter, token, null, true);
    }
}

/// <summary>
/// MySQL reader that lists tables from the connection's schema collections and lists schemas and
/// columns from information_schema.
/// </summary>
public class MySqlDataReader : DataReaderBase
{
    public MySqlDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();

        // First tries with a single looked-up restriction value. If that finds nothing, it retries
        // on the same open connection with no restrictions, so an empty first result costs a
        // second call.
        var tables = SchemaQueries.GetTables(conn, schemasFilter, token,
            new[] { StringResolver.Lookup(-1523333941) }, false);
        return tables.Count > 0 ? tables : SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // Leaves out the information_schema, sys, performance_schema and mysql schemas, and sorts
        // the rest by name.
        return ExecuteReader("SELECT schema_name FROM information_schema.schemata where schema_name not in " +
                             "('information_schema', 'sys', 'performance_schema', 'mysql') ORDER BY schema_name",
            token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        // In MySQL, TABLE_SCHEMA holds the database name, so table.Schema is matched against a
        // database.
        var whereClause = $"TABLE_SCHEMA = '{SqlLiteral.Escape(table.Schema)}' and TABLE_NAME = '{SqlLiteral.Escape(table.Name)}'";
        // Passes 2 as the fourth argument, where most readers here pass 1.
        return SchemaQueries.GetColumns(this, whereClause, 0, 2, null, token);
    }
}

public class OracleDataReader : DataReaderBase
{
    public OracleDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    public override DateTimeOffsetConversionMode DateTimeOffsetMode => DateTimeOffsetConversionMode.String;

    /// <summary>
    /// Copies the connector's FetchSize onto each Oracle data reader it is given. Nothing changes
    /// when the reader is not Oracle's managed reader, the connector is not an OracleDataConnector,
    /// or no fetch size is set; the driver's default then applies.
    /// </summary>
    protected override void ConfigureDbDataReader(DbDataReader reader)
    {
        if (reader is not Oracle.ManagedDataAccess.Client.OracleDataReader oracleDataReader)
            return;

        if (Connector is not Morph.CSContracts.DataConnectors.OracleDataConnector oracleDataConnector)
            return;

        if (oracleDataConnector.FetchSize is not null)
        {
            // Use specified Fetch Size for large result sets !
            oracleDataReader.FetchSize = oracleDataConnector.FetchSize.Value;
        }
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        // Tables come from all_objects, which lists the objects the connected user can access.
        return SchemaQueries.GetAllowedTables(this, schemasFilter, "all_objects",
            0, 1, token);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // The schema query text is looked up, and the schema name is read from column 0.
        return ExecuteReader(StringResolver.Lookup(-1523334326),
            token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        // Oracle stores unquoted identifiers in upper case, so owner and table name must match the
        // stored case exactly.
        var whereClause = $"owner = '{SqlLiteral.Escape(table.Schema)}' and TABLE_NAME = '{SqlLiteral.Escape(table.Name)}'";
        return SchemaQueries.GetColumns(this, whereClause, 0, 1, null, token);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        // Comment rows are sorted by column name. Name and comment sit at positions 0 and 1 for
        // ReadColumnComments.
        var commentQuery =
            $"""
             SELECT column_name as name, comments AS comment 
             FROM all_col_comments 
             WHERE OWNER = '{SqlLiteral.Escape(table.Schema)}'
                 and TABLE_NAME = '{SqlLiteral.Escape(table.Name)}'
             ORDER BY column_name
             """;

        return SchemaQueries.ReadColumnComments(this, commentQuery, 0, 1, token);
    }
}

/// <summary>
/// Keeps the generic reader's metadata handling but refuses truncation instead of falling back to
/// DELETE.
/// </summary>
public class OtherSqlDataReader : GenericSqlDataReader
{
    public OtherSqlDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
    {
        throw new NotSupportedException(StringResolver.Lookup(-1523334842));
    }
}

/// <summary>
/// PostgreSQL reader: tables come from schema collections limited to the current database, and
/// columns and comments come from SQL filters.
/// </summary>
public class PostgreSqlDataReader : DataReaderBase
{
    public PostgreSqlDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector,
        dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();
        // The first restriction limits the catalog to DatabaseNameUnsafe, and the null second one
        // leaves schemas open.
        return SchemaQueries.GetTables(conn, schemasFilter, token, new string[] { DatabaseNameUnsafe, null }, false);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        return ExecuteReader("select s.name from system.information_schema.SCHEMATA s order by 1",
            token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        var whereClause = $"(TABLE_NAME = '{SqlLiteral.Escape(table.Name)}' AND TABLE_SCHEMA = '{SqlLiteral.Escape(table.Schema)}') " +
                          $"OR (TABLE_QUALIFIED_NAME = '{SqlDialect.TextLiteral(SqlDialect.WrapDbTableName(table), true)}')";
        // Same qualified-or-separate filter as the DuckDB reader, including 2 as the fifth
        // argument.
        return SchemaQueries.GetColumns(this, whereClause, 0, 1, 2, token);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        // The looked-up format string receives the escaped table name as {0}, the escaped schema
        // as {1} and the wrapped qualified name literal as {2}, the same three values the column
        // filter uses.
        var commentQuery = string.Format(StringResolver.Lookup(-1523334901), SqlLiteral.Escape(table.Name), SqlLiteral.Escape(table.Schema),
            SqlDialect.TextLiteral(SqlDialect.WrapDbTableName(table), true));
        return SchemaQueries.ReadColumnComments(this, commentQuery, 0, 1, token);
    }
}

public class RedshiftDataReader : PostgreSqlDataReader
{
    public RedshiftDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        // Tries SVV_ALL_TABLES first. If that returns nothing, it falls back to the PostgreSQL
        // schema-collection lookup, so a database with no visible tables runs both.
        var tables = SchemaQueries.GetAllowedTables(this, schemasFilter, "SVV_ALL_TABLES",
            0, 1, token);
        if (tables.Count == 0)
            tables = base._GetTablesAndViews(schemasFilter, token);
        return tables;
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        // The databasename filter is added only when a database name is set. UNION merges the
        // pg_namespace and SVV_ALL_SCHEMAS names and drops duplicates.
        var query = $"SELECT nspname as schema_name FROM pg_namespace where nspname <> 'information_schema' " +
                    $"{(string.IsNullOrEmpty(DatabaseNameUnsafe) ? string.Empty : $"and databasename = '{SqlLiteral.Escape(DatabaseNameUnsafe)}'")} order by 1" +
                    $" union" +
                    $" SELECT DISTINCT schemaname as schema_name FROM SVV_ALL_SCHEMAS where schemaname <> 'information_schema' order by 1";
        return ExecuteReader(query, token, reader => reader.GetString(0));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        // First looks up columns using the table's exact letter case.
        var columns = SchemaQueries.GetColumns(this, GetSchemaQuery(StringResolver.Lookup(-1523318971), table),
            0, 1, 2, token);
        if (columns.Count > 0)
            return columns;
        // If nothing matches, it retries with schema and name lowered, for example Sales.Orders
        // becomes sales.orders, because Redshift folds unquoted identifiers to lower case.
        var lowerCaseTable = new DbTable(table.Schema.ToLower(), table.Name.ToLower());
        return SchemaQueries.GetColumns(this, GetSchemaQuery(StringResolver.Lookup(-1523318971), lowerCaseTable),
            0, 1, 2, token);
    }

    /// <summary>
    /// Appends fixed fragments around the escaped schema and then the escaped name. The column and
    /// comment queries share this suffix, so both filter the same table.
    /// </summary>
    private static string GetSchemaQuery(string query, DbTable table)
    {
        return query + StringResolver.Lookup(-1523319055) + SqlLiteral.Escape(table.Schema) + StringResolver.Lookup(-1523319083) +
               SqlLiteral.Escape(table.Name) + StringResolver.Lookup(-1523318935) + StringResolver.Lookup(-1523319112);
    }

    public override List<DbColumnComment> GetColumnComments(DbTable table, CancellationToken token)
    {
        // The comment query uses the same lookup suffix with a different base query, but unlike
        // the column lookup it is not retried in lower case.
        var commentQuery = GetSchemaQuery(StringResolver.Lookup(-1523319144), table);

        return SchemaQueries.ReadColumnComments(this, commentQuery, 0, 1, token);
    }
}

public class SQLiteDataReader : DataReaderBase
{
    public SQLiteDataReader(DbDataConnectorBase connector, SqlDialectBase dialect) : base(connector, dialect)
    {
    }

    /// <summary>
    /// Multiple statements per command are reported as unsupported only for ODBC connectors.
    /// </summary>
    public override bool IsMultipleStatementsSupported =>
        Connector is not Morph.CSContracts.DataConnectors.OdbcDataConnector;

    protected override List<DbTable> _GetTablesAndViews(SchemasFilter schemasFilter, CancellationToken token)
    {
        using var conn = CreateConnection();
        return SchemaQueries.GetTables(conn, schemasFilter, token, null, false);
    }

    protected override List<string> _GetSchemasFromSystemTable(CancellationToken token)
    {
        return ExecuteReader("PRAGMA database_list", token, reader => reader.GetString(1));
    }

    protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
    {
        // A schema, when given, is double-quoted with any embedded quotes doubled, for example
        // my"db becomes "my""db". The table name goes in as a single-quoted argument instead.
        var schemaPart = !string.IsNullOrEmpty(table.Schema) ? "\"" + table.Schema.Replace("\"", "\"\"") + "\"." : string.Empty;
        var query = $"PRAGMA {schemaPart}TABLE_INFO('{SqlLiteral.Escape(table.Name)}')";
        // TABLE_INFO rows are cid, name, type and so on, so positions 1 and 2 point at the column
        // name and type.
        return SchemaQueries.GetColumns(this, query, 1, 2, null, token);
    }

    public override void TruncateTable(DbTable table, SqlDropTruncateNoTableAction noTableAction, int timeout)
    {
        // SQLite has no TRUNCATE statement, so rows are deleted and VACUUM then rebuilds the file
        // to reclaim the freed pages.
        DeleteAllFromTable(table, noTableAction, timeout);
        RunCommand(SqlDialect.GenerateVacuumCommand(), timeout);
    }
}
