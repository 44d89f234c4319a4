// Stand-in for the part of SQLProvider (FSharp.Data.Sql) that the server's database code calls; NuGet
// does not serve it. Untyped only: a data context over one SQLite database file (System.Data.SQLite),
// whose tables are read as SqlEntity rows ("main.Table" names) and queried with LINQ over the rows read;
// created, changed and deleted rows are kept as pending changes and written by SubmitPendingChanges as
// parameterised INSERT, UPDATE and DELETE statements in one transaction; a read row is found again by its rowid.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Microsoft.FSharp.Core;

namespace FSharp.Data.Sql.Common
{
    /// <summary>Where a row stands against the database.</summary>
    public enum EntityState
    {
        Unchanged,
        Created,
        Modified,
        Delete,
        Deleted
    }

    /// <summary>What an insert does when its key is taken.</summary>
    public enum OnConflict
    {
        Throw,
        Update,
        DoNothing
    }

    /// <summary>Columns of a row read and written by name.</summary>
    public interface IColumnHolder
    {
        T GetColumn<T>(string key);

        FSharpOption<T> GetColumnOption<T>(string key);

        void SetColumn<T>(string key, T value);

        void SetColumnOption<T>(string key, FSharpOption<T> value);
    }

    /// <summary>The untyped data context: table rows, pending changes and their submit.</summary>
    public interface ISqlDataContext
    {
        IQueryable<SqlEntity> CreateEntities(string table);

        SqlEntity CreateEntity(string table);

        void SubmitChangedEntity(SqlEntity entity);

        void SubmitPendingChanges();

        void ClearPendingChanges();
    }

    /// <summary>A row set that knows the data context it was read from.</summary>
    public interface IWithDataContext
    {
        ISqlDataContext DataContext { get; }
    }

    /// <summary>One row of a table.</summary>
    public class SqlEntity : IColumnHolder
    {
        internal readonly Dictionary<string, object> values = new(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> changed = new(StringComparer.OrdinalIgnoreCase);
        internal readonly FSharp.Data.Sql.Runtime.SqlDataContext dataContext;
        internal readonly string table;
        internal long? rowId;

        public EntityState _State = EntityState.Unchanged;

        public OnConflict OnConflict = OnConflict.Throw;

        internal SqlEntity(FSharp.Data.Sql.Runtime.SqlDataContext dataContext, string table)
        {
            this.dataContext = dataContext;
            this.table = table;
        }

        public string Table => this.table;

        public T GetColumn<T>(string key)
        {
            this.values.TryGetValue(key, out var value);
            return value == null || value is DBNull ? default : (T)Convert(value, typeof(T));
        }

        public FSharpOption<T> GetColumnOption<T>(string key)
        {
            this.values.TryGetValue(key, out var value);
            return value == null || value is DBNull ? FSharpOption<T>.None : FSharpOption<T>.Some((T)Convert(value, typeof(T)));
        }

        public void SetColumn<T>(string key, T value) => this.Set(key, value);

        public void SetColumnOption<T>(string key, FSharpOption<T> value) => this.Set(key, value == null ? null : (object)value.Value);

        /// <summary>Marks the row to be deleted by the next submit.</summary>
        public void Delete()
        {
            this._State = this._State == EntityState.Created ? EntityState.Deleted : EntityState.Delete;
            this.dataContext.SubmitChangedEntity(this);
        }

        private void Set(string key, object value)
        {
            this.values[key] = value;
            this.changed.Add(key);
            if (this._State == EntityState.Unchanged)
            {
                this._State = EntityState.Modified;
                this.dataContext.SubmitChangedEntity(this);
            }
        }

        private static object Convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(DateTime))
                return value is string s ? DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : new DateTime(System.Convert.ToInt64(value));
            if (target == typeof(Guid)) return Guid.Parse(value.ToString());
            if (target == typeof(bool)) return System.Convert.ToInt64(value) != 0;
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace FSharp.Data.Sql
{
    using FSharp.Data.Sql.Common;

    /// <summary>Query operators of the provider's LINQ.</summary>
    public static class Operators
    {
        /// <summary>The provider's |=| (value is in the list).</summary>
        public static bool op_BarEqualsBar<T>(T value, IEnumerable<T> values) => values.Contains(value);
    }
}

namespace FSharp.Data.Sql.Runtime
{
    using FSharp.Data.Sql.Common;

