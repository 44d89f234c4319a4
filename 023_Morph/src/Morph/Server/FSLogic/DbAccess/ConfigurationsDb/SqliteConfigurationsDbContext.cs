using System.Data;
using System.Data.SQLite;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    /// <summary>
    /// The configurations store of the server (config/configurations.db under the system folder): each
    /// scope gets a data context of its own over the file, with the repositories on it, all sharing one
    /// lock (the web spaces and web tasks signed with the gateway local entities key).
    /// </summary>
    public sealed class SqliteConfigurationsDbContext : IConfigurationsDbContext
    {
        private readonly string sqlFilePath;
        private readonly IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        private readonly ISyncReadWriteLock @lock = new SyncReadWriteLock();

        public SqliteConfigurationsDbContext(string sqlFilePath, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration)
        {
            this.sqlFilePath = sqlFilePath;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
        }

        /// <summary>Creates the tables that the file does not hold yet.</summary>
        public void Init() => ConfigurationsDbSchema.Create(this.sqlFilePath);

        public IDbConnection CreateConnection() => new SQLiteConnection("Data Source=" + this.sqlFilePath);

        public IConfigurationsDbScope CreateScope()
        {
            var context = new ConfigurationsDataContextResolver(this.sqlFilePath).GetDataContext();
            return new ConfigurationsDbScope
            {
                @lock = this.@lock,
                context = context,
                storageVersions = new ConfigurationsStorageVersionsRepository(this.@lock, context),
                webhookBindings = new WebhookEndpointBindingsRepository(this.@lock, context),
                webSpaces = new WebSpacesRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                webTasks = new WebTasksRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                dynamicLicenses = new DynamicLicenseAssignmentsRepository { @lock = this.@lock, context = context },
                advancedSpaceLicenses = new DynamicAdvancedSpaceLicenseAssignmentsRepository(this.@lock, context),
            };
        }
    }
}
