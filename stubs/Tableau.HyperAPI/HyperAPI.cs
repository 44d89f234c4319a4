// Stand-in for the Tableau Hyper API (not served by NuGet). Writing a .hyper file needs Tableau's Hyper
// database server (hyperd), which this stand-in does not have: the table description types are real,
// and starting a Hyper process fails with a HyperException naming what is missing. Only the members called.
using System;
using System.Collections.Generic;

namespace Tableau.HyperAPI
{
    public enum Telemetry
    {
        SendUsageDataToTableau,
        DoNotSendUsageDataToTableau
    }

    public enum CreateMode
    {
        None,
        Create,
        CreateIfNotExists,
        CreateAndReplace
    }

    public enum Persistence
    {
        Permanent,
        Temporary
    }

    public enum Nullability
    {
        Nullable,
        NotNullable
    }

    public enum TypeTag
    {
        Unsupported,
        Bool,
        BigInt,
        SmallInt,
        Int,
        Numeric,
        Double,
        Oid,
        Bytes,
        Text,
        Varchar,
        Char,
        Json,
        Date,
        Interval,
        Time,
        Timestamp,
        TimestampTZ,
        Geography
    }

    public class HyperException : Exception
    {
        public HyperException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A column type of a Hyper table.</summary>
    public sealed class SqlType : IEquatable<SqlType>
    {
        private SqlType(TypeTag tag)
        {
            Tag = tag;
        }

        public TypeTag Tag { get; }

        public static SqlType Int() => new SqlType(TypeTag.Int);
        public static SqlType Double() => new SqlType(TypeTag.Double);
        public static SqlType Text() => new SqlType(TypeTag.Text);
        public static SqlType Date() => new SqlType(TypeTag.Date);
        public static SqlType Timestamp() => new SqlType(TypeTag.Timestamp);

        public bool Equals(SqlType other) => other != null && Tag == other.Tag;
        public override bool Equals(object obj) => Equals(obj as SqlType);
        public override int GetHashCode() => Tag.GetHashCode();
        public override string ToString() => Tag.ToString().ToUpperInvariant();
    }

    /// <summary>A date without time.</summary>
    public readonly struct Date
    {
        public Date(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public int Year { get; }
        public int Month { get; }
        public int Day { get; }

        public override string ToString() => $"{Year:D4}-{Month:D2}-{Day:D2}";
    }

    public sealed class Name
    {
        public Name(string unescaped)
        {
            Unescaped = unescaped ?? throw new ArgumentNullException(nameof(unescaped));
        }

        public string Unescaped { get; }

        public override string ToString() => "\"" + Unescaped.Replace("\"", "\"\"") + "\"";
    }

    public sealed class SchemaName
    {
        public SchemaName(string name)
        {
            Name = new Name(name);
        }

        public Name Name { get; }

        public override string ToString() => Name.ToString();
    }

    public sealed class TableName
    {
        public TableName(SchemaName schemaName, Name name)
        {
            SchemaName = schemaName;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public SchemaName SchemaName { get; }

        public Name Name { get; }

        public override string ToString() => SchemaName == null ? Name.ToString() : SchemaName + "." + Name;
    }

    /// <summary>The columns of a table to create.</summary>
    public sealed class TableDefinition
    {
        private readonly List<Column> columns = new List<Column>();

        public TableDefinition(TableName tableName, Persistence persistence = Persistence.Permanent)
        {
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
            Persistence = persistence;
        }

        public TableName TableName { get; }

        public Persistence Persistence { get; }

        public IReadOnlyList<Column> Columns => columns;

        public TableDefinition AddColumn(string name, SqlType type, Nullability nullability = Nullability.Nullable)
        {
            columns.Add(new Column(new Name(name), type ?? throw new ArgumentNullException(nameof(type)), nullability));
            return this;
        }

        public sealed class Column
        {
            public Column(Name name, SqlType type, Nullability nullability)
            {
                Name = name;
                Type = type;
                Nullability = nullability;
            }

            public Name Name { get; }
            public SqlType Type { get; }
            public Nullability Nullability { get; }
        }
    }

    public sealed class Endpoint
    {
        public Endpoint(string connectionDescriptor, string userAgent)
        {
            ConnectionDescriptor = connectionDescriptor;
            UserAgent = userAgent;
        }

        public string ConnectionDescriptor { get; }
        public string UserAgent { get; }
    }

    /// <summary>A Hyper database server process. The server is not part of this stand-in, so starting one fails.</summary>
    public sealed class HyperProcess : IDisposable
    {
        public HyperProcess(string hyperPath, Telemetry telemetry, string userAgent, Dictionary<string, string> parameters)
        {
            throw new HyperException($"The Hyper database server is not available (looked in '{hyperPath}').");
        }

        public Endpoint Endpoint { get; }

        public void Dispose()
        {
        }
    }

    public sealed class Catalog
    {
        internal Catalog()
        {
        }

        public void CreateSchema(SchemaName schemaName) => throw new HyperException("No Hyper connection.");

        public void CreateTable(TableDefinition tableDefinition) => throw new HyperException("No Hyper connection.");
    }

    /// <summary>A connection to a Hyper database; without a Hyper server none can be opened.</summary>
    public sealed class Connection : IDisposable
    {
        public Connection(Endpoint endpoint, string database, CreateMode createMode, Dictionary<string, string> parameters)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }
            throw new HyperException("The Hyper database server is not available.");
        }

        public Catalog Catalog { get; } = new Catalog();

        public void Dispose()
        {
        }
    }

    /// <summary>Adds rows to a table of a connection, value by value.</summary>
    public sealed class Inserter : IDisposable
    {
        private readonly List<object> row = new List<object>();
        private readonly TableDefinition table;

        public Inserter(Connection connection, TableDefinition tableDefinition, IEnumerable<string> columns)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            table = tableDefinition ?? throw new ArgumentNullException(nameof(tableDefinition));
        }

        public Inserter Add(int value) => AddValue(value);
        public Inserter Add(double value) => AddValue(value);
        public Inserter Add(decimal value) => AddValue(value);
        public Inserter Add(string value) => AddValue(value);
        public Inserter Add(Date value) => AddValue(value);
        public Inserter Add(DateTime value) => AddValue(value);
        public Inserter AddNull() => AddValue(null);

        public Inserter EndRow()
        {
            if (row.Count != table.Columns.Count)
            {
                throw new HyperException($"A row has {row.Count} values for {table.Columns.Count} columns.");
            }
            row.Clear();
            return this;
        }

        public void Execute() => throw new HyperException("No Hyper connection.");

        public void Dispose()
        {
        }

        private Inserter AddValue(object value)
        {
            row.Add(value);
            return this;
        }
    }
}
