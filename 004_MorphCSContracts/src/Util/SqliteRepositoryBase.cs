using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Base of the repositories kept in a SQLite file. The repository is initialized once, on its first use:
    /// OnCreateDatabaseFile sets DatabasePath (and creates the file), then OnCreateSchema and OnAfterInitialize
    /// run in one transaction. Every call opens its own connection and transaction, committed when the call
    /// returns and rolled back when it throws.
    /// </summary>
    public abstract class SqliteRepositoryBase
    {
        private readonly object initializationLock = new object();
        private volatile bool initialized;
        private bool initializing;

        /// <summary>
        /// The database file; set by OnCreateDatabaseFile.
        /// </summary>
        public string DatabasePath { get; protected set; }

        /// <summary>
        /// Sets DatabasePath and makes sure the file exists.
        /// </summary>
        protected abstract void OnCreateDatabaseFile();

        /// <summary>
        /// Creates the tables that are missing and runs the pending migrations; called at every initialization.
        /// </summary>
        protected abstract void OnCreateSchema(SQLiteTransaction tx);

        /// <summary>
        /// Runs after OnCreateSchema, in the same transaction.
        /// </summary>
        protected abstract void OnAfterInitialize(SQLiteTransaction tx);

        /// <summary>
        /// Called with an exception thrown inside a transaction, after the rollback. True means it was handled
        /// (the call then returns the default value); false lets it propagate.
        /// </summary>
        protected virtual bool OnUnhandledException(Exception exception)
        {
            return false;
        }

        public virtual string GetConnectionString()
        {
            return new SQLiteConnectionStringBuilder
            {
                DataSource = FileSystemUtil.EscapeSqliteDatabasePath(this.DatabasePath),
                Version = 3,
                FailIfMissing = true,
            }.ConnectionString;
        }

        /// <summary>
        /// True when the reader's current result has a column of that name (compared without regard to case, as
        /// SQLite compares column names).
        /// </summary>
        public static bool HasColumn(IDataRecord reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public void WrapInTransaction(Action<SQLiteTransaction> action)
        {
            this.WrapInTransaction<object>(tx =>
            {
                action(tx);
                return null;
            });
        }

        public T WrapInTransaction<T>(Func<SQLiteTransaction, T> function)
        {
            this.EnsureDatabaseCreated();
            return this.RunInTransaction(function);
        }

        public T ExecuteScalar<T>(string sql, params SQLiteParameter[] parameters)
        {
            return this.WrapInTransaction(tx => this.ExecuteScalarInTransaction<T>(sql, tx, parameters));
        }

        public T ExecuteScalarInTransaction<T>(string sql, SQLiteTransaction tx, params SQLiteParameter[] parameters)
        {
            using var command = CreateCommand(sql, tx, parameters);
            return ConvertScalar<T>(command.ExecuteScalar());
        }

        public List<T> ExecuteQuery<T>(string sql, Func<SQLiteDataReader, IEnumerable<T>> read, params SQLiteParameter[] parameters)
        {
            return this.WrapInTransaction(tx => this.ExecuteQueryInTransaction(sql, tx, read, parameters));
        }

        public List<T> ExecuteQueryInTransaction<T>(string sql, SQLiteTransaction tx, Func<SQLiteDataReader, IEnumerable<T>> read, params SQLiteParameter[] parameters)
        {
            using var command = CreateCommand(sql, tx, parameters);
            using var reader = command.ExecuteReader();
            // Materialized before the reader closes, so a lazily yielding reader function works too.
            return (read(reader) ?? Enumerable.Empty<T>()).ToList();
        }

        protected void EnsureDatabaseCreated()
        {
            if (this.initialized)
            {
                return;
            }

            lock (this.initializationLock)
            {
                // A call made from inside OnCreateSchema/OnAfterInitialize on the same thread finds the
                // initialization under way and uses the database as it is.
                if (this.initialized || this.initializing)
                {
                    return;
                }

                this.initializing = true;
                try
                {
                    this.OnCreateDatabaseFile();
                    this.RunInTransaction<object>(tx =>
                    {
                        this.OnCreateSchema(tx);
                        this.OnAfterInitialize(tx);
                        return null;
                    });
                    this.initialized = true;
                }
                finally
                {
                    this.initializing = false;
                }
            }
        }

        private T RunInTransaction<T>(Func<SQLiteTransaction, T> function)
        {
            using var connection = new SQLiteConnection(this.GetConnectionString());
            connection.Open();
            using var tx = connection.BeginTransaction();
            T result;
            try
            {
                result = function(tx);
                tx.Commit();
            }
            catch (Exception e)
            {
                tx.Rollback();
                if (!this.OnUnhandledException(e))
                {
                    throw;
                }

                return default;
            }

            return result;
        }

        private static SQLiteCommand CreateCommand(string sql, SQLiteTransaction tx, SQLiteParameter[] parameters)
        {
            var command = new SQLiteCommand(sql, tx.Connection, tx);
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }
            }

            return command;
        }

        private static T ConvertScalar<T>(object value)
        {
            // No row (or a statement without a result, such as DELETE) gives null: the default of T.
            if (value == null || value is DBNull)
            {
                return default;
            }

            if (value is T typed)
            {
                return typed;
            }

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
