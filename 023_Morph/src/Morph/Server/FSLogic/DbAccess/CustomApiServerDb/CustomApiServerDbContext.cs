using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.CustomApiServerDb
{
    /// <summary>
    /// The store of a space's API server (its environment settings, the request metrics of its endpoints
    /// and the storage versions) in one SQLite file; each scope is one transaction.
    /// </summary>
    public sealed class CustomApiServerDbContext : ICustomApiServerDbContext
    {
        /// <summary>
        /// The tables in their plainest form, from the environment row (settings XML, last update, row
        /// version), the metrics snapshot (endpoint id and metrics XML) and the storage version (name, version).
        /// </summary>
        internal static readonly string[] Tables =
        {
            "CREATE TABLE IF NOT EXISTS Environments (ConfigurationXml TEXT NOT NULL, LastUpdated INTEGER NOT NULL, RowVersion TEXT NOT NULL)",
            "CREATE TABLE IF NOT EXISTS EndpointMetrics (EndpointId TEXT NOT NULL PRIMARY KEY, MetricsXml TEXT NOT NULL)",
            "CREATE TABLE IF NOT EXISTS StorageVersions (Name TEXT NOT NULL PRIMARY KEY, Version INTEGER NOT NULL)",
        };

        /// <summary>
        /// The name of the store's file in the space folder.
        /// </summary>
        public const string FileName = "apiserver.db";

        private readonly string sqlFilePath;
        private readonly ISyncReadWriteLock @lock;

        /// <summary>
        /// The store of the space whose folder is given, with the lock the store's contexts share.
        /// </summary>
        public CustomApiServerDbContext(string spaceRootFolder, ISyncReadWriteLockFactory lockFactory)
            : this(System.IO.Path.Combine(spaceRootFolder, FileName), (ISyncReadWriteLock)null)
        {
            this.@lock = lockFactory.GetLock(this.sqlFilePath);
        }

        private CustomApiServerDbContext(string sqlFilePath, ISyncReadWriteLock @lock)
        {
            this.sqlFilePath = sqlFilePath;
            this.@lock = @lock;
        }

        public void Init()
        {
            using var connection = Open();
            foreach (var table in Tables)
            {
                using var command = new SQLiteCommand(table, connection);
                command.ExecuteNonQuery();
            }
        }

        public ICustomApiServerDbScope CreateScope() => new CustomApiServerDbScope(Open(), this.@lock);

        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection("Data Source=" + this.sqlFilePath);
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// One transaction over the API server store; disposing it without Commit drops its changes.
    /// </summary>
    public sealed class CustomApiServerDbScope : ICustomApiServerDbScope
    {
        private readonly SQLiteConnection connection;
        private readonly ISyncReadWriteLock @lock;
        private SQLiteTransaction transaction;

        public CustomApiServerDbScope(SQLiteConnection connection, ISyncReadWriteLock @lock)
        {
            this.connection = connection;
            this.@lock = @lock;
            this.transaction = connection.BeginTransaction();
            this.EnvironmentsDataService = new EnvironmentsDataService(this.connection);
            this.StorageVersionsRepository = new StorageVersionsRepository(this.connection);
            this.EndpointMetricsDataService = new EndpointMetricsDataService(this.connection);
        }

        public IEnvironmentsDataService EnvironmentsDataService { get; }

        public IStorageVersionsRepository StorageVersionsRepository { get; }

        public IEndpointMetricsDataService EndpointMetricsDataService { get; }

        /// <summary>
        /// Writes the scope's changes under the store's write lock.
        /// </summary>
        public void Commit()
        {
            this.@lock.EnterWriteLock();
            try
            {
                this.transaction.Commit();
            }
            finally
            {
                this.@lock.ExitWriteLock();
            }
            this.transaction = this.connection.BeginTransaction();
        }

        public Task CommitAsync()
        {
            Commit();
            return Task.CompletedTask;
        }

        public void Rollback()
        {
            this.transaction.Rollback();
            this.transaction = this.connection.BeginTransaction();
        }

        public void Dispose()
        {
            this.transaction.Dispose();
            this.connection.Dispose();
        }
    }
}