    /// <summary>A data context over the SQLite database that the connection string names.</summary>
    public class SqlDataContext : ISqlDataContext
    {
        private readonly string connectionString;
        private readonly List<SqlEntity> pending = new();
        private readonly object sync = new();

        public SqlDataContext(string connectionString)
        {
            this.connectionString = connectionString;
        }

        private sealed class Rows : EnumerableQuery<SqlEntity>, IWithDataContext
        {
            public Rows(IEnumerable<SqlEntity> rows, ISqlDataContext dataContext) : base(rows) => this.DataContext = dataContext;

            public ISqlDataContext DataContext { get; }
        }

        // The server's services share the database file, each on a connection of its own: a read or write that meets
        // another connection's lock waits for it (as a database server would) instead of failing at once.
        private static void Open(SQLiteConnection connection)
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA busy_timeout = 10000";
            command.ExecuteNonQuery();
        }

        private static string TableName(string table) => table.StartsWith("main.", StringComparison.OrdinalIgnoreCase) ? table.Substring(5) : table;

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        public IQueryable<SqlEntity> CreateEntities(string table)
        {
            var rows = new List<SqlEntity>();
            using (var connection = new SQLiteConnection(this.connectionString))
            {
                Open(connection);
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT rowid AS \"__rowid\", * FROM " + Quote(TableName(table));
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var entity = new SqlEntity(this, table);
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        if (i == 0) entity.rowId = reader.GetInt64(0);
                        else entity.values[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(entity);
                }
            }
            return new Rows(rows, this);
        }

        public SqlEntity CreateEntity(string table) => new SqlEntity(this, table);

        public void SubmitChangedEntity(SqlEntity entity)
        {
            lock (this.sync)
            {
                if (!this.pending.Contains(entity)) this.pending.Add(entity);
            }
        }

        public void ClearPendingChanges()
        {
            lock (this.sync) this.pending.Clear();
        }

        public void SubmitPendingChanges()
        {
            SqlEntity[] entities;
            lock (this.sync) entities = this.pending.ToArray();
            using (var connection = new SQLiteConnection(this.connectionString))
            {
                Open(connection);
                using var transaction = connection.BeginTransaction();
                foreach (var entity in entities)
                {
                    using var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    if (!Prepare(command, entity)) continue;
                    command.ExecuteNonQuery();
                    if (entity._State == EntityState.Created)
                    {
                        entity.rowId = connection.LastInsertRowId;
                    }
                }
                transaction.Commit();
            }
            foreach (var entity in entities)
            {
                entity._State = entity._State is EntityState.Delete or EntityState.Deleted ? EntityState.Deleted : EntityState.Unchanged;
                entity.changed.Clear();
            }
            lock (this.sync) this.pending.RemoveAll(entities.Contains);
        }

        private static bool Prepare(SQLiteCommand command, SqlEntity entity)
        {
            var table = Quote(TableName(entity.table));
            switch (entity._State)
            {
                case EntityState.Created:
                {
                    var columns = entity.values.Keys.ToArray();
                    var verb = entity.OnConflict switch
                    {
                        OnConflict.Update => "INSERT OR REPLACE",
                        OnConflict.DoNothing => "INSERT OR IGNORE",
                        _ => "INSERT"
                    };
                    command.CommandText = verb + " INTO " + table + " (" + string.Join(", ", columns.Select(Quote)) + ") VALUES ("
                        + string.Join(", ", columns.Select((_, i) => "@p" + i)) + ")";
                    for (var i = 0; i < columns.Length; i++) command.Parameters.AddWithValue("@p" + i, entity.values[columns[i]] ?? DBNull.Value);
                    return true;
                }
                case EntityState.Modified:
                {
                    var columns = entity.changed.ToArray();
                    if (columns.Length == 0) return false;
                    command.CommandText = "UPDATE " + table + " SET " + string.Join(", ", columns.Select((c, i) => Quote(c) + " = @p" + i)) + " WHERE rowid = @rowid";
                    for (var i = 0; i < columns.Length; i++) command.Parameters.AddWithValue("@p" + i, entity.values[columns[i]] ?? DBNull.Value);
                    command.Parameters.AddWithValue("@rowid", entity.rowId);
                    return true;
                }
                case EntityState.Delete:
                    command.CommandText = "DELETE FROM " + table + " WHERE rowid = @rowid";
                    command.Parameters.AddWithValue("@rowid", entity.rowId);
                    return true;
                default:
                    return false;
            }
        }
    }
}
